/*
 * An ordered list of header definitions that raises collection-change notifications. InsertInOrder
 * uses TimeScaleHeaderDefinition's comparison operators to keep larger headers first. Headers can
 * be looked up by index or by type and are compared element by element. Clone produces a copy in
 * which every header is itself cloned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelleRa.Windows.Controls.Gantt
{
    public class TimeScaleHeaderDefinitions : ObservableCollection<TimeScaleHeaderDefinition>
    {
        public TimeScaleHeaderDefinitions()
        {
        }

        /// <summary>
        /// Adds the headers in the given order without sorting; a null array throws when the loop
        /// enumerates it.
        /// </summary>
        public TimeScaleHeaderDefinitions(TimeScaleHeaderDefinition[] defs)
        {
            foreach (TimeScaleHeaderDefinition def in defs)
            {
                this.Add(def);
            }
        }

        public static bool IsContentEqual(TimeScaleHeaderDefinitions left, TimeScaleHeaderDefinitions right)
        {
            if (left == null && right == null) return true;
            // The null tests run before Count is read, so Count is never read on a null
            // collection.
            if (left == null && right != null || left != null && right == null || left.Count != right.Count) return false;

            for (int i = 0; i < left.Count; i++)
            {
                // Order matters: the same headers in a different order are not equal.
                if (left[i] != right[i]) return false;
            }

            return true;
        }

        public new TimeScaleHeaderDefinition this[int index]
        {
            get
            {
                // Hides the base indexer with a get-only one, so this type's indexer cannot assign
                // elements.
                return (TimeScaleHeaderDefinition)base[index];
            }
        }

        public TimeScaleHeaderDefinition this[TimeScaleType type]
        {
            get
            {
                foreach (TimeScaleHeaderDefinition tshd in this)
                {
                    // Returns the first header of that type, or null if none matches. For Custom
                    // it returns the first custom header whatever its hint.
                    if (tshd.Type == type) return tshd;
                }

                return null;
            }
        }

        public void InsertInOrder(TimeScaleHeaderDefinition def)
        {
            for (int i = 0; i < this.Count; i++)
            {
                // this[i] < def means this[i] is not greater than def, so def goes before the
                // first header that is smaller or equal. Example: with [Custom hint (3, Days),
                // Days], inserting Custom hint (2, Days) skips the first, which is greater, and
                // lands before Days. Any Custom header without a hint makes this throw.
                if (this[i] < def)
                {
                    this.Insert(i, def);
                    return;
                }
            }

            this.Add(def);
        }

        public void RemoveType(TimeScaleType type)
        {
            // Custom throws. Any other type removes only the first matching header and does
            // nothing when none matches.
            if (type == TimeScaleType.Custom) throw new Exception("RemoveType is not supported for TimeScaleType.Custom type.");

            for (int i = 0; i < this.Count; i++)
            {
                TimeScaleHeaderDefinition def = this[i];
                if (def.Type == type)
                {
                    this.Remove(def);
                    return;
                }
            }
        }

        public TimeScaleHeaderDefinitions Clone()
        {
            TimeScaleHeaderDefinitions newCollection = new TimeScaleHeaderDefinitions();
            newCollection.Clear();
            foreach (TimeScaleHeaderDefinition def in this)
            {
                // Each header is cloned, so the new collection can be changed without touching
                // these headers; hint objects are still shared.
                var newDef = def.Clone();
                newCollection.Add(newDef);
            }

            return newCollection;
        }

        public static bool operator ==(TimeScaleHeaderDefinitions left, TimeScaleHeaderDefinitions right)
        {
            if ((object)left == null && (object)right == null) return true;
            if ((object)left == null || (object)right == null) return false;

            if (left.Count != right.Count) return false;
            for (int i = 0; i < left.Count; i++)
            {
                // The same element-by-element check as IsContentEqual, using
                // TimeScaleHeaderDefinition's !=.
                if (left[i] != right[i]) return false;
            }
            return true;
        }

        public static bool operator !=(TimeScaleHeaderDefinitions left, TimeScaleHeaderDefinitions right)
        {
            return !(left == right);
        }
    }
}
