/*
 * Immutable pair of predecessor and following task ids with value equality, so equal pairs match
 * as dictionary or set keys.
 */
namespace Elvedex.SYRELIN.Data.Models
{
    public class ShortDependencyInfo
    {
        public ShortDependencyInfo(int predTaskId, int follTaskId)
        {
            PredecessorTaskId = predTaskId;
            FollowingTaskId = follTaskId;
        }

        public int PredecessorTaskId { get; private set; }
        public int FollowingTaskId { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as ShortDependencyInfo;
            if (other == null)
            {
                return false;
            }
            return (this.PredecessorTaskId == other.PredecessorTaskId
                && this.FollowingTaskId == other.FollowingTaskId);
        }

        public override int GetHashCode()
        {
            // Multiplication binds before XOR, and the multiplier makes order matter: (1, 2) gives
            // 397 ^ 2 = 399, while (2, 1) gives 794 ^ 1 = 795.
            return this.PredecessorTaskId * 397 ^ this.FollowingTaskId;
        }
    }
}
