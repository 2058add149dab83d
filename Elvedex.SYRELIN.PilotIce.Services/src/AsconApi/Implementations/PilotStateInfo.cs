namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi.Implementations
{
    using System;
    using Ascon.Pilot.SDK;

    /// <summary>
    /// Описывает стадию жизненного цикла.
    /// </summary>
    public class PilotStateInfo : IStateInfo
    {
        /// <summary>
        /// Snapshot of a lifecycle stage. A null stateInfo throws, and PilotDataObject passes its
        /// ObjectStateInfo here without checking it for null.
        /// </summary>
        public PilotStateInfo(IStateInfo stateInfo)
        {
            this.State = stateInfo.State;
            this.Date = stateInfo.Date;
            this.PersonId = stateInfo.PersonId;
            this.PositionId = stateInfo.PositionId;
        }

        /// <summary>
        /// Жизненный цикл для версии объекта.
        /// </summary>
        public ObjectState State { get; }

        /// <summary>
        /// Дата перехода по стадии жизненного цикла.
        /// </summary>
        public DateTime Date { get; }

        /// <summary>
        /// Id сотрудника, назначившего переход.
        /// </summary>
        public int PersonId { get; }

        /// <summary>
        /// Id должности, от лица которой был назначен переход.
        /// </summary>
        public int PositionId { get; }
    }
}
