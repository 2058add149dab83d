/*
 * Lets an item report whether it has a parent and return that parent untyped.
 */
namespace MelleRa.Windows.Controls.Gantt.View
{
    public interface IParentData
    {
        bool HasParent { get; }
        object Parent { get; }
    }
}
