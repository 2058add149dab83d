/*
 * Extension methods on IObjectModifier that create task, workflow and stage objects with a preset
 * state attribute, returning the builder so callers can keep chaining.
 */
namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi
{
	using System;

	using Ascon.Pilot.SDK;

	internal static class ModifierExtensions
	{
		/// <summary>
		/// Creates the object with Guid.Empty as parent; the overload below is identical except
		/// that it takes the parent id. Both also call SetAccessRights with 0, the Create, Edit,
		/// View and Agreement levels, DateTime.MaxValue and true.
		/// </summary>
		public static IObjectBuilder CreateTask(this IObjectModifier modifier, IType type)
		{
			var builder = modifier.Create(Guid.Empty, type);
			return builder.SetAttribute("state", SystemStates.TASK_NONE_STATE_ID)
				.SetAccessRights(0, AccessLevel.Create | AccessLevel.Edit | AccessLevel.View | AccessLevel.Agreement, DateTime.MaxValue, true);
		}

		public static IObjectBuilder CreateTask(this IObjectModifier modifier, IType type, Guid parentId)
		{
			var builder = modifier.Create(parentId, type);
			return builder.SetAttribute("state", SystemStates.TASK_NONE_STATE_ID)
				.SetAccessRights(0, AccessLevel.Create | AccessLevel.Edit | AccessLevel.View | AccessLevel.Agreement, DateTime.MaxValue, true);
		}

		public static IObjectBuilder CreateWorkflow(this IObjectModifier modifier, IType type, Guid parentId)
		{
			// A null type, or one whose Id is -1, is rejected before anything is created.
			if (type == null || type.Id == -1)
			{
				throw new Exception("Workflow type not found in the configuration.");
			}

			var builder = modifier.Create(parentId, type);
			return builder.SetAttribute("state", SystemStates.TASK_NONE_STATE_ID)
				.SetAccessRights(0, AccessLevel.Create | AccessLevel.Edit | AccessLevel.View | AccessLevel.Agreement, DateTime.MaxValue, true);
		}

		public static IObjectBuilder CreateStage(this IObjectModifier modifier, int order, Guid parentId, IType stageType)
		{
			if (stageType == null || stageType.Id == -1)
			{
				throw new Exception("Workflow stage type not found in the configuration.");
			}

			// A stage gets order, state and an autoCompleteParent value of 1, but no access-rights
			// call.
			var builder = modifier.Create(parentId, stageType);
			builder.SetAttribute("order", order);
			builder.SetAttribute("state", SystemStates.TASK_NONE_STATE_ID);
			return builder.SetAutocompleteParent(true);
		}
	}
}
