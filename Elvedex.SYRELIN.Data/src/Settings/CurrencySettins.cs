/*
 * Holds the currency choice for the settings: one selected Currency, defaulting to RUB, and a
 * fixed list of currencies to pick from. The constructor fills the Header text and builds that
 * list. Both are marked XmlIgnore, so XML serialization writes and reads only Currency. After
 * deserialization the constructor has already rebuilt the header and list, and only the selected
 * currency comes from the stored data.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Data.Settings
{
    public class CurrencySettins : ISettings
	{
		/// <summary>
		/// The XML serializer calls this parameterless constructor, so Header and
		/// CurrencyCollection are set even for instances read back from XML.
		/// </summary>
		public CurrencySettins()
		{
			Header = "Настройки валюты";
			CurrencyCollection = CreateCurrencyCollection();
		}

		[XmlIgnore]
		public string Header { get; private set; }

		/// <summary>
		/// Field initializer supplies the default when no currency is stored. It is its own
		/// Currency object, not the RUB entry from CurrencyCollection.
		/// </summary>
		private Currency _currency = new Currency("Российский рубль", "RUB");
		public Currency Currency
		{
			get { return _currency; }
			set { _currency = value; }
		}

		/// <summary>
		/// Not serialized; its public setter lets callers swap in another list, but a fresh
		/// instance always starts with the built-in list.
		/// </summary>
		[XmlIgnore]
		public IEnumerable<Currency> CurrencyCollection { get; set; }

        /// <summary>
        /// Returns a new list on each call with 33 entries, RUB, USD and EUR first and the rest
        /// after them.
        /// </summary>
        private IEnumerable<Currency> CreateCurrencyCollection()
        {
            return new List<Currency>()
            {
                new Currency("Российский рубль", "RUB"),
                new Currency("Доллар США", "USD"),
                new Currency("Евро", "EUR"),
                new Currency("Австралийский доллар", "AUD"),
                new Currency("Азербайджанский манат", "AZN"),
                new Currency("Армянский драм", "AMD"),
                new Currency("Белорусский рубль", "BYR"),
                new Currency("Болгарский лев", "BGN"),
                new Currency("Бразильский реал", "BRL"),
                new Currency("Венгерский форинт", "HUF"),
                new Currency("Датская крона", "DKK"),
                new Currency("Индийская рупия", "INR"),
                new Currency("Казахский тенге", "KZT"),
                new Currency("Канадский доллар", "CAD"),
                new Currency("Киргизский сом", "KGS"),
                new Currency("Китайский юань", "CNY"),
                new Currency("Корейская вона", "KRW"),
                new Currency("Литовский лит", "LTL"),
                new Currency("Молдавский лей", "MDL"),
                new Currency("Норвежская крона", "NOK"),
                new Currency("Польский злотый", "PLN"),
                new Currency("Новый румынский лей", "RON"),
                new Currency("Сингапурский доллар", "SGD"),
                new Currency("Таджикский сомони", "TJS"),
                new Currency("Турецкая лира", "TRY"),
                new Currency("Узбекский сум", "UZS"),
                new Currency("Украинская гривна", "UAH"),
                new Currency("Фунт стерлингов", "GBP"),
                new Currency("Чешская крона", "CZK"),
                new Currency("Шведская крона", "SEK"),
                new Currency("Швейцарский франк", "CHF"),
                new Currency("Южноафриканский рэнд", "ZAR"),
                new Currency("Японская йена", "JPY"),

            };
        }
	}
}
