// Stand-in for FastReport (Utils.Units): sizes in report pixels, at 96 pixels per inch.
namespace FastReport.Utils
{
    public static class Units
    {
        public const float Centimeters = 96f / 2.54f;
    }
}
