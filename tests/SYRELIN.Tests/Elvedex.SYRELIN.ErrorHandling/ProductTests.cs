/*
 * `Product.LoadAssemblyInfo` reads the built `ErrorHandling` assembly from disk, and the result is
 * compared with what reflection reports for the same assembly. `ProductInformator` then has to
 * show that name in its text.
 */
using System.IO;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.ErrorHandling.Informators;
using Xunit;

namespace SYRELIN.Tests.ErrorHandling
{
    public class ProductTests
    {
        [Fact]
        public void LoadAssemblyInfoReadsNameAndVersionOfABuiltAssembly()
        {
            var assembly = typeof(IInformator).Assembly;

            Product product = Product.LoadAssemblyInfo(assembly.Location);

            Assert.Equal("Elvedex.SYRELIN.ErrorHandling", product.Name);
            Assert.Equal(assembly.GetName().Version.ToString(), product.Version);
            // `Location` holds the folder of the assembly, not the path of the file.
            Assert.Equal(Path.GetDirectoryName(assembly.Location), product.Location);
            string info = new ProductInformator(product).GetInfo();
            Assert.Contains("Название продукта: Elvedex.SYRELIN.ErrorHandling", info);
        }
    }
}
