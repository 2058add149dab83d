/*
 * Batches UI refreshes: between BeginUpdate and EndUpdate, update requests are queued instead of
 * run, each IUIUpdateable at most once, and EndUpdate runs them all in one pass. A queued element
 * keeps a tag only while every request for it carries that same tag; it then gets PartialUpdate
 * with the tag, otherwise TotalUpdate. Outside a batch, TryDelayedUpdate calls PartialUpdate at
 * once. State is static and shared by every caller, and DelayUpdates pairs the begin and end calls
 * through a using block.
 */
using System;
using System.Collections.Generic;


namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public class DelayUpdateUtil
    {
        static Dictionary<IUIUpdateable, object> _dirtyDic;

        static DirtyStorage _dirtyStorage;

        static DelayUpdateUtil() 
        {
            _dirtyDic = new Dictionary<IUIUpdateable, object>();
            _dirtyStorage = new DirtyStorage();

            IsUpdating = false;
        }

        public static bool IsUpdating { get; private set; }

        /// <summary>
        /// Returns false when a batch is already open, so nested callers don't reset the queue;
        /// only the caller that got true should call EndUpdate.
        /// </summary>
        public static bool BeginUpdate()
        {
            if (IsUpdating == true)
                return false;

            _dirtyDic.Clear();
            _dirtyStorage.Clear();

            IsUpdating = true;
            return true;
        }


        public static void TryDelayedUpdate(IUIUpdateable ui, object tag)
        {
            TryDelayedUpdate(ui, tag, null);
        }

        public static void TryDelayedUpdate(IUIUpdateable ui, object tag, Type insertBeforeType)
        {
            if (IsUpdating)
            {
                DelayUpdate(ui, tag, insertBeforeType);
            }
            else
            {
                ui.PartialUpdate(tag);
            }
        }

        /// <summary>
        /// Its tag is removed from _dirtyDic as well.
        /// </summary>
        public static void RemoveUpdates(IUIUpdateable ui)
        {
            _dirtyStorage.Remove(ui);
            _dirtyDic.Remove(ui);
        }

        internal static void DelayUpdate(IUIUpdateable ui, object tag)
        {
            DelayUpdate(ui, tag, null);
        }

        /// <summary>
        /// Queues ui only if it isn't queued yet. With insertBeforeType, ui goes just before the
        /// first queued element of exactly that type, or at the end if there is none, so it updates
        /// after that element because EndUpdate walks the queue backwards. Example: queue [A of
        /// that type, B] plus C gives [C, A, B], run as B, A, C.
        /// </summary>
        internal static void DelayUpdate(IUIUpdateable ui, object tag, Type insertBeforeType)
        {
            if (_dirtyStorage.Contains(ui) == false)
            {
                if (insertBeforeType != null)
                {
                    //find index
                    for (int i = 0; i < _dirtyStorage.Count(); i++)
                    {
                        IUIUpdateable ui2 = _dirtyStorage.GetAt(i);
                        if (ui2.GetType() == insertBeforeType)
                        {
                            _dirtyStorage.Add(ui, i);
                            break;
                        }
                    }
                    if (_dirtyStorage.Contains(ui) == false)
                    {
                        _dirtyStorage.Add(ui);
                    }
                }
                else
                {
                    _dirtyStorage.Add(ui);
                }

                // A null tag on the first request stores nothing, so the element will get
                // TotalUpdate.
                if (tag != null)
                {
                    _dirtyDic[ui] = tag;
                }
            }
            else
            {
                if (_dirtyDic.ContainsKey(ui))
                {
                    // Tags are compared by reference. A second, different tag drops the stored
                    // one, so EndUpdate falls back to TotalUpdate for this element instead of
                    // picking one of the tags.
                    if (_dirtyDic[ui] != tag)
                    {
                        _dirtyDic.Remove(ui);
                    }
                }
            }
        }

        public static void EndUpdate()
        {
            IsUpdating = false;
            // Snapshots queue and tags, then clears both before running any update. An update
            // requested from inside this loop therefore runs PartialUpdate at once, since
            // IsUpdating is already false, and never touches the list being walked.
            IUIUpdateable[] dirtyUIList = _dirtyStorage.ToArray();

            Dictionary<IUIUpdateable, object> holder = new Dictionary<IUIUpdateable, object>();
            CopyDictionary(_dirtyDic, holder);

            _dirtyDic.Clear();
            _dirtyStorage.Clear();

            // Walks from the last queued element to the first.
            for (int i = dirtyUIList.Length - 1; i >= 0; i--)
            {
                IUIUpdateable ui = dirtyUIList[i];

                if(holder.ContainsKey(ui))
                {
                    ui.PartialUpdate(holder[ui]);
                }
                else
                {
                    ui.TotalUpdate();
                }
            }

            dirtyUIList = null;
            holder.Clear();
        }

        private static void CopyDictionary(Dictionary<IUIUpdateable, object> source, Dictionary<IUIUpdateable, object> dest)
        {
            foreach(IUIUpdateable key in source.Keys)
            {
                dest[key] = source[key];
            }
        }
    }

    //callers of BeginUpdate()/EndUpdate() must remember to invoke them in pairs. This class helps to do this in "using" scope
    public class DelayUpdates : IDisposable
    {
        public DelayUpdates()
        {
            // A nested DelayUpdates gets false here and its Dispose does nothing, so only the
            // outermost scope flushes the queue when it ends.
            startedBeginUpdate = DelayUpdateUtil.BeginUpdate();
        }

        #region IDisposable Members

        public void Dispose()
        {
            //call EndUpdate only if BeginUpdate returned true
            if (startedBeginUpdate)
                DelayUpdateUtil.EndUpdate();
        }
        #endregion

        //flag to remmeber if BeginUpdate() was finished successfully
        bool startedBeginUpdate;
    }
}
