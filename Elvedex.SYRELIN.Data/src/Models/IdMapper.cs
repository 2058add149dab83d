using System;
using System.Collections.Generic;

namespace Elvedex.SYRELIN.Data.Models
{
    /// <summary>
    ///     Статическая сущность, содержащая данные для сопоставления id-объектов в объекте и БД (и наоборот)
    /// </summary>
    public static class IdMapper
    {
        /// <summary>
        ///     Словарь для поиска меток на разных типах объектов.
        /// </summary>
        public static readonly Dictionary<string, Id> ObjectIds = new Dictionary<string, Id>();

        /// <summary>
        ///     Словарь для связи между старым и новым Id ресурса
        /// </summary>
        public static readonly Dictionary<string, string> ResourceIds = new Dictionary<string, string>();

        /// <summary>
        ///     Словарь для связи между id (Guid) плана и id (int) в NetPlan
        /// </summary>
        public static readonly Dictionary<Guid, int> PilotToNetworkIds = new Dictionary<Guid, int>();

        /// <summary>
        ///     Словарь для связи между id (int) в NetPlan и id (Guid) плана
        /// </summary>
        public static readonly Dictionary<int, Guid> NetworkToPilotIds = new Dictionary<int, Guid>();

        /// <summary>
        ///     Словарь для связи между предыдущим id (int) и новым id (int) СПЛАНИРОВАННОЙ задачи
        /// </summary>
        public static readonly Dictionary<int, int> TaskIds = new Dictionary<int, int>();

        /// <summary>
        /// Словарь для генерации новых Oid для Work в в серверном объекте Project (аналогично WorkDictionary в ProjectFromExchange)
        /// </summary>
        public static readonly Dictionary<string, string> PilotTaskIds = new Dictionary<string, string>();
    }
}
