/*
 * A window that shows a QR code image supplied by its caller and closes when the code is clicked.
 * QuickConnectWindow sets its size, a uniform margin and the image before showing it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SquirrelsWPFControls;
using Squirrels;
using SquirrelsWPFObjects;
using System.Windows.Interop;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for QRCodeWindow.xaml
    /// </summary>
    public partial class QRCodeWindow : Window
    {
        #region Constructors
        public QRCodeWindow()
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
        }
        #endregion
        #region Event Handlers
        private void QRCode_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        #endregion
        #region Methods
        internal void SetQRCodeImageSource(ImageSource qrCodeImageSource)
        {
            // The caller's ImageSource object is assigned as is, so this window shows the same
            // image as the caller.
            QRCodeImageLarge.Source = qrCodeImageSource;
        }
        internal void SetQRCodeImageMargin(double margin)
        {
            // The same margin is applied to all four sides. For example, a margin of 50 leaves 50
            // units on each side of the viewbox.
            QRCodeImageViewbox.Margin = new Thickness(margin);
        }
        #endregion
    }
}
