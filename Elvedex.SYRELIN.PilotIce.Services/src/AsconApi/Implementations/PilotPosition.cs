namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi.Implementations
{
    using Ascon.Pilot.SDK;

    /// <summary>
    /// Описатель должности выбранного сотрудника.
    /// </summary>
    public class PilotPosition : IPosition
    {
        /// <summary>
        /// Copies the two ints; Order is the position's rank within the person's list of positions.
        /// </summary>
        public PilotPosition(IPosition position)
        {
            this.Order = position.Order;
            this.Position = position.Position;
        }

        /// <summary>
        /// Порядок.
        /// </summary>
        public int Order { get; }

        /// <summary>
        /// Должность.
        /// </summary>
        public int Position { get; }

    }
}
