/*
 * Formats a product's name, version, install location and capacity description as labelled lines,
 * followed by an empty line.
 */
using System.Text;

namespace Elvedex.Common.ErrorHandling.Informators
{
    /// <summary>
    ///     Информация о продукте
    /// </summary>
    public class ProductInformator : IInformator
    {
        private readonly Product _product;

        public ProductInformator(Product product)
        {
            _product = product;
        }

        #region IInformator Members

        public string GetInfo()
        {
            var stringInfo = new StringBuilder();

            // A null product is replaced by a placeholder whose name, version and location are "Не
            // определено". Its capacity description is whatever a new Product supplies.
            Product product = _product ?? new Product
            {
                Location = "Не определено",
                Name = "Не определено",
                Version = "Не определено"
            };

            stringInfo.AppendLine("Название продукта: " + product.Name);
            stringInfo.AppendLine("Версия продукта: " + product.Version);
            stringInfo.AppendLine("Путь установки продукта: " + product.Location);
            stringInfo.AppendLine("Разрядность продукта: " + product.CapacityDescription);
            stringInfo.AppendLine();

            return stringInfo.ToString();
        }

        #endregion
    }
}
