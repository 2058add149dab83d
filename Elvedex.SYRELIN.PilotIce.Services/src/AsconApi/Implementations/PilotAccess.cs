namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi.Implementations
{
    using System;
    using Ascon.Pilot.SDK;

    /// <summary>
    /// Права доступа.
    /// </summary>
    public class PilotAccess : IAccess
    {
        /// <summary>
        /// Copies the access flags and expiry into a snapshot. Every member is a value type, so
        /// nothing is shared with the source.
        /// </summary>
        public PilotAccess(IAccess access)
        {
            this.AccessLevel = access.AccessLevel;
            this.ValidThrough = access.ValidThrough;
            this.IsInheritable = access.IsInheritable;
            this.IsInherited = access.IsInherited;
        }

        /// <summary>
        /// Уровень доступа.
        /// </summary>
        public AccessLevel AccessLevel { get; }

        /// <summary>
        /// Дата, до которой действуют права доступа.
        /// </summary>
        public DateTime ValidThrough { get; }

        /// <summary>
        /// Флаг, отражает необходимость передачи прав доступа.
        /// </summary>
        public bool IsInheritable { get; }

        /// <summary>
        /// Признак унаследованных прав доступа.
        /// </summary>
        public bool IsInherited { get; }
    }
}
