/*
 * Identifies the license entry to open by firm code, product code and an optional feature code.
 */
namespace Elvedex.Common.CodeMeterHelper.Model
{
    public struct CodeFirmProduct
    {
        public uint FirmCode;
        public uint ProductCode;
        /// <summary>
        /// Null means no feature code; AccessOpen copies it into the access request only when it
        /// has a value.
        /// </summary>
        public uint? FeatureCode;

        /// <summary>
        /// Calling this() zero-initialises every field first, so FeatureCode stays null here.
        /// </summary>
        public CodeFirmProduct(uint firmCode, uint productCode)//конструктор структуры(для проектов без FeatureCode)
            : this()
        {
            FirmCode = firmCode;
            ProductCode = productCode;
        }

        public CodeFirmProduct(uint firmCode, uint productCode, uint featureCode)//конструктор структуры(для проектов с FeatureCode)
            : this()
        {
            FirmCode = firmCode;
            ProductCode = productCode;
            FeatureCode = featureCode;
        }
    }
}
