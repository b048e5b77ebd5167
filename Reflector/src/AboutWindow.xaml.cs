/*
 * Fills the About dialog with the app icon, name and version when it is built, and closes it on
 * OK.
 */
using System.Windows;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        #region Constructors
        public AboutWindow()
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
            // The localized title holds a %@ placeholder, which is replaced here by the app name.
            this.Title = Reflector.Properties.Resources.AboutReflector.Replace("%@", App.APPNAME);
            AppNameText.Text = App.APPNAME;
            VersionText.Text = "Version" + App.GetAppVersion();
        }
        #endregion
        #region Event Handlers
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
