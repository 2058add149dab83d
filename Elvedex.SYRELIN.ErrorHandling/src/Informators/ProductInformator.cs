/*
 * Formats a product's name, version, install location and capacity description as four labelled
 * lines followed by a blank line.
 */
using System;
using System.Text;

namespace Elvedex.SYRELIN.ErrorHandling.Informators
{
    public class ProductInformator : IInformator
    {
        private readonly Product _product;
        public ProductInformator(Product product)
        {
            _product = product;
        }

        public string GetInfo()
        {
            var stringInfo = new StringBuilder();
            // A null product is replaced by one whose name, version and location read "Не
            // определено", so the labelled lines are still written.
            Product product = _product ?? new Product {
                Location = "Не определено", Name = "Не определено", Version = "Не определено" 
            };
            stringInfo.AppendLine("Название продукта: " + product.Name);
            stringInfo.AppendLine("Версия продукта: " + product.Version);
            stringInfo.AppendLine("Путь установки продукта: " + product.Location);
            stringInfo.AppendLine("Разрядность продукта: " + product.CapacityDescription);
            stringInfo.AppendLine();

            return stringInfo.ToString();

        }
    }
}
