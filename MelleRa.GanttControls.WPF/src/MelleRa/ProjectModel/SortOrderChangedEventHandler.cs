/*
 * Signature of handlers for sort-order changes, which receive the sender and
 * SortOrderChangedEventArgs.
 */
namespace MelleRa.ProjectModel
{
    public delegate void SortOrderChangedEventHandler(object sender, SortOrderChangedEventArgs e);
}
