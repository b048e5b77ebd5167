using System;
using System.Windows;
using Squirrels;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for TrialWindow.xaml. Closing it hands over to MainWindow's
    /// TrialWindowInstance_Closed, which checks the stored key and the trial again.
    /// </summary>
    public partial class TrialWindow : Window
    {
        #region Constructors
        public TrialWindow()
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
            this.Title = App.APPNAME;
            // With an expired trial, closing the window quits the program.
            if (ReflectorLicense.IsTrialExpired)
            {
                TrialMessageText.Text = "Your trial of " + App.APPNAME + " has expired. Enter a license key to keep using it.";
                ContinueTrialButton.Content = "Quit";
            }
            else
            {
                TrialMessageText.Text = "You are using a trial of " + App.APPNAME + ". Enter a license key to register it, or continue the trial.";
                ContinueTrialButton.Content = "Continue Trial";
            }
        }
        #endregion
        #region Event Handlers
        private void ContinueTrialButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] [License] User clicked " + ContinueTrialButton.Content + " button");
            this.Close();
        }
        private void EnterLicenseKeyButton_Click(object sender, RoutedEventArgs e)
        {
            ShowEnterLicenseKey(true);
        }
        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] [License] User clicked Register button");
            string licenseKey = ReflectorLicense.FormatLicense(LicenseKeyTextBox.Text);
            if (string.IsNullOrEmpty(licenseKey))
            {
                ShowErrorMessage("Please enter a license key.");
                return;
            }
            ShowErrorMessage(null);
            if (ReflectorLicense.CheckLicenseIsValid(licenseKey) == false)
            {
                // The engine may already have said why the key was refused.
                if (ErrorMessageText.Visibility != Visibility.Visible)
                {
                    ShowErrorMessage("The license key you entered is not valid.");
                }
                return;
            }
            ReflectorRegistrySettings.LicenseKey = licenseKey;
            this.Close();
        }
        #endregion
        #region Methods
        internal void ShowEnterLicenseKey(bool show)
        {
            EnterLicenseKeyPanel.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            EnterLicenseKeyButton.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
        }
        /// <summary>
        /// Null or empty hides the message. Server callbacks call this from their own thread.
        /// </summary>
        internal void ShowErrorMessage(string message)
        {
            Dispatcher.Invoke((Action)(() =>
            {
                ErrorMessageText.Text = message;
                ErrorMessageText.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
            }));
        }
        #endregion
    }
}
