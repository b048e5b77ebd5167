/*
 * Drives the room display window, which switches between a room-info grid and a signage grid and
 * reads the service's current signage settings from MainWindow.MainWindowInstance each time it
 * refreshes. RefreshSignage decides what to show, starts the video or image for new content,
 * records ShowingSignage and then lays out the connection-info bar, which depends on that flag.
 * Signage images can be decoded ahead by id and are used once when shown. A one-shot timer dims
 * the screen after an idle interval while no device is connected, and closing is refused unless
 * AllowToClose or WasAutoClosed is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using RFServerWrapper;
using Squirrels;
using Forms = System.Windows.Forms;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for DittoMainWindow.xaml: the room display, with the signage the service hands over.
    /// </summary>
    public partial class DittoMainWindow : Window
    {
        #region Variables
        private const string TAG = "DTMNWND";
        private const double DEFAULTDIMINTERVALSECONDS = 300;
        /// <summary>
        /// One-shot: the tick handler stops it, and only UpdateDimmerTimer starts it again.
        /// </summary>
        private DispatcherTimer DimmerTimer = new DispatcherTimer();
        /// <summary>
        /// Percent from 0 upward; it sets the dimmer's opacity, and 0 keeps the timer from running.
        /// </summary>
        private int ScreenDimPercent;
        /// <summary>
        /// Id of the content now on screen, or null when none; compared with the service's id to
        /// decide whether to restart playback.
        /// </summary>
        private string SignageId;
        /// <summary>
        /// Counts the times the current video has ended; reset to 0 when new video content starts.
        /// </summary>
        private int SignageLoopsPlayed;
        /// <summary>
        /// Images decoded ahead, keyed by content id; an entry is removed when it is shown.
        /// </summary>
        private Dictionary<string, ImageSource> PrecachedSignageImages = new Dictionary<string, ImageSource>();
        #endregion
        #region Properties
        internal bool AllowToClose { get; set; }
        internal bool WasAutoClosed { get; set; }
        /// <summary>
        /// Changed only through SetWindowFullscreenMode, which keeps it in step with the window
        /// style.
        /// </summary>
        internal bool IsFullscreen { get; private set; }
        internal bool ShowingSignage { get; private set; }
        internal string RoomCode { get; private set; }
        internal Forms.Screen CurrentScreen
        {
            get
            {
                return Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle);
            }
        }
        #endregion
        #region Constructors
        public DittoMainWindow()
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
            this.Title = App.APPNAME;
            BottomLeftLogoImage.Source = App.GetProductVariantImageSource("code-logo.png");
            // The config value is in seconds; without one the screen dims after five minutes.
            double interval = ReflectorConfigSettings.DittoScreenDimInterval;
            DimmerTimer.Interval = TimeSpan.FromSeconds((double.IsNaN(interval) || interval <= 0) ? DEFAULTDIMINTERVALSECONDS : interval);
            DimmerTimer.Tick += DimmerTimer_Tick;
        }
        #endregion
        #region Event Handlers
        /// <summary>
        /// Only the program closes the room display: when it quits or replaces the window.
        /// </summary>
        private void DittoMainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (AllowToClose == false && WasAutoClosed == false)
            {
                // Setting either flag beforehand is what lets Close succeed.
                e.Cancel = true;
            }
        }
        private void DittoMainWindow_Closed(object sender, EventArgs e)
        {
            DimmerTimer.Stop();
            // Releases the media player's source so a playing video does not outlive the window.
            SignageMedia.Close();
        }
        /// <summary>
        /// The settings menu, with its Enter/Exit Fullscreen item for this window.
        /// </summary>
        private void DittoMainWindow_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ContextMenu menu = MainWindow.GetContextMenu();
            // Placed on this window before opening so the menu appears over it and acts on it.
            menu.PlacementTarget = this;
            menu.IsOpen = true;
        }
        private void DimmerTimer_Tick(object sender, EventArgs e)
        {
            // Stopping here makes the dim happen once; the screen stays dimmed until
            // ShowDimmer(false) is called.
            DimmerTimer.Stop();
            ShowDimmer(true);
        }
        /// <summary>
        /// A video plays its loops, then the service moves on when the content is to play until its end; otherwise it keeps looping.
        /// </summary>
        private void SignageMedia_MediaEnded(object sender, RoutedEventArgs e)
        {
            SignageLoopsPlayed++;
            // For example, with play-until-end on and a loop count of 3, the third end makes the
            // count 3, which reaches 3 and skips; a loop count of 0 or less skips after the first
            // play.
            if (MainWindow.MainWindowInstance.DittoSignagePlayUntilEnd && SignageLoopsPlayed >= MainWindow.MainWindowInstance.DittoSignageLoopCount)
            {
                MainWindow.SkipCurrentSignageContent(true);
                return;
            }
            // Rewinding to the start and playing again is what makes the video loop.
            SignageMedia.Position = TimeSpan.Zero;
            SignageMedia.Play();
        }
        private void SignageMedia_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            Logger.E(TAG, "[SIGNAGE] Unable to play signage video: " + e.ErrorException.Message);
            // Both failures pass false to the skip, while a finished run of loops passes true.
            MainWindow.SkipCurrentSignageContent(false);
        }
        #endregion
        #region Methods
        internal bool GetDittoConnectionWindowIsFullscreen()
        {
            return IsFullscreen;
        }
        internal void PrecacheSignage(string id, string path, WinDTSignageContentType type)
        {
            // A video is read from its file when it plays; only images are decoded ahead.
            if (type == WinDTSignageContentType.WinDTSignageContentType_Video || string.IsNullOrWhiteSpace(id) || PrecachedSignageImages.ContainsKey(id))
            {
                return;
            }
            ImageSource image = LoadSignageImage(path);
            if (image != null)
            {
                // Only a successful load is cached; a failed one is loaded again from its path
                // when shown.
                PrecachedSignageImages[id] = image;
            }
        }
        /// <summary>
        /// The connection-info bar shows over signage only, in the corner the service chose.
        /// </summary>
        internal void RefreshShowConnectionInfo()
        {
            // ShowingSignage is the value RefreshSignage stored just before calling here.
            bool show = ShowingSignage && MainWindow.MainWindowInstance.DittoShowConnectionInfo;
            ConnectionInfoBar.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            bool right;
            bool top;
            DittoMirroringConnectionInfoWindow.GetCorner(MainWindow.MainWindowInstance.DittoConnectionInfoPosition, out right, out top);
            ConnectionInfoBar.HorizontalAlignment = right ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            ConnectionInfoBar.VerticalAlignment = top ? VerticalAlignment.Top : VerticalAlignment.Bottom;
        }
        internal void RefreshSignageAsync()
        {
            // Queues RefreshSignage on this window's dispatcher at Background priority, so it runs
            // on the UI thread after pending higher-priority work, and the caller returns at once.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(RefreshSignage));
        }
        internal void SetAirPlayEnabled(bool isEnabled)
        {
            AirPlayText.Visibility = isEnabled ? Visibility.Visible : Visibility.Collapsed;
        }
        internal void SetBackgroundColor(Color backgroundColor)
        {
            Background = new SolidColorBrush(backgroundColor);
        }
        internal void SetBottomLeftLogoVisiblity(bool isVisible)
        {
            BottomLeftLogoImage.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
        }
        internal void SetCustomURL(string customURL)
        {
            CustomUrlRun.Text = customURL;
            // The URL appears both on the room grid and in the connection-info bar over signage.
            InfoBarUrlRun.Text = customURL;
        }
        internal void SetFullscreenBackgroundImage(ImageSource backgroundImage)
        {
            BackgroundImage.Source = backgroundImage;
        }
        internal void SetGoogleCastEnabled(bool isEnabled)
        {
            GoogleCastText.Visibility = isEnabled ? Visibility.Visible : Visibility.Collapsed;
        }
        internal void SetLogoImage(ImageSource logoImage)
        {
            LogoImage.Source = logoImage;
        }
        internal void SetMirroringEnabled(bool isMirroringEnabled)
        {
            ConnectPanel.Visibility = isMirroringEnabled ? Visibility.Visible : Visibility.Collapsed;
            MirroringDisabledText.Visibility = isMirroringEnabled ? Visibility.Collapsed : Visibility.Visible;
        }
        internal void SetOrganizationName(string organizationName)
        {
            OrganizationNameText.Text = organizationName;
        }
        internal void SetRoomCode(string roomCode)
        {
            RoomCode = roomCode;
            RoomCodeText.Text = roomCode;
            // The room code is likewise shown in both places and kept in RoomCode.
            InfoBarRoomCodeRun.Text = roomCode;
        }
        internal void SetRoomName(string roomName)
        {
            RoomNameText.Text = roomName;
        }
        internal void SetScreenDimPercent(int screenDimPercent)
        {
            ScreenDimPercent = screenDimPercent;
            // For example, 40 gives an opacity of 0.4.
            DimmerRectangle.Opacity = screenDimPercent / 100.0;
            // Applying the new percent at once: 0 stops the timer and any other value restarts its
            // countdown.
            UpdateDimmerTimer();
        }
        internal void SetSignageIsDownloading(bool isDownloading, float percent)
        {
            // The text is updated even when hiding it; 42.6 shows "43%".
            SignageDownloadingText.Text = "Downloading content " + Math.Round(percent) + "%";
            SignageDownloadingText.Visibility = isDownloading ? Visibility.Visible : Visibility.Collapsed;
        }
        internal void SetSignageIsOffline(bool isOffline)
        {
            SignageOfflineText.Visibility = isOffline ? Visibility.Visible : Visibility.Collapsed;
        }
        internal void SetSignageLogoImage(ImageSource logoImage)
        {
            SignageLogoImage.Source = logoImage;
            // A null logo hides the image element.
            SignageLogoImage.Visibility = (logoImage == null) ? Visibility.Collapsed : Visibility.Visible;
        }
        internal void SetTextColor(Color textColor)
        {
            Foreground = new SolidColorBrush(textColor);
        }
        /// <summary>
        /// Returns false when the window is already in the requested mode.
        /// </summary>
        internal bool SetWindowFullscreenMode(bool setFullscreen)
        {
            // Nothing is changed when the mode already matches.
            if (IsFullscreen == setFullscreen)
            {
                return false;
            }
            IsFullscreen = setFullscreen;
            // The state is reset first, so a maximized window is maximized again without its border.
            WindowState = WindowState.Normal;
            WindowStyle = setFullscreen ? WindowStyle.None : WindowStyle.SingleBorderWindow;
            ResizeMode = setFullscreen ? ResizeMode.NoResize : ResizeMode.CanResize;
            WindowState = setFullscreen ? WindowState.Maximized : WindowState.Normal;
            return true;
        }
        internal void ShowDimmer(bool show)
        {
            DimmerRectangle.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// The screen dims after the interval only while dimming is set and no device is connected.
        /// </summary>
        internal void UpdateDimmerTimer()
        {
            // Stopping before starting restarts the countdown from the full interval on every
            // call, and a connected device leaves it stopped.
            DimmerTimer.Stop();
            if (ScreenDimPercent > 0 && MainWindow.HasConnectedDevices == false)
            {
                DimmerTimer.Start();
            }
        }
        private ImageSource LoadSignageImage(string path)
        {
            try
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole file during EndInit so the file is not held open, and
                // Freeze makes the image unchangeable so it can be kept in the cache.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(path);
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception e)
            {
                // A bad path or unreadable file, whether from the Uri or from decoding, yields
                // null instead of throwing.
                Logger.E(TAG, "[SIGNAGE] Unable to load signage image " + path + ". Exception: " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// Signage shows while the service has it enabled with a file and no device is connected; the same content keeps playing.
        /// </summary>
        private void RefreshSignage()
        {
            MainWindow mainWindow = MainWindow.MainWindowInstance;
            string path = mainWindow.DittoSignagePath;
            bool show = mainWindow.DittoSignageEnabled && string.IsNullOrWhiteSpace(path) == false && MainWindow.HasConnectedDevices == false;
            // Any download progress text is hidden on every refresh.
            SignageDownloadingText.Visibility = Visibility.Collapsed;
            if (show == false)
            {
                // Clearing the id makes the next showing start its content afresh, even with the
                // same id.
                SignageId = null;
                SignageMedia.Stop();
                SignageMedia.Source = null;
                SignageImage.Source = null;
            }
            else if (ShowingSignage == false || SignageId != mainWindow.DittoSignageId)
            {
                SignageId = mainWindow.DittoSignageId;
                Logger.I(TAG, "[SIGNAGE] Showing signage " + SignageId);
                if (mainWindow.DittoSignageType == WinDTSignageContentType.WinDTSignageContentType_Video)
                {
                    SignageImage.Source = null;
                    SignageLoopsPlayed = 0;
                    // Sound plays only when the service asks for it.
                    SignageMedia.IsMuted = (mainWindow.DittoSignagePlaySound == false);
                    SignageMedia.Source = new Uri(path);
                    SignageMedia.Play();
                }
                else
                {
                    SignageMedia.Stop();
                    SignageMedia.Source = null;
                    ImageSource image;
                    // A null id cannot be a dictionary key, so it always loads from the path.
                    if (SignageId == null || PrecachedSignageImages.TryGetValue(SignageId, out image) == false)
                    {
                        image = LoadSignageImage(path);
                    }
                    else
                    {
                        // Removed once used, so showing the same id again later reloads it from
                        // disk.
                        PrecachedSignageImages.Remove(SignageId);
                    }
                    SignageImage.Source = image;
                    if (image == null)
                    {
                        // An image that fails to load is skipped, though the signage grid still
                        // shows until the next refresh.
                        MainWindow.SkipCurrentSignageContent(false);
                    }
                }
            }
            // Must be stored before RefreshShowConnectionInfo below, which reads it.
            ShowingSignage = show;
            SignageGrid.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            RoomGrid.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
            RefreshShowConnectionInfo();
        }
        #endregion
    }
}
