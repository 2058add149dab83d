/*
 * Copies an IPerson into a snapshot whose properties are all assigned once in the constructor,
 * with each position turned into a PilotPosition so that no part refers back to the source person.
 */
namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi.Implementations
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Ascon.Pilot.SDK;

    public class PilotPerson : IPerson
    {
        public PilotPerson(IPerson person)
        {
            // A null person throws here, so PilotDataObject and PilotTaskObject check for null
            // before constructing one.
            this.Id = person.Id;
            this.Login = person.Login;
            this.DisplayName = person.DisplayName;
            // A new List is built before it is wrapped, so Positions is a real copy, unlike the
            // Guid wrappers in PilotDataObject. A null source list stays null rather than becoming
            // empty.
            this.Positions = person.Positions == null
                ? null
                : new ReadOnlyCollection<IPosition>(
                      new List<IPosition>(person.Positions.Select(x => (IPosition)new PilotPosition(x))));
            // MainPosition gets its own PilotPosition, so it is a different object from any
            // matching entry in Positions; compare positions by Order and Position, not by
            // reference.
            this.MainPosition = person.MainPosition == null ? null : new PilotPosition(person.MainPosition);
            this.Comment = person.Comment;
            this.Sid = person.Sid;
            this.IsDeleted = person.IsDeleted;
            this.IsAdmin = person.IsAdmin;
            this.ActualName = person.ActualName;
        }

        /// <summary>
        /// Идентификатор.
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Логин.
        /// </summary>
        public string Login { get; }

        /// <summary>
        /// Отображаемое имя.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Должности.
        /// </summary>
        public ReadOnlyCollection<IPosition> Positions { get; }

        /// <summary>
        /// Основная должность.
        /// </summary>
        public IPosition MainPosition { get; }

        /// <summary>
        /// Комментарий.
        /// </summary>
        public string Comment { get; }

        /// <summary>
        /// Security идентификатор.
        /// </summary>
        public string Sid { get; }

        /// <summary>
        /// Признак: сотрудник удален.
        /// </summary>
        public bool IsDeleted { get; }

        /// <summary>
        /// Признак администратора.
        /// </summary>
        public bool IsAdmin { get; }

        /// <summary>
        /// Системное имя.
        /// </summary>
        public string ActualName { get; }
    }
}
