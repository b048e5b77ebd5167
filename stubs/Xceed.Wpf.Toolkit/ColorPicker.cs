// Stand-in for the Extended WPF Toolkit (not served by NuGet here): a drop-down list of named colours.
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Lists StandardColors (at first every named colour of Colors) as swatches; choosing one sets SelectedColor.
    /// </summary>
    public class ColorPicker : ComboBox
    {
        #region Constants
        private const string ITEMTEMPLATE = "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'><StackPanel Orientation='Horizontal'>"
            + "<Rectangle Width='14' Height='14' Stroke='Gray' Margin='0,0,4,0'><Rectangle.Fill><SolidColorBrush Color='{Binding Color}' /></Rectangle.Fill></Rectangle>"
            + "<TextBlock Text='{Binding Name}' /></StackPanel></DataTemplate>";
        #endregion

        #region Dependency Properties
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));
        #endregion

        #region Properties
        public Color SelectedColor
        {
            get
            {
                return (Color)GetValue(SelectedColorProperty);
            }
            set
            {
                SetValue(SelectedColorProperty, value);
            }
        }

        public ObservableCollection<ColorItem> StandardColors
        {
            get
            {
                return (ObservableCollection<ColorItem>)ItemsSource;
            }
            set
            {
                ItemsSource = value;
                SelectItemOf(SelectedColor);
            }
        }
        #endregion

        #region Events
        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add
            {
                AddHandler(SelectedColorChangedEvent, value);
            }
            remove
            {
                RemoveHandler(SelectedColorChangedEvent, value);
            }
        }
        #endregion

        #region Constructors
        public ColorPicker()
        {
            ItemTemplate = (DataTemplate)XamlReader.Parse(ITEMTEMPLATE);
            // The list is filled with every public static colour property of Colors, so it holds
            // well over a hundred entries. The toolkit's ColorPicker starts StandardColors with a
            // short fixed set of colours and keeps the full list separately in AvailableColors.
            StandardColors = new ObservableCollection<ColorItem>(typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(property => new ColorItem((Color)property.GetValue(null), property.Name)));
        }
        #endregion

        #region Methods
        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker colorPicker = (ColorPicker)d;
            colorPicker.SelectItemOf((Color)e.NewValue);
            colorPicker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, SelectedColorChangedEvent));
        }

        /// <summary>Shows an item of this colour; a colour not in the list leaves no item shown.</summary>
        private void SelectItemOf(Color color)
        {
            ColorItem selectedItem = SelectedItem as ColorItem;
            if (selectedItem == null || selectedItem.Color != color)
            {
                SelectedItem = StandardColors.FirstOrDefault(item => item.Color == color);
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            ColorItem colorItem = SelectedItem as ColorItem;
            if (colorItem != null)
            {
                SelectedColor = colorItem.Color;
            }
        }
        #endregion
    }
}
