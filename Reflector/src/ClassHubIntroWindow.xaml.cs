/*
 * Shows an intro dialog with a close button and a discover button, and exposes the state of its
 * checkbox to the window that opened it.
 */
using System.Windows;
using Squirrels;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for ClassHubIntroWindow.xaml
    /// </summary>
    public partial class ClassHubIntroWindow : Window
    {
        #region Properties
        /// <summary>
        /// Read by MainWindow when the window has closed.
        /// </summary>
        internal bool DoNotShowAgain
        {
            get
            {
                // IsChecked is a nullable bool, so an unset or indeterminate box counts as false.
                return DoNotShowAgainCheckBox.IsChecked == true;
            }
        }
        #endregion
        #region Constructors
        public ClassHubIntroWindow()
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
        }
        #endregion
        #region Event Handlers
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void DiscoverClassHubButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] [CH] User clicked Discover ClassHub button");
            // Asks the main window to run its discover action first, then closes the dialog.
            MainWindow.MainWindowInstance.DiscoverClassHub();
            this.Close();
        }
        #endregion
    }
}
