namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi.Implementations
{
    using System.Collections.ObjectModel;
    using Ascon.Pilot.SDK;

    /// <summary>
    /// Класс - описатель выбранного подразделения.
    /// </summary>
    public class PilotOrganisationUnit : IOrganisationUnit
    {
        /// <summary>
        /// Copies the unit into a snapshot. The child id list is copied into a new list, so edits
        /// to the source list do not reach the snapshot.
        /// </summary>
        public PilotOrganisationUnit(IOrganisationUnit organisationUnit)
        {
            this.Id = organisationUnit.Id;
            this.Title = organisationUnit.Title;
            this.IsDeleted = organisationUnit.IsDeleted;
            // A null Children list stays null and is not turned into an empty collection, so
            // callers must keep checking it for null.
            this.Children = organisationUnit.Children == null
                ? null
                : new ReadOnlyCollection<int>(organisationUnit.Children);
            this.IsPosition = organisationUnit.IsPosition;
            this.IsChief = organisationUnit.IsChief;
        }

        /// <summary>
        /// Идентификатор.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Наименование.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Признак удаления.
        /// </summary>
        public bool IsDeleted { get; }

        /// <summary>
        /// Список идентификаторов дочерних подразделений.
        /// </summary>
        public ReadOnlyCollection<int> Children { get; }

        /// <summary>
        /// Признак должности.
        /// </summary>
        public bool IsPosition { get; }

        /// <summary>
        /// Признак руководителя.
        /// </summary>
        public bool IsChief { get; }
    }
}
