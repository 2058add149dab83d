/*
 * Chainable IObjectBuilder extensions that write task attributes under fixed keys and reconcile a
 * task's explicit attachment relations with a requested list; each returns the builder it was
 * given.
 */
namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Ascon.Pilot.SDK;

	public static class ObjectChangeBuilderExtensions
	{
		public static IObjectBuilder SetDeadline(this IObjectBuilder builder, DateTime? deadlineDate, bool isRelative)
		{
			// A null deadline is replaced by DateTime.MaxValue, which skips the UTC conversion and
			// always takes the absolute branch.
			var value = deadlineDate ?? DateTime.MaxValue;
			if (value != DateTime.MaxValue)
			{
				value = value.ToUniversalTime();
			}

			if (isRelative && value != DateTime.MaxValue)
			{
				// Example at UTC+3 with a local deadline two days ahead: localDate is that day's
				// midnight. Adding 23:59:59 and subtracting today's midnight gives 2 days
				// 23:59:59. clientOffset is +3 h, so the interval passed on is 2 days 20:59:59.
				var localDate = value.ToLocalTime().Date;

				var interval = localDate.Add(new TimeSpan(23, 59, 59)) - DateTime.Today;
				var clientOffset = DateTime.Today - DateTime.Today.ToUniversalTime();

				interval = interval.Add(clientOffset.Negate());
				builder.SetAttribute("relativeDeadlineDays", DeadlineSplit.ToString(interval, clientOffset));
				// In relative mode the absolute date is set to MaxValue; the else branch does the
				// reverse by removing relativeDeadlineDays.
				builder.SetAttribute("deadlineDate", DateTime.MaxValue);
			}
			else
			{
				builder.RemoveAttribute("relativeDeadlineDays");
				builder.SetAttribute("deadlineDate", value);
			}

			return builder;
		}

		public static IObjectBuilder SetInitiator(this IObjectBuilder builder, int positionId)
		{
			builder.SetAttribute("initiator", new[] { positionId });
			return builder;
		}

		public static IObjectBuilder SetExecutor(this IObjectBuilder builder, int positionId)
		{
			builder.SetAttribute("executor", new[] { positionId });
			return builder;
		}

		public static IObjectBuilder SetState(this IObjectBuilder builder, Guid state)
		{
			builder.SetAttribute("state", state);
			return builder;
		}

		public static IObjectBuilder SetAutocompleteParent(this IObjectBuilder builder, bool value)
		{
			builder.SetAttribute("autoCompleteParent", value ? 1 : 0);
			return builder;
		}

		public static IObjectBuilder SetAttributeValue(this IObjectBuilder builder, string key, DValue value)
		{
			// Every populated field issues its own SetAttribute call under the same key, in the
			// order string, int, double, date, decimal, Guid, int array; an entirely empty value
			// writes nothing.
			if (value.StrValue != null)
			{
				builder.SetAttribute(key, value.StrValue);
			}

			if (value.IntValue.HasValue)
			{
				builder.SetAttribute(key, value.IntValue.Value);
			}

			if (value.DoubleValue.HasValue)
			{
				builder.SetAttribute(key, value.DoubleValue.Value);
			}

			if (value.DateValue.HasValue)
			{
				builder.SetAttribute(key, value.DateValue.Value);
			}

			if (value.DecimalValue.HasValue)
			{
				builder.SetAttribute(key, value.DecimalValue.Value);
			}

			if (value.GuidValue.HasValue)
			{
				builder.SetAttribute(key, value.GuidValue.Value);
			}

			if (value.ArrayIntValue != null)
			{
				builder.SetAttribute(key, value.ArrayIntValue);
			}

			return builder;
		}

		public static IObjectBuilder SetAttachments(this IObjectBuilder builder, IEnumerable<Guid> attachments, IObjectModifier modifier)
		{
			// A null list leaves attachments unchanged, while an empty list removes every explicit
			// one.
			if (attachments == null)
			{
				return builder;
			}

			var task = builder.DataObject;
			// Only explicit relations are compared, and other relation types are left untouched.
			// Example: current targets A and B with requested B and C gives one new link to C and
			// the removal of A.
			var currentAttachments = task.Relations.Where(x => x.Type == ObjectRelationType.Explicit).ToList();
			var attachmentsToApply = attachments.ToList();
			var attachmentsToDelete =
				currentAttachments.Where(x => attachmentsToApply.All(a => a != x.TargetId)).ToList();
			var attachmentsToLink = attachmentsToApply.Where(x => currentAttachments.All(a => a.TargetId != x))
				.Select(x => new Relation
				{
					Id = Guid.NewGuid(),
					TargetId = x,
					Type = ObjectRelationType.Explicit
				}).ToList();

			foreach (var relation in attachmentsToLink)
			{
				modifier.Link(task.Id, relation);
			}

			foreach (var detachment in attachmentsToDelete)
			{
				modifier.RemoveLink(task, detachment);
			}

			return builder;
		}

		#region private methods

		private static void Link(this IObjectModifier modifier, Guid taskId, IRelation relation)
		{
			// The mirror relation shares the original's Id, type and name but points back at the
			// task, and both are handed to CreateLink together.
			var newRelation = new Relation
			{
				Id = relation.Id,
				TargetId = taskId,
				Type = relation.Type,
				Name = relation.Name
			};

			modifier.CreateLink(relation, newRelation);
		}

		#endregion
	}
}
