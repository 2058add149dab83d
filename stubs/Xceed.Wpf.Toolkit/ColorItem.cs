// Stand-in for Xceed.Wpf.Toolkit (ColorItem): a named colour of a palette.
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorItem
    {
        public ColorItem(Color color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color Color { get; }

        public string Name { get; }
    }
}
