using System.Collections.Generic;
using System.Printing;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel.Printing
{
    /// <summary>
    /// Ориентация страницы с её названием для выбора в окне печати.
    /// </summary>
    public class SyrelinPageOrientation
    {
        public SyrelinPageOrientation(PageOrientation orientation, string name)
        {
            Orientation = orientation;
            Name = name;
        }

        public PageOrientation Orientation { get; }

        public string Name { get; }

        /// <summary>
        /// Варианты в порядке, в котором их индекс хранится в настройках.
        /// </summary>
        public static IEnumerable<SyrelinPageOrientation> GetAvailableOptions()
        {
            yield return new SyrelinPageOrientation(PageOrientation.Portrait, Resources.OrientationHorizontal);
            yield return new SyrelinPageOrientation(PageOrientation.Landscape, Resources.OrientationVertical);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
