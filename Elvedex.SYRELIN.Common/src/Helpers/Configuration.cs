namespace Elvedex.SYRELIN.Common.Helpers
{
    /// <summary>
    /// The settings of config.xml beside the program: interface culture and licence codes.
    /// </summary>
    public class Configuration
    {
        public string Culture { get; set; }

        public string FirmCode { get; set; }

        public string ProductCode { get; set; }
    }
}
