using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for FullScreenBackgroundWindow.xaml: the backdrop behind the device windows
    /// in fullscreen, one window over all screens.
    /// </summary>
    public partial class FullScreenBackgroundWindow : Window
    {
        #region Constructors
        /// <summary>
        /// A backdrop over the whole desktop, all screens together.
        /// </summary>
        public FullScreenBackgroundWindow()
        {
            InitializeComponent();

            Icon = App.GetIcon();

            if (ReflectorConfigSettings.ShowFullscreenBackgroundWindowBorder)
            {
                BorderThickness = new Thickness(2);
            }

            Left = SystemParameters.VirtualScreenLeft;
            Top = SystemParameters.VirtualScreenTop;
            Width = SystemParameters.VirtualScreenWidth;
            Height = SystemParameters.VirtualScreenHeight;

            ApplyBackground();
        }
        #endregion

        #region Methods
        /// <summary>
        /// The desktop picture when the settings ask for it and there is one, else the chosen colour.
        /// </summary>
        internal void ApplyBackground()
        {
            string wallpaper = Registry.GetValue(@"HKEY_CURRENT_USER\Control Panel\Desktop", "WallPaper", null) as string;
            if (ReflectorSettings.UseDesktopBackground && string.IsNullOrEmpty(wallpaper) == false && File.Exists(wallpaper))
            {
                ImageBrush brush = new ImageBrush(new BitmapImage(new Uri(wallpaper)));
                brush.Stretch = Stretch.UniformToFill;
                Background = brush;
            }
            else if (string.IsNullOrEmpty(ReflectorSettings.FullscreenBackground) == false)
            {
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ReflectorSettings.FullscreenBackground));
            }
            else
            {
                Background = Brushes.Black;
            }
        }
        #endregion
    }
}
