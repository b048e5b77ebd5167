/*
 * Shows the help text with the help desk's email, phone and web address, hiding each contact the
 * service leaves blank. Clicking the email or the address passes a mailto link or the address
 * itself to Process.Start, and any failure to open it is logged rather than thrown.
 */
using System;
using System.Diagnostics;
using System.Windows;
using Squirrels;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for DittoHelpWindow.xaml: the help text and the help desk's contacts from the service.
    /// </summary>
    public partial class DittoHelpWindow : Window
    {
        #region Variables
        private const string TAG = "DTHELPWND";
        #endregion
        #region Constructors
        public DittoHelpWindow(string helpText, string helpDeskEmail, string helpDeskPhone, string helpDeskURL)
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
            this.Title = App.APPNAME;
            HelpText.Text = helpText;
            HelpDeskEmailRun.Text = helpDeskEmail;
            // The "Phone: " prefix is set even for a blank number, but the line below then
            // collapses it.
            HelpDeskPhoneText.Text = "Phone: " + helpDeskPhone;
            HelpDeskURLRun.Text = helpDeskURL;
            // A contact the service does not give is left out.
            HelpDeskEmailText.Visibility = string.IsNullOrWhiteSpace(helpDeskEmail) ? Visibility.Collapsed : Visibility.Visible;
            HelpDeskPhoneText.Visibility = string.IsNullOrWhiteSpace(helpDeskPhone) ? Visibility.Collapsed : Visibility.Visible;
            HelpDeskURLText.Visibility = string.IsNullOrWhiteSpace(helpDeskURL) ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion
        #region Event Handlers
        private void HelpDeskEmail_Click(object sender, RoutedEventArgs e)
        {
            // The link is built from the text the constructor placed in the run.
            OpenLink("mailto:" + HelpDeskEmailRun.Text);
        }
        private void HelpDeskURL_Click(object sender, RoutedEventArgs e)
        {
            OpenLink(HelpDeskURLRun.Text);
        }
        #endregion
        #region Methods
        private void OpenLink(string link)
        {
            try
            {
                // Any exception, such as no program being registered for the link, is logged and
                // the window stays open.
                Process.Start(link);
            }
            catch (Exception e)
            {
                Logger.E(TAG, "[HELP] Unable to open " + link + ". Exception: " + e.Message);
            }
        }
        #endregion
    }
}
