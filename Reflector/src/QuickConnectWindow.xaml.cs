/*
 * A window that shows the quick-connect code and a QR code image, both supplied through its
 * internal setters. Clicking the QR code opens a single, reused QRCodeWindow sized from the
 * monitor's working area. When that window closes, the reference is cleared so the next click
 * creates a new one.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using SquirrelsWPFControls;
using Squirrels;
using SquirrelsWPFObjects;
using System.Windows.Interop;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for QuickConnectWindow.xaml
    /// </summary>
    public partial class QuickConnectWindow : Window
    {
        #region Variables
        private QRCodeWindow QRCodeWindowInstance;
        #endregion
        #region Constructors
        public QuickConnectWindow()
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
            // The resource strings hold a %@ placeholder, which is replaced with the receiver name
            // before display.
            ConnectingToReflectorText.Text = Reflector.Properties.Resources.ConnectingToReflector.Replace("%@", "Ditto Receiver");
            EasilyUseReflectorWithText.Text = Reflector.Properties.Resources.EasilyUseReflectorWithLite.Replace("%@", "Ditto Receiver");
            LogoImage.Source = App.GetProductVariantImageSource("quickconnect-logo.png");
        }
        #endregion
        #region Event Handlers
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void QRCode_ExpandHide(object sender, MouseEventArgs e)
        {
            QRCodeExpandImage.Visibility = Visibility.Hidden;
        }
        private void QRCode_ExpandShow(object sender, MouseEventArgs e)
        {
            QRCodeExpandImage.Visibility = Visibility.Visible;
            // Marking the event handled stops it from routing further, so parent elements do not
            // react to it.
            e.Handled = true;
        }
        public void QRCode_ShowWindow(object sender, MouseButtonEventArgs e)
        {
            ShowQRCodeWindow();
        }
        private void QRCodeWindowInstance_Closed(object sender, EventArgs e)
        {
            // Clearing the reference lets the next ShowQRCodeWindow call create a new window
            // instead of reusing a closed one.
            QRCodeWindowInstance = null;
        }
        #endregion
        #region Methods
        internal void SetQRCodeImageSource(System.Windows.Media.Imaging.WriteableBitmap qrCodeBitmap)
        {
            QRCodeImage.Source = qrCodeBitmap;
        }
        internal void SetQuickConnectCode(string quickConnectCode)
        {
            QuickConnectCodeText.Text = quickConnectCode;
        }
        /// <summary>
        /// If a QR window is already open, it is reused: it is resized, given the current image and
        /// shown again.
        /// </summary>
        private void ShowQRCodeWindow()
        {
            if (QRCodeWindowInstance == null)
            {
                QRCodeWindowInstance = new QRCodeWindow();
                // WPF throws when Owner is set to a window that has not been shown yet, so
                // ownership is only set once this window is loaded.
                if (this.IsLoaded)
                    QRCodeWindowInstance.Owner = this;
                QRCodeWindowInstance.Closed += QRCodeWindowInstance_Closed;
            }
            double h = double.NaN;
            if (QRCodeWindowInstance.Owner != null)
            {
                // When owned, the window takes the full working-area height of the monitor holding
                // this window and centres on it.
                // The height is in device pixels and is converted to WPF units.
                h = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea.Height * PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice.M22;
                QRCodeWindowInstance.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            }
            else
            {
                // Without an owner, the height falls back to the smaller side of the primary
                // working area. For example, a 1920×1040 area gives h = 1040.
                h = Math.Min(Reflector.MainWindow.PrimaryScreenWorkingArea.Height, Reflector.MainWindow.PrimaryScreenWorkingArea.Width);
            }

            // The width is the height minus this window's non-content height, which is the window
            // height less the GridAll height. For example, h = 1040, ActualHeight = 400 and
            // GridAll = 370 give w = 1010.
            double w = h - (this.ActualHeight - GridAll.ActualHeight);
            QRCodeWindowInstance.Height = h;
            QRCodeWindowInstance.Width = w;
            // The margin is 5% of the height. For example, h = 1040 gives a margin of 52 on every
            // side.
            QRCodeWindowInstance.SetQRCodeImageMargin(0.05 * h);
            QRCodeWindowInstance.SetQRCodeImageSource(QRCodeImage.Source);
            QRCodeWindowInstance.Show();
        }
        #endregion
    }
}
