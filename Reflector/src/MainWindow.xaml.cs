/*
 * Runs the application's hidden main window. If App.AllowToOpen is false, the constructor stops at
 * once. Otherwise it hides the window, creates the native server wrapper with this window as its
 * callback, loads and logs settings, checks the Windows version, and resolves and validates a
 * license key. It then builds the device lists, timers, network interfaces and menus. Startup ends
 * in FinalizeStartup right away, unless the trial window is open; in that case
 * IsWaitingForContinueTrial defers it. The other methods are UI event handlers that mostly record
 * the action and pass a device id, a menu tag or a toggled flag to other members of the class.
 * Static fields such as MainWindowInstance, ServerWrapper and UiThreadDispatcher give the rest of
 * the program access to this window and to the native server.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using SquirrelsWPFControls;

namespace Reflector
{
    public partial class MainWindow : Window, RFServerWrapper.IRFServerWrapperCallback, Squirrels.ISQLicenseValidationCallback
    {
        // number of pixels for spacing between context menu and taskbar
        private const double CONTEXTMENUTASKBARSPACING = 10;
        private const int DEVICERECONNECTGRACEPERIOD = 5000;

        private const int REFRESHRENDERERSMAXATTEMPTS = 3;

        /// <summary>
        /// Flipped by both the fullscreen button and the fullscreen command, which pass its
        /// negation to SetFullScreen.
        /// </summary>
        internal bool IsFullScreen = false;
        /// <summary>
        /// Set when the trial window is shown at startup or from the license menu item, so that
        /// FinalizeStartup is not called directly by the constructor while the trial prompt is
        /// pending.
        /// </summary>
        internal bool IsWaitingForContinueTrial = false;
        internal bool IsWindowShowing;
        internal double MaxScreenBottom;
        internal double MaxScreenLeft;
        internal double MaxScreenRight;
        internal double MaxScreenTop;
        internal int NumberOfDisplays;
        internal Device PreviouslySelectedDevice = null;

        private bool AbortShowWindow = false;
        private AboutWindow AboutWindowInstance = null;
        private bool AllowReceivingVideosFromReflectorStudent = false;
        private bool AllowToClose = false;
        private Dictionary<string, OperationalStatus> BroadcastNetworkInterfaceStates = null;
        private DispatcherTimer CheckDisplaySizesTimer = null;
        private DispatcherTimer CheckPassedCommandLineArgsTimer = null;
        private ClassHubIntroWindow ClassHubIntroWindowInstance = null;
        /// <summary>
        /// Filled in the constructor from the process arguments. The license lookup reads its
        /// "REGISTER" entry, and that lookup checks for null and an empty dictionary before reading
        /// it.
        /// </summary>
        private Dictionary<string, string> CmdlnArgs = null;
        /// <summary>
        /// Keyed by the integer device id that the per-device buttons in the list carry in their
        /// Tag. Handlers look ids up here and ignore ids that are not present.
        /// </summary>
        private Dictionary<int, Device> ConnectedDevices = null;
        private Dictionary<int, Device> ConnectedDevicesWaitingOnPrompt = null;
        private DispatcherTimer DebugTimer = null;
        private Dictionary<string, DateTime> DeviceLastConnectedTimes = null;

        private DevicePromptWindow DevicePromptWindowInstance = null;
        /// <summary>
        /// No comparer is passed and arrays compare by reference, so a lookup only matches the very
        /// same string[] instance that was used as the key.
        /// </summary>
        private Dictionary<string[], Device.PromptResults> DevicesPromptedAndApproved = null;
        private FullScreenBackgroundWindow FullScreenBackgroundWindowInstance = null;
        private bool InProcessOfManuallySettingValue = false;
        private bool IsCurrentlyRefreshingConnectedDevicesList = false;
        private object IsReflectorClosingLock = new object();
        private bool IsCapturingScreen = false;
        private LiveStreamSetupWindow LiveStreamSetupWindowInstance = null;
        private ContextMenu MainContextMenu = null;
        private MessageWindow ImportSettingsMessageWindow = null;
        private OnScreenWindow OnScreenWindowInstance = null;
        private Window ParentWindow;
        private PreferencesWindow PreferencesWindowInstance = null;
        private string QuickConnectCode = null;
        private QuickConnectWindow QuickConnectWindowInstance = null;
        /// <summary>
        /// Starts in broadcast mode. BroadcastAll_Click sets it back to this value and restores the
        /// matching icon and label.
        /// </summary>
        private RecordMode RecordingMode = RecordMode.Broadcast;
        private RecordingProgressWindow RecordingProgressWindowInstance = null;
        private int RefreshRenderersCount = 0;
        private DispatcherTimer RefreshRenderersTimer = null;
        private RemotePairingWindow RemotePairingWindowInstance = null;
        private DispatcherTimer RestartBroadcastTimer = null;
        private Thread ServerThread;
        private TrialWindow TrialWindowInstance = null;
        private DispatcherTimer UpdateRenderersTimer = null;
        private bool UserSessionChangedHandlerRegistered = false;

        /// <summary>
        /// Captured from this window in the constructor, so static code can reach the UI thread
        /// through it.
        /// </summary>
        private static Dispatcher UiThreadDispatcher;

        internal static Dictionary<string, RFServerWrapper.RFWinAudioInputDevice> AudioInputDevices = null;
        internal static DeviceWindow DeviceWindowThatStoppedRecording = null;
        internal static bool IsLiveStreaming = false;
        internal static LiveStreamData LiveStreamDataInstance = new LiveStreamData();
        /// <summary>
        /// Assigned only after the AllowToOpen gate passes, so it stays null when the window closes
        /// itself at the start of the constructor.
        /// </summary>
        internal static MainWindow MainWindowInstance = null;
        internal static Dictionary<string, RFNetworkInterface> NetworkInterfaces = null;
        internal static double PrimaryScreenTaskbarSize = 0;
        internal static SquirrelsWPFObjects.SquirrelsWindowsEnvironment.TaskbarPosition PrimaryScreenTaskbarPosition = SquirrelsWPFObjects.SquirrelsWindowsEnvironment.TaskbarPosition.Unknown;
        internal static Rectangle PrimaryScreenWorkingArea = new Rectangle();
        internal static RFServerWrapper.RFWinAudioInputDevice SelectedAudioInputDevice = null;
        /// <summary>
        /// Created once in the constructor. The same instance is also handed to the license checker
        /// as its native instance.
        /// </summary>
        internal static RFServerWrapper.RFServerWrapper ServerWrapper = null;
        internal static WebcamWindow[] WebcamPreviewWindows = null;

        internal static DispatcherTimer UpdateDeviceWindowLayoutTimer = null;

        internal static Dictionary<string, RFServerWrapper.RFWinWebcamDevice> WebcamDevices = null;

        /// <summary>
        /// Initializes a new instance of the MainWindow class.
        /// </summary>
        public MainWindow()
        {
            // When the application must not open, the window closes itself and shuts the
            // application down before InitializeComponent runs. None of the fields below are set
            // up in that case.
            if (!App.AllowToOpen)
            {
                // Any exception from closing or shutting down is swallowed, and the constructor
                // returns either way.
                try
                {
                    this.Close();

                    App.Current.Shutdown();
                }
                catch { }

                return;
            }

            InitializeComponent();

            Title = App.APPNAME;

            Icon = App.GetIcon();

            // Hide the window as soon as possible
            Hide();

            // Hide the menu
            HideMenu();

            // Set up event handlers
            Loaded += MainWindow_Loaded;
            Activated += MainWindow_Activated;

            // Published early, so code reached from the steps below can already find this window
            // through the static field.
            MainWindowInstance = this;
            UiThreadDispatcher = this.Dispatcher;

            // Parsed here so the license lookup further down can read a key passed on the command
            // line.
            CmdlnArgs = SquirrelsWPFObjects.SquirrelsWindowsEnvironment.ParseCommandlineArguments(Environment.GetCommandLineArgs(), "?");

            // Set UseClassicRenderer first because it will do a reinit into the device-frame-only renderer
            App.UseClassicRenderer = ReflectorRegistrySettings.UseClassicRenderer;

            // Create the native server wrapper
            ServerWrapper = new RFServerWrapper.RFServerWrapper();

            // The window implements the wrapper's callback interface. It is registered before
            // Setup and RegisterInstance run, so notifications from the native side reach this
            // instance.
            ServerWrapper.SetNativeCallback(this);

            // Receives the classic-renderer flag assigned just above, which is why
            // UseClassicRenderer must be read from the registry before this call.
            ServerWrapper.Setup(ReflectorRegistrySettings.UseRoamingFolder, App.UseClassicRenderer);

            ServerWrapper.RegisterInstance();

            // load the settings
            if (!SquirrelsWPFObjects.SquirrelsSettings.SettingsLoaded)
            {
                // Settings are loaded only once; if they were already loaded, the existing values
                // are kept.
                ReflectorSettings.LoadSettings();
            }

            if (ReflectorSettings.LoggingLevel != Squirrels.LogLevel.None)
            {
                SetLoggingLevel(ReflectorSettings.LoggingLevel);
            }

            // The format uses hh, which is the 12-hour clock, and adds no AM/PM marker. For
            // example, a start at 14:05:09 is written as 02:05:09.
            Squirrels.Logger.P("[UX] [Startup] Reflector Teacher startup " + DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss"));

            // log settings of environment
            Squirrels.Logger.P("[UX] [Startup]  Environment settings");

            Squirrels.Logger.P("[UX] [Startup]    OsVersion:          " + SquirrelsWPFObjects.SquirrelsWindowsEnvironment.OsVersion.ToString() + " (" + SquirrelsWPFObjects.SquirrelsWindowsEnvironment.OsVersionDescription + ")");

            Squirrels.Logger.P("[UX] [Startup]    Service Pack:       " + SquirrelsWPFObjects.SquirrelsWindowsEnvironment.OsVersion.ServicePack);

            Squirrels.Logger.P("[UX] [Startup]    Is 64-bit OS:       " + SquirrelsWPFObjects.SquirrelsWindowsEnvironment.Is64BitOs);

            Squirrels.Logger.P("[UX] [Startup]    Is 64-bit Process:  " + SquirrelsWPFObjects.SquirrelsWindowsEnvironment.Is64BitProcess);

            Squirrels.Logger.P("[UX] [Startup]    CurrentDirectory:   " + SquirrelsWPFObjects.SquirrelsWindowsEnvironment.CurrentDirectory.ToString());

            Squirrels.Logger.P("[UX] [Startup]    CurrentCulture:     " + System.Globalization.CultureInfo.CurrentCulture.ToString());

            // Write all computer specs to the log
            LogMachineSpecs();

            // log settings of renderer
            if (App.UseClassicRenderer)
            {
                Squirrels.Logger.P("[UX] [Startup] [SETTINGS] [Renderer] Using classic renderer");
            }
            else
            {
                // log settings of Direct X renderer
                RendererDumpDirectX();
            }

            // Provide the license checker with the native server instance
            ReflectorLicense.ReflectorNativeInstance = ServerWrapper;

            // Check for Windows 7 and newer
            if (!SquirrelsWPFObjects.SquirrelsWindowsEnvironment.CheckOsVersionMeetsMinimum(SquirrelsWPFObjects.SquirrelsWindowsEnvironment.WindowsVersions.Windows7))
            {
                // The message is modal, so the application closes only after the user dismisses
                // it. The return then skips all remaining initialization.
                MessageWindow CloseMessage = new MessageWindow("This version of Windows is not supported.");
                CloseMessage.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                CloseMessage.ShowDialog();

                CloseReflector();

                return;
            }

            // Check if the license is valid
            if (ReflectorLicense.CheckLicenseIsValid(ReflectorRegistrySettings.LicenseKey) == false)
            {
                // Stays null if none of the sources below yields a key. Sources are tried in
                // order: stored key, command line, registry mass-deployment key, silent-install
                // file. Only the first non-empty one is used.
                string licenseKeyToCheck = null;
                string storedKey = null;

                // Check the ProgramData folder for a stored key from a previous registration
                storedKey = SquirrelsWPFObjects.SquirrelsProgramData.GetStoredKey();
                // A key saved by an earlier registration on this machine takes precedence over
                // every other source.
                if (!string.IsNullOrEmpty(storedKey))
                {
                    licenseKeyToCheck = storedKey;
                    Squirrels.Logger.P("[UX] [Startup] [License] Key provided by previous registration on this machine");
                }

                // Check the command-line for a license (e.g. /REGISTER = AAAA-BBBB-CCCC)
                else if (CmdlnArgs != null && CmdlnArgs.Count > 0 && CmdlnArgs.ContainsKey("REGISTER"))
                {
                    // The value after REGISTER is taken as given; formatting happens after a
                    // source has been picked.
                    licenseKeyToCheck = CmdlnArgs["REGISTER"];
                    Squirrels.Logger.P("[UX] [Startup] [License] Key provided via command-line");
                }

                // Check the registry for a mass deployment license
                else if (!string.IsNullOrEmpty(ReflectorRegistrySettings.GetMassDeploymentLicenseKey()))
                {
                    // Calls the registry getter a second time to fetch the same value that the
                    // condition just tested.
                    licenseKeyToCheck = ReflectorRegistrySettings.GetMassDeploymentLicenseKey();
                    Squirrels.Logger.P("[UX] [Startup] [License] Key provided via registry");
                }

                // Check the Program Data folder for a file created during silent install of an offline installer
                else
                {
                    // This is the last source, checked only when none of the others supplied a
                    // key.
                    string silentInstallKey = SquirrelsWPFObjects.SquirrelsProgramData.GetSilentInstallKey();

                    if (!string.IsNullOrEmpty(silentInstallKey))
                    {
                        licenseKeyToCheck = silentInstallKey;
                        Squirrels.Logger.P("[UX] [Startup] [License] Key provided by silent install");
                    }
                }

                // Format, set and save the license key
                licenseKeyToCheck = ReflectorLicense.FormatLicense(licenseKeyToCheck);

                // A key is saved only if, after formatting, it is non-empty and passes validation.
                // Otherwise the registry key stays invalid, and the trial window is shown below.
                if (!string.IsNullOrEmpty(licenseKeyToCheck))
                {
                    if (ReflectorLicense.CheckLicenseIsValid(licenseKeyToCheck) == true)
                    {
                        // Saving the key here makes the later validity check pass, so the trial
                        // window is skipped.
                        ReflectorRegistrySettings.LicenseKey = licenseKeyToCheck;

                        // If we received a license from any of these receptable methods and we don't have anything stored from a previous registration
                        if (string.IsNullOrEmpty(storedKey))
                        {
                            // Stored the license in the Program Data folder for future registrations on this machine
                            SquirrelsWPFObjects.SquirrelsProgramData.StoreKey(licenseKeyToCheck);

                            // Store the registration date
                            SetValueInKVStore("RegistrationDate", SquirrelsWPFObjects.SquirrelsConversion.ConvertDateTimeToString(DateTime.Now), true, false);
                        }
                    }
                }
            }

            // If still not valid
            if (ReflectorLicense.CheckLicenseIsValid(ReflectorRegistrySettings.LicenseKey) == false)
            {
                // Show the trial window to enter a license or continue with a trial
                ShowTrialWindow(false);
            }
            else
            {
                // Check the license via BL server
                ReflectorLicense rlBL = new ReflectorLicense(); rlBL.ValidateBL(ReflectorRegistrySettings.LicenseKey, this);

                // Inform renderer about whether it should show startup prompts
                ServerWrapper.SetPRD();
            }

            // Setup logging events and errors
            ReflectorCommonLogger.AttachCommonLoggingInstance();

            // If the settings file was replaced, save it so it holds all current fields
            if (SquirrelsWPFObjects.SquirrelsSettings.DidDeleteSettingsFile)
            {
                // Saving right after a replaced settings file is loaded writes out every current
                // field with its current value.
                ReflectorSettings.SaveSettings();
            }

            // Log the settings
            ReflectorSettings.LogSettings();

            // Log registry settings
            ReflectorRegistrySettings.LogSettings();

            // Updates are checked at startup unless disabled in the registry. The menu item can
            // still trigger the same check by hand.
            if (!ReflectorRegistrySettings.DisableAutoUpdates)
            {
                Squirrels.Logger.P("[UX] [Startup] [UPDATES] Checking for updates");

                App.CheckForUpdates();
            }

            // If shutdown has already begun during the steps above, the display setup, device
            // dictionaries, timers and menus are never created.
            if (IsReflectorClosing)
            {
                return;
            }

            // Setup/caputure the display info
            CheckDisplaySizes();

            // These are static system events, so the handlers stay attached to this window until
            // they are removed.
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
            Microsoft.Win32.SystemEvents.TimeChanged += new EventHandler(SystemEvents_TimeChanged);

            // Make lists for in-app use
            AudioInputDevices = new Dictionary<string, RFServerWrapper.RFWinAudioInputDevice>();

            // Create the list of audio inputs
            UpdateAudioInputDevices();

            // The dictionary must exist before UpdateWebcamDevices runs, because that call fills
            // it, just as the audio dictionary is created before UpdateAudioInputDevices.
            WebcamDevices = new Dictionary<string, RFServerWrapper.RFWinWebcamDevice>();

            UpdateWebcamDevices();

            // Create timers
            SetTimers();

            // Create list of network interfaces
            RefreshNetworkInterfaces();

            CheckSavedSettings();

            CreateMainContextMenu();

            CreateRecordModeSelectionContextMenu();

            // Create the dictionary to hold the currently connected devices
            ConnectedDevices = new Dictionary<int, Device>();

            // Create the dictionary to hold the devices waiting on prompts to be answered
            ConnectedDevicesWaitingOnPrompt = new Dictionary<int, Device>();

            // Create the dictionary to hold the prompts that have already been shown
            DevicesPromptedAndApproved = new Dictionary<string[], Device.PromptResults>();

            // Keyed by a string rather than the integer id, so entries can outlive a single
            // connection's id.
            DeviceLastConnectedTimes = new Dictionary<string, DateTime>();

            RefreshPairedRemotes();

            RefreshDirectorConnectedIndicator();
            RefreshStudentConnectedIndicator();

            CheckWebViewBrowserCompatibility();

            // If the trial window is displayed then don't show the main window until the end of the trial prompt.
            if (TrialWindowInstance == null)
            {
                // With no trial window open, startup completes now. Otherwise it waits for the
                // trial prompt to end.
                FinalizeStartup();
            }
            else
            {
                IsWaitingForContinueTrial = true;
            }

            // Send the Recording Settings to the renderer.
            // Set the parameters to null so that the UpdateServerWithRecordingSettings function will
            // get those values itself.
            UpdateServerWithRecordingSettings(null, null);

            // Older Windows versions need a spacer in the device list box
            if (!SquirrelsWPFObjects.SquirrelsWindowsEnvironment.CheckOsVersionMeetsMinimum(SquirrelsWPFObjects.SquirrelsWindowsEnvironment.WindowsVersions.Windows8_1))
            {
                // This is a static flag on Device, set only when the OS is older than Windows 8.1,
                // and shared by every device list item.
                Device.OSREQUIRESLISTBOXSPACER = true;
            }

            ReflectorSettings.LogRememberedDevices();
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked About menu item");

            ShowAboutWindow();
        }

        /// <summary>
        /// Clears the reference, so the field never points at a closed About window.
        /// </summary>
        private void AboutWindowInstance_Closed(object sender, EventArgs e)
        {
            Squirrels.Logger.P("About window closed");

            AboutWindowInstance = null;
        }

        /// <summary>
        /// The exact type check means only a plain MenuItem is handled. A null Tag selects no audio
        /// input; any other Tag must be an audio input device, or the cast throws.
        /// </summary>
        private void AudioMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked audio menu item");

            if (sender != null && sender.GetType() == typeof(MenuItem))
            {
                MenuItem menuItem = (MenuItem)sender;

                if (menuItem.Tag == null)
                {
                    SetSelectedAudioSource(null);
                }
                else
                {
                    RFServerWrapper.RFWinAudioInputDevice audioInputDevice = (RFServerWrapper.RFWinAudioInputDevice)menuItem.Tag;

                    // Set the audio source to the audio input device
                    SetSelectedAudioSource(audioInputDevice);
                }
            }
        }

        /// <summary>
        /// Swaps the record button to the broadcast look: the record icon is collapsed, the
        /// broadcast icon is shown, and the label is set to the Broadcast resource.
        /// </summary>
        private void BroadcastAll_Click(object sender, RoutedEventArgs e)
        {
            // Show Record button as Broadcast
            RecordingMode = RecordMode.Broadcast;
            RecordModeRecordIcon.Visibility = Visibility.Collapsed;
            RecordModeBroadcastIconViewbox.Visibility = Visibility.Visible;
            RecordModeButtonTextBlock.Text = Properties.Resources.Broadcast;
        }

        /// <summary>
        /// Feedback appears only when no update is found. The dialog is owned by this window only
        /// while it is visible; otherwise it stands alone, centered on screen.
        /// </summary>
        private void CheckForUpdatesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked check for updates menu item");

            bool hasUpdate = App.CheckForUpdates();

            if (!hasUpdate)
            {
                MessageWindow messageWindow = new MessageWindow("No updates available at this time.");
                if (IsVisible)
                {
                    messageWindow.Owner = this;
                }
                messageWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                messageWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Lists every process sharing this executable's name. The current process is one of them,
        /// so a count above 1 means at least one other instance is running.
        /// </summary>
        private void CheckProcesses_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.V("Getting processes with name " + Process.GetCurrentProcess().ProcessName);

            // Getting all processes
            Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);

            foreach (Process process in processes)
            {
                Squirrels.Logger.V(process.ProcessName.ToString());
            }

            if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                Squirrels.Logger.V("   another process with same name running: " + Process.GetCurrentProcess().ProcessName);
            }
        }

        /// <summary>
        /// The choice to hide the intro is saved right away, and the main menu is shown only after
        /// the intro window has closed.
        /// </summary>
        private void ClassHubIntroWindowInstance_Closed(object sender, EventArgs e)
        {
            Squirrels.Logger.P("[UX] [CH] ClassHub intro window closed");

            if (ClassHubIntroWindowInstance.DoNotShowAgain == true)
            {
                Squirrels.Logger.P("[UX] [CH] Saving setting to not show ClassHub intro window");

                ReflectorSettings.ClassHubHideIntroWindow = true;
                ReflectorSettings.SaveSettings();
            }

            ClassHubIntroWindowInstance = null;

            ShowMenu();
        }

        private void ClearPairing_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked Clear Pairing menu item");

            ClearPairingInfo();
        }

        private void ClearYouTubeAuth_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked Clear YouTube Auth menu item");

            ClearYouTubeAuth(this);
        }

        /// <summary>
        /// The button's Tag holds the device id. Clicks on buttons without a Tag are ignored.
        /// </summary>
        private void ConnectedDeviceEjectButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked device disconnect button");

            if (sender != null && sender.GetType() == typeof(Button) && ((Button)sender).Tag != null)
            {
                int deviceId = (int)((Button)sender).Tag;

                CloseConnection(deviceId, false);
            }
        }

        /// <summary>
        /// The id is read from the button's Tag, just as for the other per-device buttons.
        /// </summary>
        private void ConnectedDeviceIsDeviceEmphasizedButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked emphasize device button");

            if (sender != null && sender.GetType() == typeof(Button) && ((Button)sender).Tag != null)
            {
                int deviceId = (int)((Button)sender).Tag;

                ToggleDeviceIsEmphasized(deviceId, true);
            }
        }

        /// <summary>
        /// Toggles visibility to the opposite of the device's current ClientIsVisible. Ids not
        /// found among the connected devices are ignored.
        /// </summary>
        private void ConnectedDeviceIsDeviceVisibleButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked device visibility button");

            if (sender != null && sender.GetType() == typeof(Button) && ((Button)sender).Tag != null)
            {
                int deviceId = (int)((Button)sender).Tag;

                if (ConnectedDevices.ContainsKey(deviceId))
                {
                    Device device = ConnectedDevices[deviceId];

                    if (device != null)
                    {
                        SetDeviceVisibility(device, !device.ClientIsVisible);
                    }
                }
            }
        }

        /// <summary>
        /// Needs a Grid whose Tag is exactly an Int32, and at least one open device window.
        /// Otherwise nothing happens, even in debug mode.
        /// </summary>
        private void ConnectedDeviceListBoxNameGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender == null ||
                sender.GetType() != typeof(Grid))
            {
                return;
            }

            Grid grid = (Grid)sender;

            if (grid.Tag == null ||
                grid.Tag.GetType() != typeof(Int32) ||
                DeviceWindow.OpenDeviceWindows == null ||
                DeviceWindow.OpenDeviceWindows.Count < 1)
            {
                return;
            }

            // Debug menu on right click
            int id = (Int32)grid.Tag;
            // With debug options on, a right click builds a one-item context menu on the grid and
            // opens it. The item's Tag carries the same device id, and the click stops here
            // without activating any window.
            if (ReflectorConfigSettings.ShowDebugMenuOptions && e.ChangedButton == MouseButton.Right)
            {
                ContextMenu cm = new ContextMenu();

                MenuItem mi = new MenuItem();
                mi.IsCheckable = false;
                mi.Tag = id;
                mi.Header = "Log device/window data";
                mi.HorizontalContentAlignment = HorizontalAlignment.Left;
                mi.VerticalContentAlignment = VerticalAlignment.Center;
                mi.Click += ShowUiOutputMenuItem_Click;
                cm.Items.Add(mi);
                grid.ContextMenu = cm;
                grid.ContextMenu.IsOpen = true;
                return;
            }

            // Another click activates the device's window, but only if the window exists and the
            // device is visible and not streaming audio only.
            DeviceWindow deviceWindow = DeviceWindow.OpenDeviceWindows.ContainsKey(id) ? DeviceWindow.OpenDeviceWindows[id] : null;

            if (deviceWindow != null && deviceWindow.Device.ClientIsVisibleAndIsNotStreamingAudioOnly)
            {
                deviceWindow.Activate();
            }
        }

        private void Debug_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The Tag must be a Device/DeviceFrame pair. The frame is selected first, and then shown
        /// if the device currently hides its frame, so choosing a frame also makes it visible.
        /// </summary>
        private void DeviceFrameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked device frame menu item");

            if (sender != null && sender.GetType() == typeof(MenuItem) && ((MenuItem)sender).Tag != null && ((MenuItem)sender).Tag.GetType() == typeof(KeyValuePair<Device, DeviceFrame>))
            {
                KeyValuePair<Device, DeviceFrame> pair = (KeyValuePair<Device, DeviceFrame>)((MenuItem)sender).Tag;

                Device device = pair.Key;
                DeviceFrame deviceFrame = pair.Value;

                SetSelectedDeviceFrame(device, deviceFrame, true);

                if (device.IsFrameShown == false)
                {
                    ShowFrame(device, true, true);
                }
            }
        }

        /// <summary>
        /// The button is passed along with the id so the frame selection menu can be placed
        /// relative to it.
        /// </summary>
        private void DeviceFrameIcon_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked device frame button");

            if (sender != null && sender.GetType() == typeof(Button))
            {
                Button button = (Button)sender;

                if (button.Tag != null)
                {
                    int deviceId = (int)button.Tag;

                    // Construct the context menu
                    ShowSelectFrameContextMenu(deviceId, button);
                }
            }
        }

        private void DevicePromptWindowInstance_Closed(object sender, EventArgs e)
        {
            Squirrels.Logger.P("[UX] [APRVPRMT] Device prompt window closed");

            DevicePromptWindowInstance = null;
        }

        /// <summary>
        /// The layout is updated only when the closed window is still listed in OpenDeviceWindows
        /// and more than one window is listed. For example, with three listed it relays out; with
        /// one it does not.
        /// </summary>
        private void DeviceWindow_Closed(object sender, EventArgs e)
        {
            Squirrels.Logger.P("[UX] [DVCWND] Device window closed");

            if (sender != null && sender.GetType() == typeof(DeviceWindow))
            {
                DeviceWindow deviceWindow = (DeviceWindow)sender;

                bool removed = false;

                if (deviceWindow != null &&
                    DeviceWindow.OpenDeviceWindows != null &&
                    DeviceWindow.OpenDeviceWindows.ContainsValue(deviceWindow))
                {
                    if (DeviceWindow.OpenDeviceWindows.Count > 1)
                    {
                        removed = true;
                    }
                }

                deviceWindow = null;

                if (removed)
                {
                    UpdateDeviceWindowLayout(true);
                }
            }
        }

        /// <summary>
        /// Clears the reference once the window has closed.
        /// </summary>
        private void DittoMainWindowInstance_Closed(object sender, EventArgs e)
        {
            Squirrels.Logger.P("Ditto main window closed");

            DittoMainWindowInstance = null;
        }

        private void DittoPairingWindowInstance_Closed(object sender, EventArgs e)
        {
            Squirrels.Logger.P("Ditto pairing window closed");

            DittoPairingWindowInstance = null;
        }

        /// <summary>
        /// Both fullscreen menu items call the same mode setter, this one with true and the exit
        /// item with false.
        /// </summary>
        private void EnterFullscreenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked Enter Fullscreen menu item");

            SetDittoMainWindowFullscreenMode(true);
        }

        /// <summary>
        /// The flag is set before the trial window opens, so startup completion stays deferred
        /// while the license prompt is shown.
        /// </summary>
        private void EnterLicenseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked enter license menu item");

            IsWaitingForContinueTrial = true;

            ShowTrialWindow(true);
        }

        private void ExitFullscreenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked Exit Fullscreen menu item");

            SetDittoMainWindowFullscreenMode(false);
        }

        private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] [CLOSE] User clicked exit menu item");

            CloseReflector();
        }

        private void FullScreenBackgroundWindowInstance_Closed(object sender, EventArgs e)
        {
            Squirrels.Logger.P("Full screen background window closed");

            FullScreenBackgroundWindowInstance = null;
        }

        /// <summary>
        /// The button and the fullscreen command share this toggle: each passes the negation of
        /// IsFullScreen.
        /// </summary>
        private void FullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked fullscreen button");

            SetFullScreen(!IsFullScreen);
        }

        private void FullScreenCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Squirrels.Logger.P("Fullscreen command executed");

            SetFullScreen(!IsFullScreen);
        }


        /// <summary>
        /// Toggles voice-over by passing the negation of IsVoiceOverOn.
        /// </summary>
        private void HeaderAudioButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked header audio button");
            SetIsVoiceOverOn(!IsVoiceOverOn);
        }

        /// <summary>
        /// The button is disabled while the audio source menu is built and shown, and enabled again
        /// once that call returns.
        /// </summary>
        private void HeaderAudioSourceSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked header audio source button");

            // Disable the button
            HeaderAudioSourceSelectionButton.IsEnabled = false;

            // Show the context menu
            ShowHeaderAudioButtonContextMenu();

            // Enable the button
            HeaderAudioSourceSelectionButton.IsEnabled = true;
        }

        /// <summary>
        /// Relies on ShowPreferencesWindow leaving PreferencesWindowInstance set. The check box is
        /// unchecked first, so the name box can be edited, and then the caret is placed after the
        /// last character.
        /// </summary>
        private void HeaderEditNameButton_Click(object sender, RoutedEventArgs e)
        {
            // Show preferences window
            ShowPreferencesWindow();

            // Show General tab
            PreferencesWindowInstance.PreferencesTabControl.SelectedItem = PreferencesWindowInstance.PreferencesTabControlGeneralTab;

            // Set 'Use computer name' to false
            PreferencesWindowInstance.UseSystemNameCheckBox.IsChecked = false;

            // Focus on server name and move the caret to the end
            PreferencesWindowInstance.BroadcastNameTextBox.Focus();
            PreferencesWindowInstance.BroadcastNameTextBox.CaretIndex = PreferencesWindowInstance.BroadcastNameTextBox.Text.Length;
        }

        /// <summary>
        /// Clicking the header text runs the same steps as the edit-name button: the General tab is
        /// shown, the computer-name option is turned off, and the name box is focused with the
        /// caret at the end.
        /// </summary>
        private void HeaderText_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Show preferences window
            ShowPreferencesWindow();

            // Show General tab
            PreferencesWindowInstance.PreferencesTabControl.SelectedItem = PreferencesWindowInstance.PreferencesTabControlGeneralTab;

            // Set 'Use computer name' to false
            PreferencesWindowInstance.UseSystemNameCheckBox.IsChecked = false;

            // Focus on server name and move the caret to the end
            PreferencesWindowInstance.BroadcastNameTextBox.Focus();
            PreferencesWindowInstance.BroadcastNameTextBox.CaretIndex = PreferencesWindowInstance.BroadcastNameTextBox.Text.Length;
        }

        /// <summary>
        /// The button stays disabled while the webcam state is switched to the opposite of
        /// IsWebcamOn.
        /// </summary>
        private void HeaderWebcamButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked header webcam button");

            // Disable the button
            HeaderWebcamButton.IsEnabled = false;

            SetIsWebcamOn(!IsWebcamOn);

            // Enable the button
            HeaderWebcamButton.IsEnabled = true;
        }

        private void HeaderWebcamSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked header webcam selection button");

            // Show the context menu
            ShowHeaderWebcamButtonContextMenu();
        }

        private void HelpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked help menu item");

            ShowHelp();
        }


        /// <summary>
        /// The null check is redundant because the assignment is null either way. The effect is
        /// only to clear the reference.
        /// </summary>
        private void LiveStreamSetupWindowInstance_Closed(object sender, EventArgs e)
        {
            Squirrels.Logger.P("Live stream setup window closed");

            if (LiveStreamSetupWindowInstance != null)
            {
                LiveStreamSetupWindowInstance = null;
            }
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            Squirrels.Logger.V("[UX] [MNWND] Main window activated");
        }

        /// <summary>
        /// The registration result is kept in UserSessionChangedHandlerRegistered, so later code
        /// can tell whether session changes are being handled.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.V("[UX] [MNWND] Main window loaded");

            UserSessionChangedHandlerRegistered = SquirrelsWPFObjects.SquirrelsWindowsSystemFunctions.RegisterSessionChangeHandler(this, UserSession_Changed);
        }

        /// <summary>
        /// A network address change restarts broadcasting only when CheckIfRestartBroadcastRequired
        /// says a restart is needed.
        /// </summary>
        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            Squirrels.Logger.V("Network address change detected");

            if (CheckIfRestartBroadcastRequired())
            {
                RestartBroadcast();
            }
        }

        /// <summary>
        /// Uses the same pair Tag as the frame menu items, but reads only the device and hides its
        /// frame.
        /// </summary>
        private void NoFrameMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Squirrels.Logger.P("[UX] User clicked No Frame menu item");

            if (sender != null && sender.GetType() == typeof(MenuItem) && ((MenuItem)sender).Tag != null && ((MenuItem)sender).Tag.GetType() == typeof(KeyValuePair<Device, DeviceFrame>))
            {
                KeyValuePair<Device, DeviceFrame> pair = (KeyValuePair<Device, DeviceFrame>)((MenuItem)sender).Tag;

                Device device = pair.Key;

                ShowFrame(device, false, true);
            }
        }
    }
}
