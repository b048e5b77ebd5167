/*
 * Each instance registers itself by client index in the static OpenDeviceWindows (webcams also in
 * WebcamWindows), and MainWindow and the static helpers find windows through these lists. The
 * picture is a D3DImage whose back buffer comes from MainWindow's renderer, mirroring or video
 * depending on StreamingState. Every move or resize sends the client area's screen rectangle back
 * to the renderer so that it renders at the right size. Frame, scaling and orientation changes all
 * run ApplyFrame, then SetBounds, then RequestLayout: RequestLayout hides the window until
 * MainWindow's layout has placed it, using AspectRatio and BoundingSize. Every close goes through
 * MainWindow.CloseConnection, and IsClosingConnection keeps OnClosing and CloseConnection from
 * calling each other again.
 */
using RFServerWrapper;
using Squirrels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Forms = System.Windows.Forms;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for DeviceWindow.xaml: one window per connected client, showing its
    /// mirroring or video picture, optionally inside a device frame, under a header.
    /// </summary>
    public partial class DeviceWindow : Window
    {
        #region Enums
        /// <summary>
        /// Always keeps the header opaque; OnHover shows it only while the mouse is over the
        /// window; Off hides just the name text (Hidden, so it keeps its space), while the header
        /// still appears on hover.
        /// </summary>
        public enum ShowClientNameOptions
        {
            Always,
            Off,
            OnHover
        }
        #endregion

        #region Fields
        /// <summary>
        /// Milliseconds, used by FadeIn.
        /// </summary>
        private const double FADEDURATION = 250;
        /// <summary>
        /// Added above the picture only when no frame is shown (ContentTopSpace), in the initial
        /// size, in SetBounds and in MinHeight.
        /// </summary>
        private const double HEADERHEIGHT = 45;
        /// <summary>
        /// Sent to the server, and stored in its frame dictionary, whenever the client is shown
        /// without a frame.
        /// </summary>
        private const string NOFRAMENAME = "No Frame";

        /// <summary>
        /// Keyed by client index and written in the constructor, so a second window for the same
        /// index replaces the first entry. The static helpers below use it to find a window and
        /// ignore indexes that are not in it.
        /// </summary>
        internal static Dictionary<int, DeviceWindow> OpenDeviceWindows = new Dictionary<int, DeviceWindow>();
        /// <summary>
        /// Holds the subset of windows whose device category is Webcam, under the same client
        /// index.
        /// </summary>
        internal static Dictionary<int, DeviceWindow> WebcamWindows = new Dictionary<int, DeviceWindow>();
        /// <summary>
        /// Read once when the class is first used and again only in GetScreens, so GetScreenArea
        /// sees display changes only after GetScreens has run.
        /// </summary>
        private static Forms.Screen[] Screens = Forms.Screen.AllScreens;

        /// <summary>
        /// Total inset margins of the frame image, in portrait; (0,0) when there is no frame.
        /// </summary>
        private Size FrameInsets;
        /// <summary>
        /// Pixel size of the frame image in portrait; GetOrientedSize swaps the sides for
        /// landscape, and (0,0) means there is no frame.
        /// </summary>
        private Size FrameSize;
        /// <summary>
        /// Set by whichever of OnClosing or CloseConnection runs first, so the other returns at
        /// once instead of closing a second time.
        /// </summary>
        private bool IsClosingConnection = false;
        /// <summary>
        /// Bound to MirroringImage in the constructor; RefreshMirroringBackBuffer swaps the
        /// renderer's surface into it.
        /// </summary>
        private D3DImage MirroringBackBuffer = new D3DImage();
        /// <summary>
        /// Seconds; write it through RecordingRunningTime so the header text follows.
        /// </summary>
        private int _RecordingRunningTime = 0;
        private ShowClientNameOptions ShowClientName = ShowClientNameOptions.OnHover;
        private D3DImage VideoBackBuffer = new D3DImage();
        #endregion

        #region Properties
        internal Device Device { get; private set; }
        /// <summary>
        /// While true, SetBounds does nothing, so the layout's own size writes are not recomputed.
        /// </summary>
        internal bool InProcessOfManuallySettingValue { get; set; }
        internal bool IsFrameShown { get; private set; }
        /// <summary>
        /// Set by RequestLayout when it hides the window to zero opacity.
        /// </summary>
        internal bool IsHiddenForUiUpdate { get; set; }
        /// <summary>
        /// While true, both Refresh methods return without presenting, so the old picture stays on
        /// screen.
        /// </summary>
        internal bool IsWaitingOnNativeForcedOrientation { get; set; }
        internal DispatcherTimer RecordingTimer { get; private set; }
        internal DeviceFrame SelectedDeviceFrame { get; private set; }
        internal DeviceScaling SelectedDeviceScaling { get; private set; }
        internal RFServerWrapperDeviceOrientation SelectedOrientation { get; private set; }
        internal RFServerWrapperCurrentlyStreaming StreamingState { get; private set; }
        internal bool? WasFrameShownBefore { get; set; }

        internal double HeaderHeight { get { return HEADERHEIGHT; } }

        internal bool IsOrientationLandscape { get { return Device.CheckOrientationIsLandscape(SelectedOrientation); } }

        /// <summary>
        /// Width over height of what is shown below the header: the frame when shown, otherwise the
        /// client's picture. Read by the layout off the UI thread, so it uses no WPF object.
        /// </summary>
        internal double AspectRatio
        {
            get
            {
                // Example: a frame image of 1000x2000 shown in landscape is oriented to 2000x1000,
                // giving 2.0. Without a frame, a client of 1170x2532 gives about 0.462. If either
                // side is 0 the result is 1.0, so callers that divide by it never divide by zero.
                Size size = IsFrameShown ? GetOrientedSize(FrameSize) : new Size(Device.ClientCurrentWidth, Device.ClientCurrentHeight);
                return (size.Width > 0 && size.Height > 0) ? size.Width / size.Height : 1.0;
            }
        }

        /// <summary>
        /// The longer side the selected scaling asks for (client pixels times its modifier); 0 for
        /// fill screen, where the layout engine decides the size.
        /// </summary>
        internal double BoundingSize
        {
            get
            {
                double modifier = SelectedDeviceScaling.ScalingModifier;
                // Example: a modifier of 0.5 on a 1920x1080 client gives 960. A modifier of 0 or
                // less gives 0.
                return (modifier > 0) ? modifier * Math.Max(Device.ClientCurrentWidth, Device.ClientCurrentHeight) : 0;
            }
        }

        internal int RecordingRunningTime
        {
            get { return _RecordingRunningTime; }
            set
            {
                _RecordingRunningTime = value;
                // Example: 3725 seconds is shown as 1:02:05.
                HeaderRecordingTimeTextBlock.Text = TimeSpan.FromSeconds(value).ToString(@"h\:mm\:ss");
            }
        }

        /// <summary>
        /// Space kept above the picture for the header; with a frame the header lies over the
        /// frame's top edge instead, as the layout's fixedTopSpace does.
        /// </summary>
        private double ContentTopSpace { get { return IsFrameShown ? 0 : HEADERHEIGHT; } }
        #endregion

        #region Constructors
        public DeviceWindow(Device device)
        {
            // Order matters here. IsFrameShown is still false while SetSelectedDeviceFrame runs,
            // so that call only caches the frame sizes and neither informs the server nor lays
            // out. SetInitialBounds then needs those sizes through AspectRatio, and ApplyFrame
            // runs after it because ResetEclipseSize reads the window width just set.
            InitializeComponent();

            Icon = App.GetIcon();
            Device = device;

            // The images are bound before any refresh, so the first present already reaches the
            // screen.
            MirroringImage.Source = MirroringBackBuffer;
            VideoImage.Source = VideoBackBuffer;
            if (ReflectorConfigSettings.ShowDeviceWindowBackground)
            {
                RootGrid.Background = Brushes.DimGray;
            }

            RecordingTimer = new DispatcherTimer();
            RecordingTimer.Interval = TimeSpan.FromSeconds(1);
            RecordingTimer.Tick += RecordingTimer_Tick;
            // Going through the property writes 0:00:00 into the header.
            RecordingRunningTime = 0;

            Topmost = ReflectorSettings.AlwaysOnTop;
            SelectedOrientation = device.ClientOrientation;
            SelectedDeviceScaling = GetDeviceScaling(device.Scaling);
            SetSelectedDeviceFrame(device.Frame, false);
            // A frame is shown only when the setting asks for one and a frame is selected.
            IsFrameShown = ReflectorSettings.ShowFrame && SelectedDeviceFrame != null;
            SetInitialBounds();
            ApplyFrame();

            // Set before UpdateStreamingState, which picks the visible image and the renderer to
            // tell about this window's screen area.
            StreamingState = device.ClientCurrentlyStreaming;
            UpdateStreamingState();
            SetVideoState(device.VideoState);
            UpdateName();
            UpdateShowClientNameOption(ReflectorSettings.ShowClientName);
            UpdateSettingsAlwaysOnTopButtonState();
            UpdateSettingsDisplayFullscreenButtonState();

            // While live streaming every window records, so the per-window record button stays hidden.
            if (MainWindow.IsLiveStreaming)
            {
                HeaderRecordButton.IsEnabled = false;
                HeaderRecordButton.Visibility = Visibility.Collapsed;
            }

            // Registered last, once the window is fully set up.
            OpenDeviceWindows[device.ClientIndex] = this;
            if (device.DeviceCategory == Device.DeviceCategories.Webcam)
            {
                WebcamWindows[device.ClientIndex] = this;
            }

            Logger.P("[UX] [DVCWND] Device window created for " + device.Name);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The client area's pixel size changed, so the renderer is told its new size.
        /// </summary>
        private void Client_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetStreamBackBufferPoints();
        }

        /// <summary>
        /// From this point the window has a presentation source, so GetClientScreenRect no longer
        /// returns null and the renderer gets its first rectangle. The window is fitted onto its
        /// screen before that rectangle is measured.
        /// </summary>
        private void DeviceWindow_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateMinMaxSizes(true);
            SetStreamBackBufferPoints();
            MainWindow.UpdateDeviceWindowLayout(false);
        }

        /// <summary>
        /// The remembered position is what SetInitialBounds uses for a later window of this Device.
        /// Only the limits are updated (resizeToFit false), so nothing moves the window while it is
        /// dragged.
        /// </summary>
        private void DeviceWindow_LocationChanged(object sender, EventArgs e)
        {
            Device.RememberedDeviceWindowLeft = Left;
            Device.RememberedDeviceWindowTop = Top;
            UpdateMinMaxSizes(false);
            SetStreamBackBufferPoints();
        }

        private void DeviceWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            RefreshHeaderVisibility();
        }

        private void DeviceWindow_MouseLeave(object sender, MouseEventArgs e)
        {
            RefreshHeaderVisibility();
        }

        private void DeviceWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Opens the frame choices (the same menu MainWindow builds for the device list), the
        /// scalings with their shortcuts, the forced orientations and a screenshot.
        /// </summary>
        private void DeviceWindow_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A new menu is built on every right click, and each item's Tag carries the value its
            // click handler reads.
            ContextMenu menu = new ContextMenu();
            List<MenuItem> frameMenuItems = MainWindow.GenerateFrameSelectionContextMenu(Device, FrameMenuItem_Click, NoFrameMenuItem_Click);
            // The frame section and its separator are left out when MainWindow returns null or no
            // items.
            if (frameMenuItems != null && frameMenuItems.Count > 0)
            {
                foreach (MenuItem frameMenuItem in frameMenuItems)
                {
                    menu.Items.Add(frameMenuItem);
                }
                menu.Items.Add(new Separator());
            }

            foreach (DeviceScaling scaling in DeviceScaling.AllDeviceScalings)
            {
                MenuItem scalingMenuItem = new MenuItem();
                scalingMenuItem.Header = scaling.Name;
                scalingMenuItem.InputGestureText = scaling.KeyboardShortcut;
                scalingMenuItem.IsCheckable = true;
                // Compared by reference; this works because SelectedDeviceScaling always comes
                // from the same AllDeviceScalings list through GetDeviceScaling.
                scalingMenuItem.IsChecked = (scaling == SelectedDeviceScaling);
                scalingMenuItem.Tag = scaling;
                scalingMenuItem.Click += ScalingMenuItem_Click;
                menu.Items.Add(scalingMenuItem);
            }

            menu.Items.Add(new Separator());
            // Lists every value of the enum, labelled with its name.
            foreach (RFServerWrapperDeviceOrientation orientation in Enum.GetValues(typeof(RFServerWrapperDeviceOrientation)))
            {
                MenuItem orientationMenuItem = new MenuItem();
                orientationMenuItem.Header = orientation.ToString();
                orientationMenuItem.IsCheckable = true;
                orientationMenuItem.IsChecked = (orientation == SelectedOrientation);
                orientationMenuItem.Tag = orientation;
                orientationMenuItem.Click += OrientationMenuItem_Click;
                menu.Items.Add(orientationMenuItem);
            }

            menu.Items.Add(new Separator());
            MenuItem screenshotMenuItem = new MenuItem();
            screenshotMenuItem.Header = "Take Screenshot";
            screenshotMenuItem.Click += ScreenshotMenuItem_Click;
            menu.Items.Add(screenshotMenuItem);

            menu.PlacementTarget = this;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Alt+1, Alt+2 and Alt+3 pick the scaling whose KeyboardShortcut they are.
        /// </summary>
        private void DeviceWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey.
            Key key = (e.Key == Key.System) ? e.SystemKey : e.Key;
            // Requires exactly Alt, so combinations such as Ctrl+Alt are ignored.
            if (Keyboard.Modifiers != ModifierKeys.Alt)
            {
                return;
            }

            // Example: Key.D2 minus Key.D0 gives 2, so the text is Alt+2. Other keys give other
            // numbers and match only if a scaling has that exact text.
            string shortcut = "Alt+" + ((int)key - (int)Key.D0).ToString();
            DeviceScaling scaling = DeviceScaling.AllDeviceScalings.FirstOrDefault((DeviceScaling s) => s.KeyboardShortcut == shortcut);
            if (scaling != null)
            {
                // Goes through the Scalings enum because SetSelectedDeviceScaling takes one and
                // casts it back to RFWinLayoutScaleMode.
                SetSelectedDeviceScaling((DeviceScaling.Scalings)scaling.Scaling, true);
                e.Handled = true;
            }
        }

        private void DeviceWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // ResetEclipseSize recomputes the client width only when it is NaN, so without this
            // reset a framed client would keep its old width after a resize.
            if (IsFrameShown)
            {
                // Size the client from the new window width again.
                Client.Width = double.NaN;
            }
            ResetEclipseSize();
            UpdateHeaderPositionAsync();
        }

        private void FrameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The Tag set by MainWindow.GenerateFrameSelectionContextMenu pairs the device with
            // the frame; only the frame is used here.
            KeyValuePair<Device, DeviceFrame> pair = (KeyValuePair<Device, DeviceFrame>)((MenuItem)sender).Tag;
            SetSelectedDeviceFrame(pair.Value, true);
            // Choosing a frame while frames are hidden also turns frame display on.
            if (IsFrameShown == false)
            {
                ExecuteShowFrameCommand(true, true);
            }
        }

        private void HeaderAlwaysOnTopButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] [DVCWND] User toggled always on top");

            // The setting is global, so it is saved and MainWindow is told before every open
            // window, this one included, gets the new Topmost value and button state.
            ReflectorSettings.AlwaysOnTop = !ReflectorSettings.AlwaysOnTop;
            ReflectorSettings.AlwaysOnTopValueChanged = true;
            ReflectorSettings.SaveSettings();
            MainWindow.MainWindowInstance.SettingsDidChange();

            foreach (DeviceWindow window in OpenDeviceWindows.Values)
            {
                window.Topmost = ReflectorSettings.AlwaysOnTop;
                window.UpdateSettingsAlwaysOnTopButtonState();
            }
        }

        private void HeaderCloseButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] [DVCWND] User closed device window of " + Device.Name);
            Close();
        }

        private void HeaderFullscreenButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] [DVCWND] User toggled fullscreen");

            // Only this window's button is refreshed here.
            MainWindow.MainWindowInstance.SetFullScreen(!MainWindow.MainWindowInstance.IsFullScreen);
            UpdateSettingsDisplayFullscreenButtonState();
        }

        private void HeaderRecordButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] [DVCWND] User started recording " + Device.Name);
            SetRecording(true);
        }

        private void HeaderStopRecordingButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] [DVCWND] User stopped recording " + Device.Name);
            SetRecording(false);
        }

        private void NoFrameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ExecuteShowFrameCommand(false, true);
        }

        private void OrientationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RFServerWrapperDeviceOrientation orientation = (RFServerWrapperDeviceOrientation)((MenuItem)sender).Tag;
            // MainWindow is told first. SetOrientation does nothing if the orientation is
            // unchanged, so choosing the checked item again only repeats the request to
            // MainWindow.
            MainWindow.SetForcedOrientation(Device, orientation, Device.ClientCurrentlyStreaming);
            SetOrientation(orientation, true);
        }

        private void RecordingTimer_Tick(object sender, EventArgs e)
        {
            // One second per tick, given the interval set in the constructor.
            RecordingRunningTime = RecordingRunningTime + 1;
        }

        private void ScalingMenuItem_Click(object sender, RoutedEventArgs e)
        {
            DeviceScaling scaling = (DeviceScaling)((MenuItem)sender).Tag;
            SetSelectedDeviceScaling((DeviceScaling.Scalings)scaling.Scaling, true);
        }

        private void ScreenshotMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.TakeDeviceScreenshot(Device.ClientIndex, this);
        }

        private void VideoPlayPauseButton_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than Playing counts as stopped, so the click plays.
            if (Device.VideoState == RFServerWrapperAirPlayHTTPVideoClientState.Playing)
            {
                MainWindow.PauseVideo(Device);
            }
            else
            {
                MainWindow.PlayVideo(Device);
            }
        }

        private void VideoPositionSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The seek is sent on release, so a drag sends one seek with the final slider value.
            MainWindow.SeekVideo(Device, VideoPositionSlider.Value);
        }
        #endregion

        #region Overrides
        /// <summary>
        /// A close that did not come from MainWindow.CloseConnection (the close button, Alt+F4)
        /// closes the client's connection through it, which drops this window from the lists.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // The base class runs first so that its Closing handlers can cancel. A cancelled close
            // leaves the connection open.
            base.OnClosing(e);
            if (e.Cancel || IsClosingConnection)
            {
                return;
            }
            // Set before the call, so that if MainWindow.CloseConnection calls back into
            // CloseConnection, it returns without a second Close.
            IsClosingConnection = true;
            MainWindow.CloseConnection(Device.ClientIndex, false, Device, this);
        }

        protected override void OnClosed(EventArgs e)
        {
            // The timer is stopped so that no tick writes to a closed window, and the renderer for
            // this client index is released.
            RecordingTimer.Stop();
            MainWindow.RendererDestroy(Device.ClientIndex);
            Logger.P("[UX] [DVCWND] Device window closed for " + Device.Name);
            base.OnClosed(e);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Closes the window once its connection is closed; MainWindow.CloseConnection has already
        /// removed it from OpenDeviceWindows.
        /// </summary>
        internal void CloseConnection()
        {
            // If the window is already closing through OnClosing, this returns and Close is not
            // called a second time.
            if (IsClosingConnection)
            {
                return;
            }
            IsClosingConnection = true;
            Close();
        }

        /// <summary>
        /// The user's choice to show or hide the frame; it replaces any frame restore still pending
        /// from frameless content.
        /// </summary>
        internal void ExecuteShowFrameCommand(bool showFrame, bool sendUpdateToServer)
        {
            Logger.P("[UX] [DVCWND] " + (showFrame ? "Showing" : "Hiding") + " frame of " + Device.Name);
            WasFrameShownBefore = null;
            ShowFrame(showFrame, sendUpdateToServer);
        }

        internal void FadeIn()
        {
            // Starts from the current opacity (0 after RequestLayout hid the window).
            // FillBehavior.Stop drops the animation at the end, leaving the local value 1, so
            // later opacity writes work again.
            double from = Opacity;
            Opacity = 1;
            BeginAnimation(OpacityProperty, new DoubleAnimation(from, 1, TimeSpan.FromMilliseconds(FADEDURATION)) { FillBehavior = FillBehavior.Stop });
        }

        internal void OutputUiSizes()
        {
            // Logs the measured sizes of the window, header, frame, client, back buffers and
            // device, for diagnosis only.
            Logger.P("[UX] [DVCWND] UI sizes of " + Device.Name);
            Logger.P("[UX] [DVCWND]   window      = " + Left + ", " + Top + ", " + ActualWidth + " x " + ActualHeight);
            Logger.P("[UX] [DVCWND]   header      = " + HeaderGrid.ActualWidth + " x " + HeaderGrid.ActualHeight);
            Logger.P("[UX] [DVCWND]   frame       = " + FrameImage.ActualWidth + " x " + FrameImage.ActualHeight + (IsFrameShown ? "" : " (hidden)"));
            Logger.P("[UX] [DVCWND]   client      = " + Client.ActualWidth + " x " + Client.ActualHeight + ", margin " + Client.Margin);
            Logger.P("[UX] [DVCWND]   back buffer = " + MirroringBackBuffer.PixelWidth + " x " + MirroringBackBuffer.PixelHeight + " (mirroring), " + VideoBackBuffer.PixelWidth + " x " + VideoBackBuffer.PixelHeight + " (video)");
            Logger.P("[UX] [DVCWND]   device      = " + Device.ClientCurrentWidth + " x " + Device.ClientCurrentHeight + ", " + SelectedOrientation + ", " + SelectedDeviceScaling);
        }

        internal void RefreshMirroringBackBuffer()
        {
            // Skipped while a forced turn is pending, and while WPF has no front buffer for the
            // D3DImage.
            if (IsWaitingOnNativeForcedOrientation || !MirroringBackBuffer.IsFrontBufferAvailable)
            {
                return;
            }
            // The renderer lock is held while the back buffer pointer and dirty flag are read and
            // handed over; the finally block releases it even if presenting throws.
            MainWindow.RendererLock(Device.Client);
            try
            {
                PresentBackBuffer(MirroringBackBuffer, MainWindow.RendererMirroringGetBackBuffer(Device.ClientIndex), MainWindow.RendererMirroringGetBackBufferDirty(Device.Client));
            }
            finally
            {
                MainWindow.RendererUnlock(Device.Client);
            }
        }

        internal void RefreshVideoBackBuffer()
        {
            if (IsWaitingOnNativeForcedOrientation || !VideoBackBuffer.IsFrontBufferAvailable)
            {
                return;
            }
            MainWindow.RendererLock(Device.Client);
            try
            {
                PresentBackBuffer(VideoBackBuffer, MainWindow.RendererVideoGetBackBuffer(Device.ClientIndex), MainWindow.RendererVideoGetBackBufferDirty(Device.Client));
            }
            finally
            {
                MainWindow.RendererUnlock(Device.Client);
            }
        }

        internal void RefreshVoiceRecordingState()
        {
            // The voice level bar shows only when voice-over is on and this client is recording.
            HeaderVoiceLevelProgressBar.Visibility = (MainWindow.IsVoiceOverOn && Device.IsRecording) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Sizes the client area and the part of the frame that eclipses it: inside a frame the
        /// client takes the frame's inner share of the width (kept when the layout set it), its
        /// height and the frame's margins around it follow; without a frame it fills the window.
        /// </summary>
        internal void ResetEclipseSize()
        {
            // Example: window 500 wide, frame 1000x2000, insets 200x400 gives a client width of
            // 500*800/1000 = 400 and a scale of 0.5. The height becomes 1600*0.5 = 800, with
            // margins of 50 at the sides and 100 at top and bottom, and 400+2*50 fills the 500. A
            // frame no bigger than its insets is treated as no frame, which avoids a zero or
            // negative divisor.
            Size frame = GetOrientedSize(FrameSize);
            Size insets = GetOrientedSize(FrameInsets);
            if (IsFrameShown == false || frame.Width <= insets.Width || frame.Height <= insets.Height)
            {
                Client.Width = double.NaN;
                Client.Height = double.NaN;
                Client.Margin = new Thickness(0);
                return;
            }

            if (double.IsNaN(Client.Width))
            {
                Client.Width = GetWindowWidth() * (frame.Width - insets.Width) / frame.Width;
            }
            double scale = Client.Width / (frame.Width - insets.Width);
            Client.Height = (frame.Height - insets.Height) * scale;
            Client.Margin = new Thickness(insets.Width * scale / 2, insets.Height * scale / 2, insets.Width * scale / 2, insets.Height * scale / 2);
        }

        /// <summary>
        /// Keeps the window's width and gives it the height the picture's aspect ratio needs, inside
        /// its screen. Skipped while the layout is writing the window.
        /// </summary>
        internal void SetBounds()
        {
            if (InProcessOfManuallySettingValue)
            {
                return;
            }
            // Example: width 600 and ratio 0.5 without a frame give 45 + 1200 = 1245;
            // UpdateMinMaxSizes then shrinks the window to fit if needed.
            Height = ContentTopSpace + GetWindowWidth() / AspectRatio;
            UpdateMinMaxSizes(true);
        }

        /// <summary>
        /// Tells the renderer where the client area is on screen (which picks the display adapter)
        /// and its size in pixels; a rebuild first drops the renderer's surfaces and renders anew.
        /// </summary>
        internal void SetMirroringBackBufferPoints(bool forceRebuild = false)
        {
            // Before the window has a presentation source there is no rectangle and nothing is
            // sent; the Loaded handler sends it later.
            Int32Rect? rect = GetClientScreenRect();
            if (rect == null)
            {
                return;
            }
            if (forceRebuild)
            {
                MainWindow.RendererMirroringForceRebuild(Device.ClientIndex);
            }
            // PointToScreen works in device pixels, so the point and size are in screen pixels,
            // truncated to whole numbers.
            MainWindow.RendererMirroringSetAdapterPoint(Device.ClientIndex, rect.Value.X, rect.Value.Y);
            MainWindow.RendererMirroringSetSize(Device.ClientIndex, rect.Value.Width, rect.Value.Height);
            // Rendering after the rebuild fills the new surfaces at the new size.
            if (forceRebuild)
            {
                MainWindow.RendererMirroringRender(Device.ClientIndex);
            }
        }

        internal void SetOrientation(RFServerWrapperDeviceOrientation orientation, bool? isOrientationForced = null)
        {
            // An unchanged orientation returns at once, so the waiting flag is left as it was.
            if (SelectedOrientation == orientation)
            {
                return;
            }
            SelectedOrientation = orientation;
            // A forced turn keeps the old picture until the renderer has drawn the turned one.
            IsWaitingOnNativeForcedOrientation = (isOrientationForced == true);

            // The frame is rotated and the client resized first, then the window's height is
            // recomputed from the new aspect ratio, then the layout runs.
            ApplyFrame();
            SetBounds();
            RequestLayout();
        }

        internal void SetRecording(bool record)
        {
            // Set first: starting and stopping read the recording state of every window.
            Device.IsRecording = record;
            if (record)
            {
                // The count is reset before the timer starts, so the header shows 0:00:00 at once.
                RecordingRunningTime = 0;
                RecordingTimer.Start();
                MainWindow.StartRecordingClient(Device.ClientIndex);
            }
            else
            {
                RecordingTimer.Stop();
                MainWindow.StopRecordingClient(Device.ClientIndex, this);
            }

            // While recording, the record button's row is swapped for the recording controls.
            HeaderRecordGrid.Visibility = record ? Visibility.Collapsed : Visibility.Visible;
            HeaderMirroringControlsGrid.Visibility = record ? Visibility.Visible : Visibility.Collapsed;
            RefreshVoiceRecordingState();
        }

        internal void SetSelectedDeviceFrame(DeviceFrame deviceFrame, bool shouldInformServer)
        {
            SelectedDeviceFrame = deviceFrame;
            Device.Frame = deviceFrame;
            // A null frame clears the image and zeroes the cached sizes, so AspectRatio falls back
            // to the client picture.
            FrameImage.Source = (deviceFrame == null) ? null : deviceFrame.FrameImageSource;
            // Cached so the layout can read the frame's sizes off the UI thread.
            FrameSize = (deviceFrame == null) ? new Size(0, 0) : new Size(deviceFrame.FrameImageSource.Width, deviceFrame.FrameImageSource.Height);
            FrameInsets = (deviceFrame == null) ? new Size(0, 0) : new Size(deviceFrame.InsetMarginsTotalWidth, deviceFrame.InsetMarginsTotalHeight);

            // Removing the frame while it is shown goes through ShowFrame, which informs the
            // server and lays out itself, hence the early return.
            if (deviceFrame == null && IsFrameShown)
            {
                ShowFrame(false, shouldInformServer);
                return;
            }

            if (shouldInformServer)
            {
                // If frames are hidden, this sends the No Frame name to the server.
                InformServerOfFrame();
            }
            if (IsFrameShown)
            {
                ApplyFrame();
                SetBounds();
                RequestLayout();
            }
        }

        internal void SetSelectedDeviceScaling(DeviceScaling.Scalings scaling, bool updateLayout)
        {
            // An unknown scale mode falls back to the first scaling in the list, and that fallback
            // is what Device keeps.
            SelectedDeviceScaling = GetDeviceScaling((RFWinLayoutScaleMode)scaling);
            Device.Scaling = SelectedDeviceScaling.Scaling;
            if (updateLayout)
            {
                RequestLayout();
            }
        }

        internal void SetVideoBackBufferPoints(bool forceRebuild = false)
        {
            Int32Rect? rect = GetClientScreenRect();
            if (rect == null)
            {
                return;
            }
            if (forceRebuild)
            {
                MainWindow.RendererVideoForceRebuild(Device.ClientIndex);
            }
            MainWindow.RendererVideoSetAdapterPoint(Device.ClientIndex, rect.Value.X, rect.Value.Y);
            MainWindow.RendererVideoSetSize(Device.ClientIndex, rect.Value.Width, rect.Value.Height);
            if (forceRebuild)
            {
                MainWindow.RendererVideoRender(Device.ClientIndex);
            }
        }

        internal void SetVideoDuration(double duration)
        {
            // The maximum shares its units with the value that is later sent to SeekVideo.
            VideoPositionSlider.Maximum = duration;
        }

        internal void SetVideoPosition(double position)
        {
            // Not while the user drags the slider.
            if (VideoPositionSlider.IsMouseCaptureWithin == false)
            {
                VideoPositionSlider.Value = position;
            }
        }

        internal void SetVideoState(RFServerWrapperAirPlayHTTPVideoClientState state)
        {
            // Shows the action a click will take: a pause glyph while Playing, a play glyph
            // otherwise.
            VideoPlayPauseButton.Content = (state == RFServerWrapperAirPlayHTTPVideoClientState.Playing) ? "\u275A\u275A" : "\u25B6";
        }

        internal void SetVolumeLevel(int level, int maximum)
        {
            HeaderVoiceLevelProgressBar.Maximum = maximum;
            // Levels above the maximum are capped at it, e.g. 120 of 100 shows as 100.
            HeaderVoiceLevelProgressBar.Value = Math.Min(level, maximum);
        }

        /// <summary>
        /// A remote asked for this client to be recorded or not.
        /// </summary>
        internal void SetWantsToBeRecording(bool wantsToBeRecording)
        {
            // Repeating the current state does nothing, so the timer and the recording are not
            // restarted.
            if (Device.IsRecording != wantsToBeRecording)
            {
                SetRecording(wantsToBeRecording);
            }
        }

        internal void ShowFrame(bool showFrame, bool sendUpdateToServer)
        {
            // With no frame selected, asking to show one leaves the frame hidden, and the server
            // is then sent No Frame.
            IsFrameShown = showFrame && SelectedDeviceFrame != null;
            ApplyFrame();
            if (sendUpdateToServer)
            {
                InformServerOfFrame();
            }
            SetBounds();
            RequestLayout();
        }

        /// <summary>
        /// Places the header: over the frame's top edge, as wide as the client, when a frame is
        /// shown, otherwise in its own row above the picture. Safe to call off the UI thread.
        /// </summary>
        internal void UpdateHeaderPositionAsync()
        {
            // Queued at Background priority, so it runs after the pending layout and reads the
            // final IsFrameShown and Client.Margin. With a frame, DeviceGrid spans both rows and
            // the header lies over it; without one it sits in row 1 under the header.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                Grid.SetRow(DeviceGrid, IsFrameShown ? 0 : 1);
                Grid.SetRowSpan(DeviceGrid, IsFrameShown ? 2 : 1);
                HeaderGrid.Margin = IsFrameShown ? new Thickness(Client.Margin.Left, 0, Client.Margin.Right, 0) : new Thickness(0);
            }));
        }

        /// <summary>
        /// Limits the window to its screen (the whole screen in fullscreen, else the working area);
        /// resizeToFit also shrinks and moves it onto that screen.
        /// </summary>
        internal void UpdateMinMaxSizes(bool resizeToFit)
        {
            // Example: MinWidth 200, ratio 0.5 and no frame give a MinHeight of 45 + 400 = 445,
            // capped at the area's height.
            Rect area = GetScreenArea();
            MaxWidth = area.Width;
            MaxHeight = area.Height;
            MinHeight = Math.Min(ContentTopSpace + MinWidth / AspectRatio, area.Height);
            if (resizeToFit == false)
            {
                return;
            }

            Size size = GetWindowSize();
            // Never grows the window: a 2000x1200 window in a 1600x900 area gets factor min(0.8,
            // 0.75) = 0.75 and becomes 1500x900.
            double factor = Math.Min(1.0, Math.Min(area.Width / size.Width, area.Height / size.Height));
            Width = size.Width * factor;
            Height = size.Height * factor;
            // Clamps the position so the whole window lies inside the area, keeping its top left
            // corner inside when the window is as big as the area.
            Left = Math.Max(area.Left, Math.Min(Left, area.Right - Width));
            Top = Math.Max(area.Top, Math.Min(Top, area.Bottom - Height));
        }

        internal void UpdateName()
        {
            Title = Device.Name;
            HeaderDeviceName.Text = Device.Name;
        }

        internal void UpdateSettingsAlwaysOnTopButtonState()
        {
            HeaderAlwaysOnTopButton.IsChecked = ReflectorSettings.AlwaysOnTop;
        }

        internal void UpdateSettingsDisplayFullscreenButtonState()
        {
            HeaderFullscreenButton.IsChecked = MainWindow.MainWindowInstance.IsFullScreen;
        }

        internal void UpdateShowClientNameOption(ShowClientNameOptions showClientName)
        {
            ShowClientName = showClientName;
            HeaderDeviceName.Visibility = (showClientName == ShowClientNameOptions.Off) ? Visibility.Hidden : Visibility.Visible;
            RefreshHeaderVisibility();
        }

        /// <summary>
        /// Shows or hides the frame, turned with the picture, and sizes the client to the window again.
        /// </summary>
        private void ApplyFrame()
        {
            // The width is set to NaN so that ResetEclipseSize computes it again from the window
            // width.
            Client.Width = double.NaN;
            FrameImage.Visibility = IsFrameShown ? Visibility.Visible : Visibility.Collapsed;
            // The frame image is portrait, so landscape turns it by 90 degrees.
            FrameImage.LayoutTransform = new RotateTransform(IsOrientationLandscape ? 90 : 0);
            ResetEclipseSize();
            UpdateHeaderPositionAsync();
        }

        private Int32Rect? GetClientScreenRect()
        {
            // PointToScreen needs a presentation source, so a window that is not yet shown returns
            // null.
            if (PresentationSource.FromVisual(Client) == null)
            {
                return null;
            }
            Point topLeft = Client.PointToScreen(new Point(0, 0));
            Point bottomRight = Client.PointToScreen(new Point(Client.ActualWidth, Client.ActualHeight));
            return new Int32Rect((int)topLeft.X, (int)topLeft.Y, (int)(bottomRight.X - topLeft.X), (int)(bottomRight.Y - topLeft.Y));
        }

        private Size GetOrientedSize(Size size)
        {
            return IsOrientationLandscape ? new Size(size.Height, size.Width) : size;
        }

        /// <summary>
        /// The area, in WPF units, of the screen that holds the window's centre.
        /// </summary>
        private Rect GetScreenArea()
        {
            // Forms.Screen works in device pixels, so the window's centre is converted to pixels
            // to pick the screen (the primary screen if no screen contains it), and the area is
            // converted back. Example at 150% scaling: a working area of 1920x1040 pixels becomes
            // 1280x693.3 units.
            Matrix toDevice = Matrix.Identity;
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null && source.CompositionTarget != null)
            {
                toDevice = source.CompositionTarget.TransformToDevice;
            }

            Size size = GetWindowSize();
            Point centre = toDevice.Transform(new Point(Left + size.Width / 2, Top + size.Height / 2));
            Forms.Screen screen = Screens.FirstOrDefault((Forms.Screen s) => s.Bounds.Contains((int)centre.X, (int)centre.Y)) ?? Forms.Screen.PrimaryScreen;
            System.Drawing.Rectangle area = MainWindow.MainWindowInstance.IsFullScreen ? screen.Bounds : screen.WorkingArea;

            toDevice.Invert();
            return new Rect(toDevice.Transform(new Point(area.Left, area.Top)), toDevice.Transform(new Point(area.Right, area.Bottom)));
        }

        private double GetWindowWidth()
        {
            return GetWindowSize().Width;
        }

        /// <summary>
        /// The size the window has, or the one set for it before it is shown.
        /// </summary>
        private Size GetWindowSize()
        {
            // ActualWidth is 0 before the first layout pass, so the values set in SetInitialBounds
            // are used until then.
            return (ActualWidth > 0) ? new Size(ActualWidth, ActualHeight) : new Size(Width, Height);
        }

        /// <summary>
        /// Tells the server the frame the client is shown in, or that none is shown.
        /// </summary>
        private void InformServerOfFrame()
        {
            if (IsFrameShown)
            {
                // MainWindow sends the selected frame for this client index.
                MainWindow.UpdateServerWithSelectedFrame(Device, Device.ClientIndex);
            }
            else
            {
                MainWindow.ServerWrapper.SendClientFrameSelected(NOFRAMENAME, Device.ClientIndex);
                MainWindow.ServerWrapper.AddFrameToFrameDictionary(Device.ClientIndex, NOFRAMENAME);
            }
        }

        /// <summary>
        /// Hands the renderer's back buffer to the image and marks it for redraw when the renderer
        /// reports new content.
        /// </summary>
        private static void PresentBackBuffer(D3DImage image, IntPtr backBuffer, bool isDirty)
        {
            // D3DImage must be locked while its back buffer changes. The whole image is marked
            // dirty only when there is a buffer and the renderer reports new content.
            image.Lock();
            image.SetBackBuffer(D3DResourceType.IDirect3DSurface9, backBuffer);
            if (backBuffer != IntPtr.Zero && isDirty)
            {
                image.AddDirtyRect(new Int32Rect(0, 0, image.PixelWidth, image.PixelHeight));
            }
            image.Unlock();
        }

        private void RefreshHeaderVisibility()
        {
            // Only the opacity changes, so the header keeps its place in the layout.
            HeaderGrid.Opacity = (ShowClientName == ShowClientNameOptions.Always || IsMouseOver) ? 1 : 0;
        }

        /// <summary>
        /// Hides a shown window that the layout places until it has placed it; the layout then
        /// fades it in again (IsHiddenForUiUpdate).
        /// </summary>
        private void RequestLayout()
        {
            if (IsVisible && Device.ClientIsVisibleAndIsNotStreamingAudioOnly)
            {
                // A running fade would override the local value, so it is removed before the
                // opacity is set to 0.
                BeginAnimation(OpacityProperty, null);
                Opacity = 0;
                IsHiddenForUiUpdate = true;
            }
            // The layout is requested even when the window was not hidden.
            MainWindow.UpdateDeviceWindowLayout(true);
        }

        /// <summary>
        /// First size: the client's picture at the selected scaling (fill screen: most of the work
        /// area), fitted into the work area; placed where it was last time, or centred.
        /// </summary>
        private void SetInitialBounds()
        {
            Rect area = SystemParameters.WorkArea;
            double modifier = SelectedDeviceScaling.ScalingModifier;
            // Starts from 80% of the work area's height.
            double contentHeight = area.Height * 0.8;
            if (modifier > 0 && Device.ClientCurrentHeight > 0)
            {
                contentHeight = Math.Min(contentHeight, Device.ClientCurrentHeight * modifier);
            }

            // Example: work area 1920x1040, modifier 0.5, client 1170x2532 without a frame:
            // content height is min(832, 1266) = 832, width is 832*0.462 = about 384, and height
            // is 45 + 832 = 877.
            double width = Math.Min(contentHeight * AspectRatio, area.Width);
            Width = width;
            Height = ContentTopSpace + width / AspectRatio;

            // NaN means no position has been remembered for this Device.
            if (double.IsNaN(Device.RememberedDeviceWindowLeft) == false && double.IsNaN(Device.RememberedDeviceWindowTop) == false)
            {
                Left = Device.RememberedDeviceWindowLeft;
                Top = Device.RememberedDeviceWindowTop;
            }
            else
            {
                Left = area.Left + (area.Width - Width) / 2;
                Top = area.Top + (area.Height - Height) / 2;
            }
        }

        private void SetStreamBackBufferPoints()
        {
            // Any state other than Video uses the mirroring renderer.
            if (StreamingState == RFServerWrapperCurrentlyStreaming.Video)
            {
                SetVideoBackBufferPoints();
            }
            else
            {
                SetMirroringBackBufferPoints();
            }
        }

        private void UpdateStreamingState()
        {
            bool isVideo = (StreamingState == RFServerWrapperCurrentlyStreaming.Video);
            MirroringImage.Visibility = isVideo ? Visibility.Collapsed : Visibility.Visible;
            VideoImage.Visibility = isVideo ? Visibility.Visible : Visibility.Collapsed;
            VideoControlsGrid.Visibility = VideoImage.Visibility;
            SetStreamBackBufferPoints();
        }
        #endregion

        #region Static Methods
        private static DeviceScaling GetDeviceScaling(RFWinLayoutScaleMode scaleMode)
        {
            // An unknown mode falls back to the first scaling, so the result is never null as long
            // as the list is not empty.
            return DeviceScaling.AllDeviceScalings.FirstOrDefault((DeviceScaling s) => s.Scaling == scaleMode) ?? DeviceScaling.AllDeviceScalings[0];
        }

        /// <summary>
        /// Reads the screens again after a display change and fits every device window onto one.
        /// </summary>
        internal static void GetScreens()
        {
            Screens = Forms.Screen.AllScreens;
            foreach (DeviceWindow window in OpenDeviceWindows.Values)
            {
                // Each window is refitted against the newly read screens.
                window.UpdateMinMaxSizes(true);
            }
        }

        internal static void SetStreamingState(int clientIndex, RFServerWrapperCurrentlyStreaming state)
        {
            DeviceWindow window;
            // Indexes without a window are ignored.
            if (OpenDeviceWindows.TryGetValue(clientIndex, out window))
            {
                window.StreamingState = state;
                window.UpdateStreamingState();
            }
        }

        internal static void SetWindowIsVisible(int clientIndex, bool isVisible)
        {
            DeviceWindow window;
            if (OpenDeviceWindows.TryGetValue(clientIndex, out window) == false)
            {
                return;
            }
            if (isVisible)
            {
                window.Show();
                // Shown first, then faded in from whatever opacity it has; the layout request that
                // follows places it.
                window.FadeIn();
            }
            else
            {
                window.Hide();
            }
            MainWindow.UpdateDeviceWindowLayout(true);
        }
        #endregion
    }
}
