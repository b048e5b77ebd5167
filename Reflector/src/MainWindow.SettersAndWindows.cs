/*
 * Partial of the main window that applies user settings to the server wrapper and opens the app's
 * secondary windows and context menus. Most setters log, pass the value to ServerWrapper, then
 * refresh the UI through helpers such as RefreshConnectedDevicesList. Several methods share window
 * state: ConnectedDevices and ConnectedDevicesWaitingOnPrompt (keyed by client index),
 * DeviceWindow.OpenDeviceWindows, and the IsFullScreen and IsFullScreenOpen flags. Each secondary
 * window is held in an *Instance field and reused while it exists. The remote pairing window is
 * the exception: it is closed and rebuilt on every call.
 */
using Squirrels;
using RFServerWrapper;
using SquirrelsWPFObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, RFServerWrapper.IRFServerWrapperCallback, Squirrels.ISQLicenseValidationCallback
    {
        #region Sleep Functions

        /// <summary>
        /// Disabling sleep succeeds whenever it is requested. Re-enabling happens only when sleep
        /// is currently disabled, no screen capture is running, and both device dictionaries are
        /// null or empty. A null dictionary counts as empty. If any of these fails, sleep stays
        /// disabled and only a verbose line is logged.
        /// </summary>
        private void RefreshSleepState(bool shouldDisable)
        {
            Logger.V("[UX] Checking sleep state. Intend to disable? " + shouldDisable.ToString());

            if (shouldDisable)
            {
                // Returns early so repeated disable requests do not call DisableSleep again.
                if (SquirrelsWindowsSystemFunctions.SleepDisabled)
                {
                    Logger.V("[UX] Sleep already disabled.");

                    return;
                }

                Logger.P("[UX] Disabling sleep");

                SquirrelsWindowsSystemFunctions.DisableSleep();
            }
            else
            {
                if (SquirrelsWindowsSystemFunctions.SleepDisabled)
                {
                    if (IsCapturingScreen == false)
                    {
                        if (ConnectedDevices == null || ConnectedDevices.Count == 0)
                        {
                            if (ConnectedDevicesWaitingOnPrompt == null || ConnectedDevicesWaitingOnPrompt.Count == 0)
                            {
                                Logger.P("[UX] Re-enabling sleep");

                                SquirrelsWindowsSystemFunctions.EnableSleep();

                                return;
                            }
                        }
                    }

                    // Reached when a capture is running or either dictionary still holds a device.
                    Logger.V("[UX] Devices still connected (or screen being captured). Not enabling.");
                }
                else
                {
                    Logger.V("[UX] Sleep not disabled. No need to enable.");
                }
            }
        }

        #endregion

        #region Video Options

        /// <summary>
        /// Finds the entry in DevicesPromptedAndApproved whose three-element id array matches this
        /// device and removes it. The device then has to be prompted again on its next connection.
        /// Keys of any other length are skipped.
        /// </summary>
        private void RemovePromptedAndApprovedDevice(Device device)
        {
            if (device == null)
                return;

            // Expected key layout: index 0 host name, 1 device id, 2 full description.
            int length = 3;

            string hostName = null;
            string deviceId = null;
            string fullDescription = null;

            device.GetPossibleIds(out hostName, out deviceId, out fullDescription);

            // With all three ids blank nothing could match, so the scan is skipped.
            if (string.IsNullOrWhiteSpace(hostName) && string.IsNullOrWhiteSpace(deviceId) && string.IsNullOrWhiteSpace(fullDescription))
                return;

            bool hasMatch = false;
            string[] approvedDeviceIds = null;
            string matchedIdString = null;

            // Matching uses OR across the three ids, so one equal, non-blank field is enough. When several
            // fields match, hostName takes priority over deviceId, and deviceId over
            // fullDescription.
            foreach (KeyValuePair<string[], Device.PromptResults> pair in DevicesPromptedAndApproved)
            {
                string[] idStrings = pair.Key;
                Device.PromptResults result = pair.Value;

                // Keys of other lengths are skipped so the indexing below never runs past the
                // array.
                if (idStrings.Count<string>() == length)
                {
                    if (((!string.IsNullOrWhiteSpace(hostName) && idStrings[0] == hostName) || (!string.IsNullOrWhiteSpace(deviceId) && idStrings[1] == deviceId) || (!string.IsNullOrWhiteSpace(fullDescription) && idStrings[2] == fullDescription)))
                    {
                        hasMatch = true;
                        approvedDeviceIds = idStrings;

                        if (!string.IsNullOrWhiteSpace(hostName) && idStrings[0] == hostName)
                        {
                            matchedIdString = hostName;

                            break;
                        }
                        else if (!string.IsNullOrWhiteSpace(deviceId) && idStrings[1] == deviceId)
                        {
                            matchedIdString = deviceId;

                            break;
                        }
                        else if (idStrings[2] == fullDescription)
                        {
                            matchedIdString = fullDescription;

                            break;
                        }
                    }
                }
            }

            // The exact array instance found in the loop is passed to Remove. That lets the entry
            // be found even if the dictionary compares keys by reference. Removal happens after
            // the loop, so the collection is not changed during enumeration.
            if (hasMatch == true && approvedDeviceIds != null && string.IsNullOrWhiteSpace(matchedIdString) == false)
            {
                ReflectorSettings.LogRememberedDevicesWriteLine(" [APRVPRMT] Removing prompted and approved device " + device.ToString());
                DevicesPromptedAndApproved.Remove(approvedDeviceIds);
            }
        }

        /// <summary>
        /// Only the main window's own position is persisted; other windows and null positions are
        /// ignored. Failures are logged and swallowed, so closing or moving the window never throws
        /// from here.
        /// </summary>
        private void SaveWindowPosition(Window window, WindowPosition windowPosition)
        {
            if (window != this || windowPosition == null)
                return;

            try
            {
                Logger.V("[UX] [MNWND] Saving window position: " + windowPosition.ToString());

                // Stored as "Left,Top,Width,Height"; for example 100, 50, 1280, 720 becomes
                // "100,50,1280,720" under the key MainWindowLastPosition.
                string positionString = windowPosition.Left.ToString() + "," + windowPosition.Top.ToString() + "," + windowPosition.Width.ToString() + "," + windowPosition.Height.ToString();
                ServerWrapper.SetValueInKVStore("MainWindowLastPosition", positionString, true, false);
            }
            catch (Exception ex)
            {
                Logger.E("[UX] [MNWND] ERROR: Could not save main window position.  Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// The server addresses clients by ClientIndex, so the seek is routed through that index.
        /// </summary>
        private void SeekVideoForDevice(Device device, double time)
        {
            ServerWrapper.SeekVideoForClient(time, device.ClientIndex);
        }

        #endregion

        #region ServerSettings

        /// <summary>
        /// The usingSystemName flag is stored before the name is applied. A null or blank name
        /// falls back to the computer name, so the header and broadcast are never empty. An open
        /// Preferences window is then asked to re-check its overrides.
        /// </summary>
        private void SetBroadcastName(string broadcastName, bool usingSystemName)
        {
            Logger.P("[UX] Setting broadcast name: " + (broadcastName == null ? "[null]" : broadcastName) + ", using system name: " + usingSystemName.ToString());

            ServerWrapper.usingSystemName = usingSystemName;

            if (string.IsNullOrWhiteSpace(broadcastName))
            {
                broadcastName = Environment.MachineName;
            }

            ServerWrapper.SetBroadcastName(broadcastName);
            HeaderText.Text = broadcastName;

            if (PreferencesWindowInstance != null)
            {
                PreferencesWindowInstance.CheckPreferenceOverrides();
            }
        }

        private void SetDefaultResolution(RFServerWrapperOptimizeMode rfServerOptimizeMode)
        {
            ServerWrapper.SetOptimizeMode(rfServerOptimizeMode);
        }

        /// <summary>
        /// Registers a device as connected once its prompt stage is over. It sets the state only if
        /// none was set yet, adds the device under its client index if not already present, and
        /// removes it from the waiting list. It then refreshes the device list and signage.
        /// </summary>
        private void SetDeviceIsFullyConnected(Device device)
        {
            Logger.P("[UX] Device " + (String.IsNullOrEmpty(device.Name) ? "[null]" : device.Name) + " is fully connected.");

            // An explicit state already on the device is preserved; only the enum's default value
            // is replaced.
            if (device.DeviceState == default(Device.DeviceStates))
            {
                device.DeviceState = Device.DeviceStates.FullyConnected;
            }

            if ((ConnectedDevices != null) && (ConnectedDevices.ContainsKey(device.ClientIndex) == false))
            {
                ConnectedDevices.Add(device.ClientIndex, device);
            }

            if (ConnectedDevicesWaitingOnPrompt.ContainsKey(device.ClientIndex))
            {
                //All done, remove from devices waiting on prompts

                Logger.P("[UX] [APRVPRMT] Removing device " + (String.IsNullOrEmpty(device.Name) ? "[null]" : device.Name) + " from list of waiting on prompt (fully connected)");
                ConnectedDevicesWaitingOnPrompt.Remove(device.ClientIndex);
            }

            RefreshConnectedDevicesList();
            if(DittoMainWindowInstance != null)
            {
                DittoMainWindowInstance.RefreshSignageAsync();
            }

            // Retries saving the device as remembered when an earlier attempt failed.
            if (device.UnableToAddToRememberedDevicesPreviously)
            {
                ReflectorSettings.AddRememberedDevice(device);
            }
        }

        /// <summary>
        /// When shouldNotifyServer is false nothing happens; the local state is left to the caller.
        /// </summary>
        private void SetDeviceStartupVisibility(Device device, RFServerWrapperDeviceStartupVisibility rfServerWrapperDeviceStartupVisibility, bool shouldNotifyServer)
        {
            if (shouldNotifyServer)
            {
                ServerWrapper.SetDeviceStartupVisibility(device.ClientIndex, rfServerWrapperDeviceStartupVisibility);
            }
        }

        private void SetDeviceStartupVisibilityMode(RFServerWrapperDeviceStartupVisibility rfServerWrapperDeviceStartupVisibility)
        {
            ServerWrapper.SetDeviceStartupVisibilityMode(rfServerWrapperDeviceStartupVisibility);
        }

        public void SetDeviceVisibility(Device device, bool isVisible)
        {
            SetDeviceVisibility(device, isVisible, true);
        }

        /// <summary>
        /// Hides or shows the device's window locally, optionally tells the server, and may bring
        /// back the main menu or re-enter full screen.
        /// </summary>
        public void SetDeviceVisibility(Device device, bool isVisible, bool alertServerOfChange)
        {
            // Audio-only streams have no video window to show or hide.
            if (device.ClientCurrentlyStreaming != RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingAudio)
            {
                DeviceWindow.SetWindowIsVisible(device.ClientIndex, isVisible);
            }

            if (alertServerOfChange)
            {
                ServerWrapper.SetClientVisibility(device.ClientIndex, isVisible);
            }

            RefreshConnectedDevicesList();

            if (device.ClientCurrentlyStreaming != RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingAudio)
            {
                // While the main window is hidden, the menu is shown when no other connected
                // device is visible. The device passed in is excluded from the check, so the
                // result depends only on the other devices.
                if (IsVisible == false)
                {
                    bool noDevicesVisible = true;
                    foreach(Device connectedDevice in ConnectedDevices.Values)
                    {
                        if (connectedDevice != device && connectedDevice.ClientIsVisible == true)
                        {
                            noDevicesVisible = false;
                        }
                    }
                    if (noDevicesVisible)
                        ShowMenu();
                }
            }

            // Making a device visible re-applies full screen if the setting or the current mode
            // asks for it.
            if (isVisible)
            {
                if (ReflectorSettings.DisplayFullscreen || IsFullScreen == true)
                    SetFullScreen(true);
            }
        }

        private void SetEnableReflectorRemoteBroadcast(bool enable)
        {
            ServerWrapper.SetEnableReflectorRemoteBroadcast(enable);
        }

        private void SetEnableReflectorStudentBroadcast(bool enable)
        {
            ServerWrapper.SetEnableReflectorStudentBroadcast(enable);
        }

        /// <summary>
        /// Records the requested mode and toggles the full-screen image first. The window change
        /// itself waits until there is something to show.
        /// </summary>
        internal void SetFullScreen(bool isFullScreen)
        {
            IsFullScreen = isFullScreen;

            if (IsFullScreen)
            {
                FullScreenImage.Visibility = Visibility.Visible;
            }
            else
            {
                FullScreenImage.Visibility = Visibility.Hidden;
            }

            if (IsFullScreen)
            {
                // Entering full screen with no connected devices only records the flag;
                // SetFullScreenIsOpen is not called.
                if (ConnectedDevices == null || ConnectedDevices.Count < 1)
                {
                    return;
                }
            }

            bool shouldChangeFullScreenMode = true;

            // Entering also needs at least one visible device, for example three connected but all
            // hidden leaves the screen unchanged. Leaving full screen always proceeds.
            if (isFullScreen)
            {
                shouldChangeFullScreenMode = false;

                foreach (Device device in ConnectedDevices.Values)
                {
                    if (device.ClientIsVisible)
                    {
                        shouldChangeFullScreenMode = true;
                        break;
                    }
                }
            }

            if (shouldChangeFullScreenMode)
            {
                SetFullScreenIsOpen(IsFullScreen);
            }
        }

        /// <summary>
        /// Opens or closes the full-screen presentation. It switches every open device window's
        /// scaling, shows or closes the background window, then updates taskbar, window layout and
        /// mirroring info to match.
        /// </summary>
        private void SetFullScreenIsOpen(bool openFullScreen)
        {
            IsFullScreenOpen = openFullScreen;

            if (openFullScreen)
            {
                if (DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.Count > 0)
                {
                    foreach (DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values)
                    {
                        // Each device's current scaling is saved as an int so it can be restored
                        // on exit. This must run before the stretch below overwrites it.
                        deviceWindow.Device.PreFullScreenClientScaleMode = (int)deviceWindow.Device.Scaling;
                        deviceWindow.SetSelectedDeviceScaling(DeviceScaling.Scalings.StretchToFit, false);
                    }
                }

                // The background window is created once and reused for later full-screen sessions.
                if (FullScreenBackgroundWindowInstance == null)
                {
                    FullScreenBackgroundWindowInstance = new FullScreenBackgroundWindow();
                    FullScreenBackgroundWindowInstance.Closed += FullScreenBackgroundWindowInstance_Closed;
                }

                FullScreenBackgroundWindowInstance.Show();

                if (IsVisible)
                {
                    HideMenu();
                }
            }
            else
            {
                //First close the FullScreenBackgroundWindow, as closing the DeviceWindow(s)
                // causes the application to shutdown when this is the last window closing.

                if (FullScreenBackgroundWindowInstance != null)
                {
                    FullScreenBackgroundWindowInstance.Close();
                }

                if (DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.Count > 0)
                {
                    foreach (DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values)
                    {
                        // Restores the scaling saved on entry, cast back to the enum.
                        deviceWindow.SetSelectedDeviceScaling((DeviceScaling.Scalings)deviceWindow.Device.PreFullScreenClientScaleMode, false);
                    }
                }
            }

            // The taskbar is shown when leaving full screen and hidden when entering.
            RefreshTaskbarState(!openFullScreen);
            RedisplayDeviceWindows();
            UpdateDeviceWindowLayout(true);
            RefreshDittoMirroringConnectionInfoWindows();
        }

        /// <summary>
        /// The level is changed before logging, so the confirmation is written with the new level
        /// active. Any level other than Debug and Verbose is reported as Production.
        /// </summary>
        private void SetLoggingLevel(LogLevel logLevel)
        {
            Logger.SetLoggingLevel(logLevel);

            switch (logLevel)
            {
                case LogLevel.Debug:
                    Squirrels.Logger.D("[UX] [Settings] Logging level switched to Debug");
                    break;

                case LogLevel.Verbose:
                    Squirrels.Logger.V("[UX] [Settings] Logging level switched to Verbose");
                    break;

                default:
                    Squirrels.Logger.P("[UX] [Settings] Logging level switched to Production");
                    break;
            }
        }

        /// <summary>
        /// A null or empty password is ignored, so the server keeps its existing password.
        /// </summary>
        private void SetPassword(string password)
        {
            if (String.IsNullOrEmpty(password))
            {
                return;
            }

            ServerWrapper.SetPassword(password);
        }

        private void SetPasswordMode(RFServerWrapperPasswordMode rfPasswordMode)
        {
            // The enum type name is stripped from the value's text to keep the log line short.
            Logger.P("[UX] [SETTINGS] Setting password mode: " + rfPasswordMode.ToString().Replace("RFServerWrapperPasswordMode", ""));

            ServerWrapper.SetPasswordMode(rfPasswordMode);
        }

        /// <summary>
        /// The frame is stored on the device even when no window is open. An open window for that
        /// client index also applies it, and that window decides whether the server is told.
        /// </summary>
        private void SetSelectedDeviceFrame(Device device, DeviceFrame deviceFrame, bool shouldInformServer)
        {
            device.Frame = deviceFrame;

            if (DeviceWindow.OpenDeviceWindows.ContainsKey(device.ClientIndex))
            {
                DeviceWindow deviceWindow = DeviceWindow.OpenDeviceWindows[device.ClientIndex];

                deviceWindow.SetSelectedDeviceFrame(deviceFrame, shouldInformServer);
            }
        }

        /// <summary>
        /// Creates every dispatcher timer and wires its Tick handler. Only the display-size check,
        /// the command-line check and the optional debug timer start here. The others stay stopped
        /// until started elsewhere.
        /// </summary>
        private void SetTimers()
        {
            // Checks display sizes every 5 seconds.
            CheckDisplaySizesTimer = new System.Windows.Threading.DispatcherTimer();
            CheckDisplaySizesTimer.Interval = new TimeSpan(0, 0, 5);
            CheckDisplaySizesTimer.Tick += CheckDisplaySizesTimer_Tick;
            CheckDisplaySizesTimer.Start();

            // Polls for command-line arguments every 250 ms.
            CheckPassedCommandLineArgsTimer = new System.Windows.Threading.DispatcherTimer();
            CheckPassedCommandLineArgsTimer.Interval = new TimeSpan(0, 0, 0, 0, 250);
            CheckPassedCommandLineArgsTimer.Tick += CheckPassedCommandLineArgsTimer_Tick;
            CheckPassedCommandLineArgsTimer.Start();

            // The next timers have intervals of 1 s, 2 s and 3 s but are not started here.
            RefreshRenderersTimer = new System.Windows.Threading.DispatcherTimer();
            RefreshRenderersTimer.Interval = new TimeSpan(0, 0, 1);
            RefreshRenderersTimer.Tick += RefreshRenderersTimer_Tick;

            RestartBroadcastTimer = new System.Windows.Threading.DispatcherTimer();
            RestartBroadcastTimer.Interval = new TimeSpan(0, 0, 2);
            RestartBroadcastTimer.Tick += RestartBroadcastTimer_Tick;

            CloseHangTimer = new System.Windows.Threading.DispatcherTimer();
            CloseHangTimer.Interval = new TimeSpan(0, 0, 3);
            CloseHangTimer.Tick += CloseHangTimer_Tick;

            // Without the classic renderer this timer is never created and stays null.
            if (App.UseClassicRenderer)
            {
                UpdateRenderersTimer = new System.Windows.Threading.DispatcherTimer();
                UpdateRenderersTimer.Interval = new TimeSpan(0, 0, 1);
                UpdateRenderersTimer.Tick += UpdateRenderersTimer_Tick;
            }

            // 75 ms interval for layout updates; not started here.
            UpdateDeviceWindowLayoutTimer = new System.Windows.Threading.DispatcherTimer();
            UpdateDeviceWindowLayoutTimer.Interval = new TimeSpan(0, 0, 0, 0, 75);
            UpdateDeviceWindowLayoutTimer.Tick += UpdateDeviceWindowLayoutTimer_Tick;

            bool enableDebugTimer = ReflectorConfigSettings.EnableDebugTimer;
            if (enableDebugTimer == true)
            {
                Logger.P("Enable debug timer");
                // The setting is in seconds; NaN falls back to CONTEXTMENUTASKBARSPACING.
                double debugTimerInterval = ReflectorConfigSettings.DebugTimerInterval;
                if (Double.IsNaN(debugTimerInterval))
                    debugTimerInterval = CONTEXTMENUTASKBARSPACING;

                DebugTimer = new System.Windows.Threading.DispatcherTimer();
                // Seconds are converted to whole milliseconds with truncation, for example 1.2345
                // becomes 1234 ms and 0.5 becomes 500 ms.
                DebugTimer.Interval = new TimeSpan(0, 0, 0, 0, (int)(debugTimerInterval * 1000));
                DebugTimer.Tick += DebugTimer_Tick;
                DebugTimer.Start();
            }
        }

        internal void SettingsDidChange()
        {
            SettingsDidChange(true);
        }

        internal void SetVoiceOverVolume(double volume)
        {
            ServerWrapper.SetVoiceOverVolume(volume);
        }

        /// <summary>
        /// Reuses one intro window. The owner is set only when the window is created while the main
        /// window is visible.
        /// </summary>
        private void ShowClassHubIntroWindow()
        {
            if (ClassHubIntroWindowInstance == null)
            {
                ClassHubIntroWindowInstance = new ClassHubIntroWindow();
                if (IsVisible)
                {
                    ClassHubIntroWindowInstance.Owner = this;
                }
                ClassHubIntroWindowInstance.Closed += ClassHubIntroWindowInstance_Closed;
            }

            ClassHubIntroWindowInstance.Show();
            ClassHubIntroWindowInstance.Activate();
        }

        /// <summary>
        /// Does nothing when the device has no open window.
        /// </summary>
        private void ShowFrame(Device device, bool showFrame, bool sendUpdateToServer)
        {
            if (DeviceWindow.OpenDeviceWindows.ContainsKey(device.ClientIndex))
            {
                DeviceWindow deviceWindow = DeviceWindow.OpenDeviceWindows[device.ClientIndex];
                deviceWindow.ExecuteShowFrameCommand(showFrame, sendUpdateToServer);
            }
        }

        /// <summary>
        /// The menu is built again on every open, attached to the source selection button, and
        /// opened right away.
        /// </summary>
        private void ShowHeaderAudioButtonContextMenu()
        {
            if(HeaderAudioButton.ContextMenu != null)
            {
                HeaderAudioButton.ContextMenu = null;
            }
            ContextMenu contextMenu = GenerateHeaderAudioContextMenu(AudioMenuItem_Click, VoiceOverVolumeSlider_ValueChanged);
            HeaderAudioSourceSelectionButton.ContextMenu = contextMenu;
            HeaderAudioSourceSelectionButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Builds a fresh webcam menu each time. It holds a separator, then one checkable item per
        /// webcam, checked when that webcam is selected. Tag carries the device object to
        /// WebcamMenuItem_Click. With no webcams the menu is empty but still opens.
        /// </summary>
        private void ShowHeaderWebcamButtonContextMenu()
        {
            if (HeaderWebcamButton.ContextMenu != null)
            {
                HeaderWebcamButton.ContextMenu = null;
            }
            ContextMenu contextMenu = new ContextMenu();
            List<RFWinWebcamDevice> webcamDevices = GetWebcamDevices();
            if(webcamDevices != null && webcamDevices.Count > 0)
            {
                contextMenu.Items.Add(new Separator());
                foreach (RFWinWebcamDevice webcamDevice in webcamDevices)
                {
                    MenuItem menuWebcamItem = new MenuItem();
                    menuWebcamItem.IsCheckable = true;
                    menuWebcamItem.IsChecked = webcamDevice.IsSelected;
                    menuWebcamItem.Header = webcamDevice.Name;
                    menuWebcamItem.Tag = webcamDevice;
                    menuWebcamItem.Click += WebcamMenuItem_Click;
                    contextMenu.Items.Add(menuWebcamItem);
                }
            }
            HeaderWebcamSelectionButton.ContextMenu = contextMenu;
            HeaderWebcamSelectionButton.ContextMenu.IsOpen = true;
        }

        private void ShowHelp()
        {
            Process.Start(App.GetHelpUrl());
        }

        /// <summary>
        /// The destination type is used only when the window is first created. A window that is
        /// already open is reused with its earlier type.
        /// </summary>
        private void ShowLiveStreamSetupWindow(LiveStreamData.LiveStreamDestinationTypes streamDestinationType)
        {
            Logger.P("Live stream (" + streamDestinationType.ToString() + ") window opened");
            if (LiveStreamSetupWindowInstance == null)
            {
                LiveStreamSetupWindowInstance = new LiveStreamSetupWindow(streamDestinationType);
                LiveStreamSetupWindowInstance.Closed += LiveStreamSetupWindowInstance_Closed;
            }

            // The owner is attached on every call while the main window is visible, unlike the
            // intro window.
            if (IsVisible)
            {
                LiveStreamSetupWindowInstance.Owner = this;
            }

            LiveStreamSetupWindowInstance.Show();
            LiveStreamSetupWindowInstance.Activate();
        }

        internal void ShowMenu()
        {
            ShowMenu(false);
        }

        /// <summary>
        /// Shows the main window, either activated or minimized. It exits without doing anything
        /// while the app is closing.
        /// </summary>
        internal void ShowMenu(bool keepMinimized)
        {
            if (IsReflectorClosing)
                return;

            // AbortShowWindow cancels one show request and is then cleared, so the next call goes
            // through.
            if (AbortShowWindow)
            {
                Logger.P("[UX] [MNWND] Aborted showing main window");

                AbortShowWindow = false;
                return;
            }

            Logger.P("[UX] [MNWND] Main window opened");

            UpdateQuickConnectCode();

            Visibility = Visibility.Visible;

            RefreshConnectedDevicesList();

            try
            {
                //Needs this to show
                Show();

                // The window state is set after Show, which is needed before the window can be
                // minimized or restored.
                if (keepMinimized)
                {
                    WindowState = WindowState.Minimized;
                }
                else
                {
                    Activate();
                    WindowState = WindowState.Normal;
                }
            }
            catch (Exception ex)
            {
                Logger.P("Unable to show main window.  Exception: " + ex.Message);
                // Returning here skips the Topmost update and the IsWindowShowing flag.
                return;
            }

            Topmost = ReflectorSettings.AlwaysOnTop;

            // A minimized show does not count as the window showing.
            if (keepMinimized == false)
            {
                IsWindowShowing = true;
            }
        }

        /// <summary>
        /// Reuses one Preferences window and brings it to the front. The owner is set when the main
        /// window is visible.
        /// </summary>
        private void ShowPreferencesWindow()
        {
            Logger.P("[UX] [PREFS] Opening Preferences window.");

            if (PreferencesWindowInstance == null)
            {
                PreferencesWindowInstance = new PreferencesWindow();
                PreferencesWindowInstance.Closed += PreferencesWindowInstance_Closed;
            }

            if (IsVisible)
            {
                PreferencesWindowInstance.Owner = this;
            }

            PreferencesWindowInstance.Show();
            PreferencesWindowInstance.Activate();
        }

        /// <summary>
        /// All pending approvals share a single prompt window; later devices are added to the open
        /// one.
        /// </summary>
        private void ShowPromptToApproveWindow(Device device)
        {
            if (device == null)
                return;

            Logger.P("[UX] [APRVPRMT] Prompting user to approve device " + device.Name);

            // Set before the prompt opens, so the device's window waits for a pixel buffer.
            device.WindowShouldWaitForPixelBuffer = true;

            if (DevicePromptWindowInstance == null)
            {
                DevicePromptWindowInstance = new DevicePromptWindow(device);

                if (IsVisible)
                {
                    DevicePromptWindowInstance.Owner = this;
                }

                DevicePromptWindowInstance.Closed += DevicePromptWindowInstance_Closed;
            }
            else
            {
                DevicePromptWindowInstance.AddDevice(device);
            }

            DevicePromptWindowInstance.Show();
            DevicePromptWindowInstance.Activate();
        }

        /// <summary>
        /// Any existing pairing window is closed first, so only one exists at a time. A null device
        /// name is ignored.
        /// </summary>
        private void ShowRemotePairingWindow(string device, int deviceId)
        {
            if (device == null)
            {
                return;
            }

            CloseRemotePairingWindow();

            device = SquirrelsConversion.ConvertSpecialChars(device);

            RemotePairingWindowInstance = new RemotePairingWindow(device, deviceId);
            if (IsVisible)
            {
                RemotePairingWindowInstance.Owner = this;
            }

            RemotePairingWindowInstance.Show();
        }

        /// <summary>
        /// Opens the frame menu for the device with this client index on the given button. Nothing
        /// opens if the index is not connected or no frame items are generated.
        /// </summary>
        private void ShowSelectFrameContextMenu(int index, Button button)
        {
            ContextMenu contextMenu = new ContextMenu();

            Device device = null;

            if (ConnectedDevices.ContainsKey(index))
            {
                device = ConnectedDevices[index];
            }

            if (device == null)
            {
                return;
            }

            List<MenuItem> menuItems = GenerateFrameSelectionContextMenu(device, DeviceFrameMenuItem_Click, NoFrameMenuItem_Click);

            if (menuItems == null || menuItems.Count < 1)
            {
                return;
            }

            foreach (MenuItem menuItem in menuItems)
            {
                contextMenu.Items.Add(menuItem);
            }

            button.ContextMenu = contextMenu;
            button.ContextMenu.IsOpen = true;

            Logger.P("Showing device (" + device.Name + ") frame selection menu");
        }

        /// <summary>
        /// Opens the settings menu only if it is closed; an open menu is left as is.
        /// </summary>
        private void ShowSettingsButtonContextMenu()
        {
            if (SettingsButton.ContextMenu.IsOpen == false)
            {
                SettingsButton.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Reuses one trial window; when asked, it switches to license-key entry before being
        /// shown.
        /// </summary>
        private void ShowTrialWindow(bool showEnterLicense)
        {
            if (TrialWindowInstance == null)
            {
                TrialWindowInstance = new TrialWindow();
                TrialWindowInstance.Closed += TrialWindowInstance_Closed;
            }

            if (showEnterLicense)
            {
                TrialWindowInstance.ShowEnterLicenseKey(true);
            }

            TrialWindowInstance.Show();
            TrialWindowInstance.Activate();
        }

        /// <summary>
        /// Takes a fresh snapshot of operational status per network interface id for valid
        /// broadcast interfaces. The dictionary is replaced on every call. It stays empty when no
        /// network is available.
        /// </summary>
        private void StoreStateOfBroadcastNetworkInterfaces()
        {
            BroadcastNetworkInterfaceStates = new Dictionary<string, OperationalStatus>();

            if (NetworkInterface.GetIsNetworkAvailable())
            {
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    if (CheckIfValidBroadcastInterface(networkInterface))
                    {
                        //Store the current state in our dictionary
                        if (BroadcastNetworkInterfaceStates.ContainsKey(networkInterface.Id))
                        {
                            //Not sure if this will ever happen, but just remove the previous instance of the key
                            // to be safe.
                            BroadcastNetworkInterfaceStates.Remove(networkInterface.Id);
                        }

                        // When an id appears twice, the entry removed above lets the later
                        // interface's status be kept.
                        BroadcastNetworkInterfaceStates.Add(networkInterface.Id, networkInterface.OperationalStatus);
                    }
                }
            }
        }

        #endregion
    }
}
