namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi.Implementations
{
    using System;
    using Ascon.Pilot.SDK;

    /// <summary>
    /// Запись в таблице доступа
    /// </summary>
    public class PilotAccessRecord : IAccessRecord
    {
        /// <summary>
        /// Copies the record into a snapshot; the nested access is copied too, so later changes to
        /// the source record are not seen here. A null record or a null Access throws.
        /// </summary>
        public PilotAccessRecord(IAccessRecord record)
        {
            this.OrgUnitId = record.OrgUnitId;
            this.RecordOwner = record.RecordOwner;
            this.InheritanceSource = record.InheritanceSource;
            // Access is wrapped without a null check, so a source record with no access fails here
            // rather than yielding a null Access.
            this.Access = new PilotAccess(record.Access);
        }

        /// <summary>
        /// Идентификатор подразделения.
        /// </summary>
        public int OrgUnitId { get; }

        /// <summary>
        /// Уровень доступа.
        /// </summary>
        public IAccess Access { get; }

        /// <summary>
        /// ID записи, создавшей права доступа.
        /// Может быть отличным от ID владельца объекта, если у этого объекта работает механизм наследования прав.
        /// </summary>
        public int RecordOwner { get; }

        /// <summary>
        /// ID объекта, от которого наследуются права доступа.
        /// </summary>
        public Guid InheritanceSource { get; }
    }
}
