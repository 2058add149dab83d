/*
 * Base for stores. It keeps the facade for subclasses and turns models into XML strings and back
 * with XmlSerializer.
 */
using System;
using System.Text;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Ascon.Pilot.SDK;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public abstract class StoreBase
    {
        #region Fields

        private readonly IAsconApiFacade _asconApi;

        #endregion

        #region Constructors
        public StoreBase(IAsconApiFacade asconApi)
        {
            _asconApi = asconApi;
        }

        #endregion

        #region Properties
        protected IAsconApiFacade AsconApi
        {
            get { return _asconApi; }
        }

        #endregion
        
        #region Methods

        /// <summary>
        /// Creates a new serializer on each call and returns the text the writer has put into the
        /// StringBuilder.
        /// </summary>
        protected string Serialize<TModel>(TModel model)
        {
            var serializer = new XmlSerializer(typeof (TModel));
            var stringBuilder = new StringBuilder();
            using (var writer = XmlWriter.Create(stringBuilder))
            {
                serializer.Serialize(writer, model);
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Returns default(TModel) for null or empty text, and for XML whose root CanDeserialize
        /// rejects. It also returns default after an InvalidOperationException during
        /// deserializing, which is logged with the full text. Callers must expect null for
        /// reference types.
        /// </summary>
        protected TModel Deserialize<TModel>(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                return default(TModel);
            }
            var serializer = new XmlSerializer(typeof (TModel));
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                try
                {
                    return serializer.CanDeserialize(reader) ? (TModel) serializer.Deserialize(reader) : default(TModel);
                }
                catch (InvalidOperationException)
                {
                    FileLogger.Log("Ошибка десериализации. Возможно данные повреждены или формат устарел. Строка десериализации: \n" + xml);
                    return default(TModel);
                }
            }
        }

        #endregion
    }
}
