/*
 * Holds the shared facade for stores and converts models to and from XML strings with
 * XmlSerializer.
 */
namespace Elvedex.SYRELIN.PilotIce.Services.Stores
{
	using System;
	using System.IO;
	using System.Text;
	using System.Xml.Serialization;

	using Elvedex.SYRELIN.Common.Helpers;
	using Elvedex.SYRELIN.PilotIce.Services.AsconApi;

	public abstract class StoreBase
	{
		private readonly IAsconApiFacade _asconApi;

		public StoreBase(IAsconApiFacade asconApi)
		{
			_asconApi = asconApi;
		}

		protected IAsconApiFacade AsconApi => _asconApi;

		protected string Serialize<TModel>(TModel model)
		{
			var ser = new XmlSerializer(typeof(TModel));
			var sb = new StringBuilder();
			using (var writer = System.Xml.XmlWriter.Create(sb))
			{
				ser.Serialize(writer, model);
				return sb.ToString();
			}
		}

		protected TModel Deserialize<TModel>(string xml)
		{
			// Null or empty input returns default(TModel) without logging. Mismatched or malformed
			// XML is logged with the full string and also returns default, so callers must treat
			// default as missing or unreadable data.
			if (string.IsNullOrEmpty(xml))
			{
				return default(TModel);
			}

			var serializer = new XmlSerializer(typeof(TModel));
			using (var reader = System.Xml.XmlReader.Create(new StringReader(xml)))
			{
				try
				{
					// CanDeserialize catches a root element that does not match TModel; malformed
					// XML surfaces as the exceptions filtered below.
					if (!serializer.CanDeserialize(reader))
					{
						FileLogger.Log("Ошибка десериализации. Возможно данные повреждены или формат устарел. Строка десериализации: \n" + xml);
						return default(TModel);
					}

					var model = (TModel)serializer.Deserialize(reader);
					return model;
				}
				catch (Exception ex) when (ex is InvalidOperationException || ex is System.Xml.XmlException)
				{
					FileLogger.Log("Ошибка десериализации. Возможно данные повреждены или формат устарел. Строка десериализации: \n" + xml);
					return default(TModel);
				}
			}
		}
	}
}
