using Elvedex.Common;

namespace Elvedex.SYRELIN.Data.Extensions
{
    public static class DataCloner
    {
        /// <summary>
        /// Важный момент! Классы, метод GetDeepCopy которых будет вызываться, должны быть Сериализуемы
        /// </summary>
        /// <param name="source">Объект для глубокого копирования</param>
        /// <wiki-function-description>
        /// Копирует объект с сериализуемыми данными.
        /// Используется в моменты, когда нужно создать полную копию объекта без использования конструктора по умолчанию,
        /// поскольку конструктор не сможет учесть все внутренние данные, необходимые для полной копии объекта.
        /// Так же используется при экспорте\импорте планов, когда мы сначала на основании ранее сохранённого плана формируем
        /// ProjectFromExchange с дополнительными данными по ресурсам и работам, которые необходимо вычленить в итоговый экспортируемый объект ExportContainer.
        /// </wiki-function-description>
        public static T GetDeepCopy<T>(T source)
        {
            // Copies by a serialize/deserialize round trip, so T needs no usable constructor. Only
            // data that DataSerializer writes out reaches the copy, so T and everything it holds
            // must be serializable.
            return DataSerializer.DeserializeData<T>(DataSerializer.SerealizeData(source));
        }
    }
}
