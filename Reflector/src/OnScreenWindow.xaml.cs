/*
 * Shows a window that displays an on-screen code, which SetCode writes into two text elements,
 * along with a product logo. When a screen is given and the main window's configured position is a
 * corner, the constructor switches to a borderless, fixed-height layout without the logo. It then
 * places the window at that corner of the given screen and keeps it on top. Corner placement first
 * converts the screen's device-pixel bounds into WPF units.
 */
using RFServerWrapper;
using Squirrels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Forms = System.Windows.Forms;
using Drawing = System.Drawing;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for OnScreenWindow.xaml
    /// </summary>
    public partial class OnScreenWindow : Window
    {
        private const string TAG = "OSCWND";

        /// <summary>
        /// Starts at Default, so the constructor's call with a corner value is never skipped by the
        /// equality check in UpdatePosition.
        /// </summary>
        private WinDTReceiverOnscreenCodePosition Position = WinDTReceiverOnscreenCodePosition.OnscreenCodeDefault;
        private Forms.Screen Screen;

        /// <summary>
        /// A null screen keeps the XAML layout and placement, because UpdatePosition reads
        /// Screen.Bounds and is only called when a screen is given.
        /// </summary>
        public OnScreenWindow(string onScreenCode, Forms.Screen screen = null)
        {
            InitializeComponent();

            Icon = App.GetIcon();
            Title = "Ditto Receiver";

            LogoImage.Source = App.GetProductVariantImageSource("code-logo.png");

            Screen = screen;

            SetCode(onScreenCode);

            if (Screen != null &&
                MainWindow.MainWindowInstance.DittoOnscreenCodePosition != WinDTReceiverOnscreenCodePosition.OnscreenCodeDefault &&
                MainWindow.MainWindowInstance.DittoOnscreenCodePosition != WinDTReceiverOnscreenCodePosition.OnscreenCodeMiddleCenter)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                WindowStyle = WindowStyle.None;
                // Set before UpdatePosition because the bottom corners subtract Height from the
                // screen's bottom edge.
                Height = 225;

                OnscreenCodeWithLogoGrid.Visibility = Visibility.Collapsed;
                OnscreenCodeWithNoLogoGrid.Visibility = Visibility.Visible;

                UpdatePosition(MainWindow.MainWindowInstance.DittoOnscreenCodePosition);
            }
        }

        public void SetCode(string onScreenCode)
        {
            OnScreenCodeLabel1.Text = onScreenCode;
            OnScreenCodeLabel2.Text = onScreenCode;
        }

        private void UpdatePosition(WinDTReceiverOnscreenCodePosition position)
        {
            // Repeat calls with the current position return before any window changes.
            if (Position == position)
            {
                return;
            }

            Position = position;

            Drawing.Rectangle bounds = Screen.Bounds;
            // The temporary HwndSource is opened one pixel inside the screen's bounds, so its
            // TransformFromDevice uses that screen's scaling. For example, at 150% a 2880-pixel
            // width becomes 1920 units.
            System.Windows.Interop.HwndSourceParameters p = new System.Windows.Interop.HwndSourceParameters();
            p.SetPosition(bounds.X + 1, bounds.Y + 1);
            System.Windows.Interop.HwndSource hwndS = new System.Windows.Interop.HwndSource(p);
            Point ptScreenOrigin = new Point(0, 0);
            Point ptScreenSize = new Point(0, 0);
            ptScreenOrigin = hwndS.CompositionTarget.TransformFromDevice.Transform(new Point(bounds.X, bounds.Y));
            ptScreenSize = hwndS.CompositionTarget.TransformFromDevice.Transform(new Point(bounds.Width, bounds.Height));
            // Only the two converted points are needed, so the source is released straight away.
            hwndS.Dispose();

            double positionX = ptScreenOrigin.X;
            double positionY = ptScreenOrigin.Y;
            switch (Position)
            {
                case WinDTReceiverOnscreenCodePosition.OnscreenCodeTopLeft:
                    positionX = ptScreenOrigin.X;
                    positionY = ptScreenOrigin.Y;
                    break;

                case WinDTReceiverOnscreenCodePosition.OnscreenCodeTopRight:
                    // Aligns the window's right edge with the screen's right edge. For example,
                    // origin 0, width 1920 and Width 400 give Left 1520.
                    positionX = ptScreenOrigin.X + ptScreenSize.X - Width;
                    positionY = ptScreenOrigin.Y;
                    break;

                case WinDTReceiverOnscreenCodePosition.OnscreenCodeBottomRight:
                    positionX = ptScreenOrigin.X + ptScreenSize.X - Width;
                    positionY = ptScreenOrigin.Y + ptScreenSize.Y - Height;
                    break;

                case WinDTReceiverOnscreenCodePosition.OnscreenCodeBottomLeft:
                    positionX = ptScreenOrigin.X;
                    positionY = ptScreenOrigin.Y + ptScreenSize.Y - Height;
                    break;

                case WinDTReceiverOnscreenCodePosition.OnscreenCodeDefault:
                case WinDTReceiverOnscreenCodePosition.OnscreenCodeMiddleCenter:
                default:
                    // Position has already been stored, but the window is neither moved nor made
                    // topmost.
                    return;
            }
            // Logs Y before X.
            Logger.I(TAG, "[UX] [OSC] OSC window on screen " + (string.IsNullOrWhiteSpace(Screen.DeviceName) ? "[null]" : Screen.DeviceName) + " at " + Position.ToString().Replace(nameof(WinDTReceiverOnscreenCodePosition), "") + "(" + positionY + "," + positionX + " TL)");
            Left = positionX;
            Top = positionY;
            Topmost = true;
        }

    }
}
