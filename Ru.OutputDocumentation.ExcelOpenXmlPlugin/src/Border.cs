/*
 * Names the four cell edges, used as keys when reading border styles.
 */
namespace ExcelOpenXmlPlugin
{
	public enum Border
	{
		Left = 0,
		Right = 1,
		Top = 2,
		Bottom = 3,
	}
}
