// Stand-in for the Extended WPF Toolkit (not served by NuGet here): a named colour of the ColorPicker.
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorItem
    {
        public Color Color { get; set; }
        public string Name { get; set; }

        public ColorItem(Color color, string name)
        {
            Color = color;
            Name = name;
        }
    }
}
