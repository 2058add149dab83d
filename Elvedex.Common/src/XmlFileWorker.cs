using System.IO;

namespace Elvedex.Common
{
    /// <summary>
    /// Reads objects from xml files.
    /// </summary>
    public static class XmlFileWorker
    {
        /// <summary>
        /// Deserializes the object of type T that the file holds.
        /// </summary>
        public static T Load<T>(string fileName)
        {
            return DataSerializer.DeserializeData<T>(File.ReadAllText(fileName));
        }
    }
}
