using System.Windows;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for WebcamWindow.xaml. MainWindow only declares an array of these
    /// (WebcamPreviewWindows) and never fills it.
    /// </summary>
    public partial class WebcamWindow : Window
    {
        #region Constructors
        public WebcamWindow()
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
        }
        #endregion
    }
}
