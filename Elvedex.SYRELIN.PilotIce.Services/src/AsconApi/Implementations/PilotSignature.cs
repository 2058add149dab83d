namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi.Implementations
{
    using System;
    using Ascon.Pilot.SDK;

    /// <summary>
    /// Signature snapshot with only value copies; every field is a Guid, int or string, so the copy
    /// shares nothing mutable with the source.
    /// </summary>
    public class PilotSignature : ISignature
    {
        /// <summary>
        /// Role and RequestedSigner are copied as given; both null and empty mean "none", so
        /// compare them with string.IsNullOrEmpty.
        /// </summary>
        public PilotSignature(ISignature signature)
        {
            this.Id = signature.Id;
            this.DatabaseId = signature.DatabaseId;
            this.PositionId = signature.PositionId;
            this.Role = signature.Role;
            this.Sign = signature.Sign;
            this.RequestedSigner = signature.RequestedSigner;
            this.ObjectId = signature.ObjectId;
        }

        /// <summary>
        /// Идентификатор подписи.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Идентификатор БД, в которой создана подпись.
        /// </summary>
        public Guid DatabaseId { get; }

        /// <summary>
        /// Идентификатор должности, на представителя которой создана подпись.
        /// </summary>
        public int PositionId { get; }

        /// <summary>
        /// Статус подписи, с которой представитель должности подписал объект.
        /// null/string.Empty - подписал без статуса.
        /// </summary>
        public string Role { get; }

        /// <summary>
        /// Содержимое подписи.
        /// </summary>
        public string Sign { get; }

        /// <summary>
        /// Фамилия и инициалы поручителя.
        /// null/string.Empty - поручителя нет.
        /// </summary>
        public string RequestedSigner { get; }

        /// <summary>
        /// Идентификатор объекта, к которому относится подпись.
        /// </summary>
        public Guid ObjectId { get; }
    }
}
