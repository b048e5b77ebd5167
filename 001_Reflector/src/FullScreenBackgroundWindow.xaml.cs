using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Forms = System.Windows.Forms;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for FullScreenBackgroundWindow.xaml: the backdrop behind the device windows
    /// in fullscreen, either over all screens (one instance) or one per screen (the static calls).
    /// </summary>
    public partial class FullScreenBackgroundWindow : Window
    {
        #region Fields
        private static List<FullScreenBackgroundWindow> FullscreenBackgroundWindows = new List<FullScreenBackgroundWindow>();

        private Forms.Screen Screen;
        #endregion

        #region Constructors
        /// <summary>
        /// A backdrop over the whole desktop, all screens together.
        /// </summary>
        public FullScreenBackgroundWindow() : this(null)
        {
        }

        public FullScreenBackgroundWindow(Forms.Screen screen)
        {
            InitializeComponent();

            Icon = App.GetIcon();
            Screen = screen;

            if (ReflectorConfigSettings.ShowFullscreenBackgroundWindowBorder)
            {
                BorderThickness = new Thickness(2);
            }

            if (Screen == null)
            {
                Left = SystemParameters.VirtualScreenLeft;
                Top = SystemParameters.VirtualScreenTop;
                Width = SystemParameters.VirtualScreenWidth;
                Height = SystemParameters.VirtualScreenHeight;
            }

            ApplyBackground();
        }
        #endregion

        #region Overrides
        /// <summary>
        /// A window for one screen takes that screen's bounds, turned from pixels into WPF units
        /// once the window has a handle to measure with.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (Screen == null)
            {
                return;
            }

            Rect bounds = DittoMirroringConnectionInfoWindow.GetScreenBounds(this, Screen);
            Left = bounds.Left;
            Top = bounds.Top;
            Width = bounds.Width;
            Height = bounds.Height;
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

        #region Static Methods
        internal static void CloseFullscreenBackgrounds()
        {
            foreach (FullScreenBackgroundWindow window in FullscreenBackgroundWindows)
            {
                window.Close();
            }
            FullscreenBackgroundWindows.Clear();
        }

        internal static void OpenFullscreenBackgrounds()
        {
            CloseFullscreenBackgrounds();
            foreach (Forms.Screen screen in Forms.Screen.AllScreens)
            {
                FullScreenBackgroundWindow window = new FullScreenBackgroundWindow(screen);
                FullscreenBackgroundWindows.Add(window);
                window.Show();
            }
        }

        internal static void RefreshFullscreenBackgrounds()
        {
            foreach (FullScreenBackgroundWindow window in FullscreenBackgroundWindows)
            {
                window.ApplyBackground();
            }
        }
        #endregion
    }
}
