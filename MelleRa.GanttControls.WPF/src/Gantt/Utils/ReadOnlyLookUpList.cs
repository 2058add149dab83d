/*
 * Read-only view over a LookUpList: it wraps the same list, so its changes show here, and key
 * lookups go to that list's dictionary.
 */
namespace MelleRa.Windows.Controls.Gantt.Utils
{
    using System.Collections.ObjectModel;

    public class ReadOnlyLookUpList<T1, T2> : ReadOnlyObservableCollection<T2>
    {
        private LookUpList<T1, T2> list;

        public ReadOnlyLookUpList(LookUpList<T1, T2> list) : base(list)
        {
            this.list = list;
        }

        /// <summary>
        /// Hands out the writable list to code in this assembly, as CalendarWithExceptions.ToString
        /// uses it.
        /// </summary>
        internal LookUpList<T1, T2> GetLookUpList()
        {
            return this.list;
        }

        public virtual T2 this[T1 key]
        {
            get
            {
                if (this.list.ContainsKey(key))
                {
                    return this.list[key];
                }
                else
                {
                    return default(T2);
                }
            }
        }

        public bool ContainsKey(T1 key)
        {
            if (this.list.ContainsKey(key))
            {
                return true;
            }

            return false;
        }
    }
}
