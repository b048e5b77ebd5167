using System.ComponentModel;
using System.Windows;
using SquirrelsWPFControls;
using Squirrels;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for LiveStreamSetupWindow.xaml. Takes the stream settings of the
    /// destination, starts the live stream and stays open while it runs.
    /// </summary>
    public partial class LiveStreamSetupWindow : Window
    {
        #region Variables
        /// <summary>
        /// Set by MainWindow before it closes this window itself, so the user is not asked.
        /// </summary>
        internal bool IgnoreCloseWarning = false;
        private YouTubeLiveStreamPage DestinationPage;
        private bool IsClosing = false;
        private bool IsLive = false;
        #endregion
        #region Constructors
        public LiveStreamSetupWindow(LiveStreamData.LiveStreamDestinationTypes streamDestinationType)
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
            this.Title = "Broadcast to " + streamDestinationType;
            // YouTube is the only destination.
            DestinationPage = new YouTubeLiveStreamPage();
            DestinationFrame.Navigate(DestinationPage);
        }
        #endregion
        #region Event Handlers
        private void GoLiveButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] User clicked Go Live button");
            if (DestinationPage.ApplyStreamSettings() == false)
            {
                StatusText.Text = "Enter the stream URL and stream key.";
                return;
            }
            IsLive = true;
            GoLiveButton.IsEnabled = false;
            StopButton.IsEnabled = true;
            StatusText.Text = "Live.";
            MainWindow.SetIsLiveStreaming(true, true);
        }
        private void LiveStreamSetupWindow_Closing(object sender, CancelEventArgs e)
        {
            if (IsLive && !IgnoreCloseWarning && !MainWindow.IsReflectorClosing)
            {
                bool? answer = new MessageWindow("Closing this window ends the broadcast. Close anyway?", "", "Yes", "No") { Owner = this }.ShowDialog();
                if (answer != true)
                {
                    e.Cancel = true;
                    return;
                }
            }
            IsClosing = true;
            if (IsLive)
            {
                MainWindow.SetIsLiveStreaming(false, true);
            }
        }
        /// <summary>
        /// Stopping goes through MainWindow, which calls EndLiveStream back.
        /// </summary>
        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] User clicked Stop broadcast button");
            MainWindow.SetIsLiveStreaming(false, true);
        }
        #endregion
        #region Methods
        /// <summary>
        /// Called by MainWindow once the live stream has stopped.
        /// </summary>
        internal void EndLiveStream(bool closeWindow)
        {
            IsLive = false;
            GoLiveButton.IsEnabled = true;
            StopButton.IsEnabled = false;
            StatusText.Text = "The broadcast has ended.";
            if (closeWindow && !IsClosing)
            {
                this.Close();
            }
        }
        #endregion
    }
}
