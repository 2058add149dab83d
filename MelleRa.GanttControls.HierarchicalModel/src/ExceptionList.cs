/*
 * Holds exception days indexed by their date and writes them as ';'-joined entries with a trailing
 * ';'.
 */
using System;
using System.Linq;
using MelleRa.GanttControls.ModelsUtils;

namespace MelleRa.GanttControls.HierarchicalModel
{
    public class ExceptionList : LookUpList<DateTime,ExceptionDay>
    {
        protected override DateTime GetKeyFromValue(ExceptionDay value)
        {
            return value.Date;
        }

        public bool Contains(DateTime date)
        {
            return this.ContainsKey(date);
        }

        /// <summary>
        /// The date must be present: otherwise the lookup gives null, IndexOf gives -1 and
        /// RemoveItem throws. Removal also updates the key index.
        /// </summary>
        public void Remove(DateTime date)
        {
            ExceptionDay removeItem = this[date];
            this.RemoveItem(this.IndexOf(removeItem));            
        }

        public override string ToString()
        {
            string retString = string.Empty;
            if (this.Count > 0)
                retString = string.Join(";", this.Select(t => t.ToString()).ToArray())+";";
            return retString;
        }

    }
}
