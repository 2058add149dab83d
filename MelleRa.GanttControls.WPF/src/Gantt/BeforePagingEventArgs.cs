/*
 * Event data pairing a paging direction flag with the inherited Cancel flag that handlers may set.
 */
using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt
{
    public class BeforePagingEventArgs : CancelEventArgs
    {
        public bool PagingRight { get; private set; }

        public BeforePagingEventArgs(bool pagingRight, bool cancel) : base (cancel)
        {
            PagingRight = pagingRight;
        }
    }
}
