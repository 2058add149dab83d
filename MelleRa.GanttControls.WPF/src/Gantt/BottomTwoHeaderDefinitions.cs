using System.Runtime.CompilerServices;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// The two finest visible time scale headers, the finest first. Each header added remembers
    /// its index, which GetIndex reads back.
    /// </summary>
    public class BottomTwoHeaderDefinitions : TimeScaleHeaderDefinitions
    {
        private static readonly ConditionalWeakTable<TimeScaleHeaderDefinition, object> Indices =
            new ConditionalWeakTable<TimeScaleHeaderDefinition, object>();

        protected override void InsertItem(int index, TimeScaleHeaderDefinition item)
        {
            base.InsertItem(index, item);
            Indices.AddOrUpdate(item, index);
        }

        /// <summary>
        /// The index of the header among the bottom two it was last added to, or -1.
        /// </summary>
        public static int GetIndex(TimeScaleHeaderDefinition header)
        {
            object index;
            return Indices.TryGetValue(header, out index) ? (int)index : -1;
        }
    }
}
