/*
 * Keys exception days by Date, which ExceptionDay stores without a time part, so lookups need
 * midnight values such as date.Date.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    using System;
    using System.Linq;
    using MelleRa.Windows.Controls.Gantt.Utils;

    public class ExceptionList : LookUpList<DateTime, ExceptionDay>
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
        /// The date must be present: a missing one gives IndexOf(null) of -1, and RemoveItem then
        /// throws.
        /// </summary>
        public void Remove(DateTime date)
        {
            ExceptionDay excepDay = this[date];
            this.RemoveItem(this.IndexOf(excepDay));
        }

        /// <summary>
        /// Each entry is followed by ';'; an empty list gives an empty string.
        /// </summary>
        public override string ToString()
        {
            string exceptionListString = string.Empty;

            if (this.Count > 0)
            {
                exceptionListString = string.Join(";",
                        this.Select(t => t.ToString()).ToArray()) + ";";
            }

            return exceptionListString;

        }
    }
}
