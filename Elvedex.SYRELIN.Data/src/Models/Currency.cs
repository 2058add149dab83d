/*
 * Pairs a currency's name with its code; the parameterless constructor leaves both null.
 */
namespace Elvedex.SYRELIN.Data.Models
{
    /// <summary>
    /// Валюта: название и буквенный код.
    /// </summary>
    public class Currency
    {
        public Currency()
        {
        }

        /// <summary>
        /// Stores both values as given, without checks.
        /// </summary>
        public Currency(string name, string code)
        {
            Name = name;
            Code = code;
        }

        public string Name { get; set; }

        public string Code { get; set; }
    }
}
