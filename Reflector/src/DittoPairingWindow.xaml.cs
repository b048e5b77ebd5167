/*
 * Drives the window that pairs this receiver with the service and links it to a room, but leaves
 * every network step to MainWindow. Its methods start a request, show the loading panel and
 * return. MainWindow later calls back into SetPairingCodeAndToken, ShowError, SetWindowState,
 * SetRoomName or ShowPairedButNotLinkedMessage with the outcome. LastAction is the state that ties
 * the two halves together: AttemptToAutoPair and GeneratePairingCode record what was tried, and
 * the Retry and Try Again handlers read it to choose between redoing that step and asking for the
 * receiver's status again.
 */
using System.Windows;
using Squirrels;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for DittoPairingWindow.xaml: pairs this receiver with the service and links it to a room.
    /// </summary>
    public partial class DittoPairingWindow : Window
    {
        #region Enums
        /// <summary>
        /// Records the last step this window started, and RetryButton_Click and
        /// TryAgainButton_Click read it; it returns to None only when SetWindowState is given
        /// Success.
        /// </summary>
        internal enum DittoPairingWindowLastAction
        {
            None,
            AutoPairing,
            DeletedAfterAutoPairing,
            GeneratingPairingCode
        }
        /// <summary>
        /// Each state makes exactly one of the four panels visible; SetWindowState does the
        /// mapping.
        /// </summary>
        internal enum DittoPairingWindowState
        {
            Loading,
            PairingCode,
            Error,
            Success
        }
        #endregion
        #region Variables
        private const string TAG = "DTPAIRWND";
        /// <summary>
        /// Set only by SetPairingCodeAndToken, and passed on unchanged by the link buttons and the
        /// code-and-token pairing path, so before that call it is still null.
        /// </summary>
        private string PairingCode;
        private string PairingToken;
        #endregion
        #region Properties
        internal DittoPairingWindowLastAction LastAction { get; set; }
        internal bool WasAutoClosed { get; set; }
        #endregion
        #region Constructors
        public DittoPairingWindow()
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
            this.Title = App.APPNAME;
            // The click handler does not open this text; it asks MainWindow.OpenRoomPairingURL for
            // a URL built with the pairing code.
            PairingUrlRun.Text = MainWindow.GetDittoAccountPortalFriendlyURL() + "/activate";
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// The status asked for after closing brings up the room display.
        /// </summary>
        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            MainWindow.CheckDittoReceiverStatus();
        }
        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.ShowDittoHelp(this);
        }
        private void LinkManuallyButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.OpenRoomLinkingURL(PairingCode);
        }
        private void PairingUrl_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.OpenRoomPairingURL(PairingCode);
        }
        /// <summary>
        /// Retries generating a code after that failed; otherwise asks the service for the receiver's status again.
        /// </summary>
        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            if (LastAction == DittoPairingWindowLastAction.GeneratingPairingCode)
            {
                GeneratePairingCode();
                return;
            }
            // Any other last action, including None after a success, takes the status path; the
            // loading panel stays up until something sets another state.
            SetWindowState(DittoPairingWindowState.Loading);
            SetLoadingMessage("Checking status");
            MainWindow.CheckDittoReceiverStatus();
        }
        private void StartOverButton_Click(object sender, RoutedEventArgs e)
        {
            SetWindowState(DittoPairingWindowState.Loading);
            SetLoadingMessage("Starting over");
            // Clearing the stored pairing data is left to MainWindow; this window only switches to
            // loading and waits to be told what to show next.
            MainWindow.ClearPairingInfo();
        }
        /// <summary>
        /// After a failed automatic pairing the deployed pairing code is set aside (it is single-use) and pairing starts again;
        /// after any other error the service is asked for the receiver's status again.
        /// </summary>
        private void TryAgainButton_Click(object sender, RoutedEventArgs e)
        {
            SetWindowState(DittoPairingWindowState.Loading);
            if (LastAction == DittoPairingWindowLastAction.AutoPairing || LastAction == DittoPairingWindowLastAction.DeletedAfterAutoPairing)
            {
                SetLoadingMessage("Resetting codes");
                if (MainWindow.CheckIfHasPreGeneratedPairingCodeInfo())
                {
                    // The override is recorded before ClearPairingInfo runs, so it is already in
                    // place when the cleared pairing restarts.
                    MainWindow.SetOverridingPreGeneratedPairingCode(ReflectorRegistrySettings.DittoPairingCode);
                }
                MainWindow.ClearPairingInfo();
                return;
            }
            SetLoadingMessage("Checking status");
            MainWindow.CheckDittoReceiverStatus();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Pairs with the deployed organization code when there is one, otherwise with the code and token set before.
        /// </summary>
        internal void AttemptToAutoPair()
        {
            LastAction = DittoPairingWindowLastAction.AutoPairing;
            SetWindowState(DittoPairingWindowState.Loading);
            SetLoadingMessage("Pairing");
            bool started;
            // A deployment code in the registry takes precedence over a stored code and token, and
            // the same display name is passed for both name arguments.
            if (MainWindow.CheckIfHasPreGeneratedDeploymentCodeInfo())
            {
                string displayName = MainWindow.GetDisplayName();
                started = MainWindow.PairWithOrganizationDeploymentCode(ReflectorRegistrySettings.DittoOrganizationId, ReflectorRegistrySettings.DittoDeploymentCode, displayName, displayName);
            }
            else
            {
                started = MainWindow.PairWithCode(PairingCode, PairingToken);
            }
            // A failed start only adds a log entry; the window stays on the loading panel set
            // above until a caller changes its state.
            if (started == false)
            {
                Logger.E(TAG, "[PAIR] [AUTOPAIR] Unable to start pairing");
            }
        }
        internal void GeneratePairingCode()
        {
            LastAction = DittoPairingWindowLastAction.GeneratingPairingCode;
            SetWindowState(DittoPairingWindowState.Loading);
            SetLoadingMessage("Generating pairing code");
            // As in AttemptToAutoPair, a request that cannot be started is logged and the loading
            // panel is left showing.
            if (MainWindow.RequestDittoGenerateRoomPairingCode() == false)
            {
                Logger.E(TAG, "[PAIR] Unable to request a pairing code");
            }
        }
        internal void SetLoadingMessage(string message)
        {
            LoadingText.Text = message;
        }
        internal void SetPairingCodeAndToken(string pairingCode, string pairingToken)
        {
            PairingCode = pairingCode;
            PairingToken = pairingToken;
            PairingCodeText.Text = pairingCode;
            // The code text is filled before the panel becomes visible, so the panel never shows
            // the previous code.
            SetWindowState(DittoPairingWindowState.PairingCode);
        }
        internal void SetRoomName(string roomName)
        {
            RoomNameText.Text = roomName;
        }
        internal void SetWindowState(DittoPairingWindowState state)
        {
            if (state == DittoPairingWindowState.Success)
            {
                // Clearing LastAction on success makes a later Retry or Try Again fall through to
                // the status check instead of repeating pairing.
                LastAction = DittoPairingWindowLastAction.None;
            }
            // Every state change hides the paired-but-not-linked note, so
            // ShowPairedButNotLinkedMessage(true) only sticks when it is called after
            // SetWindowState, for example after ShowError.
            PairedButNotLinkedText.Visibility = Visibility.Collapsed;
            LoadingPanel.Visibility = (state == DittoPairingWindowState.Loading) ? Visibility.Visible : Visibility.Collapsed;
            PairingCodePanel.Visibility = (state == DittoPairingWindowState.PairingCode) ? Visibility.Visible : Visibility.Collapsed;
            ErrorPanel.Visibility = (state == DittoPairingWindowState.Error) ? Visibility.Visible : Visibility.Collapsed;
            SuccessPanel.Visibility = (state == DittoPairingWindowState.Success) ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// An error without its own title offers to start over.
        /// </summary>
        internal void ShowError(string message)
        {
            ShowError("Something Went Wrong", message, false, true, false, false);
        }
        internal void ShowError(string title, string message, bool enableResetCodes, bool enableStartOver, bool enableRetryLink, bool enableLinkManually)
        {
            ErrorTitleText.Text = title;
            ErrorMessageText.Text = message;
            // The parameter names differ from the button names: enableResetCodes shows
            // TryAgainButton and enableRetryLink shows RetryButton. For example, the one-argument
            // overload passes (false, true, false, false), so only Start Over is visible.
            TryAgainButton.Visibility = enableResetCodes ? Visibility.Visible : Visibility.Collapsed;
            StartOverButton.Visibility = enableStartOver ? Visibility.Visible : Visibility.Collapsed;
            RetryButton.Visibility = enableRetryLink ? Visibility.Visible : Visibility.Collapsed;
            LinkManuallyButton.Visibility = enableLinkManually ? Visibility.Visible : Visibility.Collapsed;
            SetWindowState(DittoPairingWindowState.Error);
        }
        internal void ShowPairedButNotLinkedMessage(bool show)
        {
            PairedButNotLinkedText.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion
    }
}
