/*
 * Collects pending attribute writes and removals for one stored object, then replays them onto an
 * object builder. Callers feed values through Modify or the Update/Remove helpers. Each one is
 * compared with the object's current attributes, so only real differences are queued. The forced
 * flag bypasses that comparison. Apply then writes every queued update, then every removal, then a
 * LastModifiedDate stamp.
 */
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.Data.Models.PlanAttributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elvedex.SYRELIN.PilotIce.Services
{
	internal class AttributeModifier
	{
		/// <summary>
		/// Pending writes keyed by attribute name; a later write to the same name replaces the
		/// earlier value.
		/// </summary>
		private readonly Dictionary<string, object> _updatedAttributes = new Dictionary<string, object>();
		private readonly List<string> _removedAttributes = new List<string>();
		private readonly IDataObject _dbObject;

		/// <summary>
		/// True when anything is queued; the LastModifiedDate stamp written by Apply is not
		/// counted.
		/// </summary>
		public bool HasChanges => _updatedAttributes.Any() || _removedAttributes.Any();

		public AttributeModifier(IDataObject dbObject)
		{
			_dbObject = dbObject;
		}

		/// <summary>
		/// Maps each plan attribute kind to its stored name and value form; any kind not listed
		/// throws ArgumentException.
		/// </summary>
		public void Modify(PlanAttributeType type, object currentValue, bool forced = false)
		{
			switch (type)
			{
				case PlanAttributeType.Name:
					Update("Name", currentValue, forced);
					break;
				case PlanAttributeType.Priority:
					Update("Priority", currentValue, forced);
					break;
				case PlanAttributeType.BaseStartTime:
					UpdateOrDeleteNullable<DateTime>("BaseStartTime", currentValue, forced);
					break;
				case PlanAttributeType.BaseEndTime:
					UpdateOrDeleteNullable<DateTime>("BaseEndTime", currentValue, forced);
					break;
                case PlanAttributeType.IniciatorId:
                    Update("InitiatorId", currentValue, forced);
                    break;
                case PlanAttributeType.ResponsibleId:
					// A null id means the attribute should disappear, but a forced call with null
					// queues nothing at all.
					if (currentValue != null)
                    {
                        Update("ResponsibleId", currentValue, forced);
                    }
                    else if (!forced)
                    {
                        Remove("ResponsibleId");
                    }
                    break;
                case PlanAttributeType.PlanState:
					// Enum and bool values are stored as int (e.g. true becomes 1), so
					// ApplyUpdateChanges can write them through its int branch.
					Update("State", Convert.ToInt32(currentValue), forced);
					break;
                case PlanAttributeType.IsApproved:
					Update("IsApproved", Convert.ToInt32(currentValue), forced);
					break;
				case PlanAttributeType.IsDictionaryAdding:
					Update("IsDictionaryAdding", Convert.ToInt32(currentValue), forced);
					break;
				case PlanAttributeType.PlannedCost:
					Update("PlannedCost", currentValue, forced);
					break;
				case PlanAttributeType.ProjectId:
					if (currentValue != null)
					{
						Update("ProjectId", currentValue, forced);
					}
					else if (!forced)
					{
						Remove("ProjectId");
					}
					break;
				case PlanAttributeType.TasksDuration:
					Update("TasksDuration", currentValue, forced);
					break;
				case PlanAttributeType.TasksStartTime:
					UpdateOrDeleteNullable<DateTime>("TasksStartTime", currentValue, forced);
					break;
				case PlanAttributeType.TasksEndTime:
					UpdateOrDeleteNullable<DateTime>("TasksEndTime", currentValue, forced);
					break;
				case PlanAttributeType.BaseEffort:
					Update("BaseEffort", currentValue, forced);
					break;
				default:
					throw new ArgumentException("Plan attribute with type " + type + " was not handled");
			}
		}

		public void Update(string name, object currentValue, bool forced = false)
		{
			// Forced writes are queued even when the stored value already matches.
			if (forced)
			{
				_updatedAttributes[name] = currentValue;
				return;
			}

			// With no attribute dictionary there is nothing to compare against, so the value is
			// always queued.
			if (_dbObject.Attributes == null)
			{
				_updatedAttributes[name] = currentValue;
				return;
			}
			
			var hasKey = _dbObject.Attributes.TryGetValue(name, out var attribute);
			// Stored integers can come back as long; without narrowing, Equals(5L, 5) is false and
			// an unchanged int would be rewritten every time.
			if (attribute is long)
			{
				attribute = Convert.ToInt32(attribute);
			}

			if (!hasKey || !Equals(attribute, currentValue))
			{
				_updatedAttributes[name] = currentValue;
			}
		}

		public void Remove(string name)
        {
            if (_dbObject.Attributes == null) { return; }
			// Only names actually present are queued, so removing an absent attribute leaves
			// HasChanges false.
			if (_dbObject.Attributes.ContainsKey(name))
			{
				_removedAttributes.Add(name);
			}
		}

		public void UpdateOrDeleteNullable<T>(string name, object currentValue, bool forced = false) where T : struct
		{
			// A null currentValue yields an empty nullable and leads to removal; a boxed value of
			// another type makes this cast throw.
			var nullableValue = (T?)currentValue;
			if (nullableValue.HasValue)
			{
				Update(name, nullableValue.Value, forced);
			}
			else if (!forced)
			{
				Remove(name);
			}
		}

		public void Apply(IObjectBuilder builder)
		{
			// Updates run before removals, and the timestamp is written last.
			ApplyUpdateChanges(builder);
			ApplyRemoveChanges(builder);

            if (builder != null)
            {
                builder.SetAttribute("LastModifiedDate", DateTime.Now);
            }
		}

		private void ApplyUpdateChanges(IObjectBuilder builder)
		{
			foreach (var item in _updatedAttributes)
			{
				// Only DateTime, double, int and string values can be written; anything else,
				// including a null queued through Update, throws here.
				if (item.Value is DateTime)
				{
					builder.SetAttribute(item.Key, (DateTime) item.Value);
				}
				else if (item.Value is double)
				{
					builder.SetAttribute(item.Key, (double) item.Value);
				}
				else if (item.Value is int)
				{
					builder.SetAttribute(item.Key, (int) item.Value);
				}
				else if (item.Value is string)
				{
					builder.SetAttribute(item.Key, (string) item.Value);
				}
				else
				{
					throw new InvalidOperationException("Unknown attribute type.");
				}
			}
		}

		private void ApplyRemoveChanges(IObjectBuilder builder)
		{
			foreach (var item in _removedAttributes)
			{
				builder.RemoveAttribute(item);
			}
		}
	}
}
