/*
 * Runs the main window's startup work and manages the windows shown for connected devices. Saved
 * settings are applied to the audio, webcam, voice-over and network controls, and the server
 * thread is started once, after an optional settings-import prompt. Follow-up UI work is queued on
 * the dispatcher at background priority. Open device windows live in the shared map
 * DeviceWindow.OpenDeviceWindows, keyed by client index, and the create, redisplay, renderer-fix
 * and debug paths all read that map. Context menus and the student and director indicators are
 * rebuilt from the current license and server state each time their methods run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Win32;
using Reflector;
using RFServerWrapper;
using Squirrels;
using SquirrelsWPFControls;
using SquirrelsWPFObjects;
using SquirrelsWPFUpdater;

namespace Reflector
{
    public partial class MainWindow : Window, IRFServerWrapperCallback, ISQLicenseValidationCallback
    {
        #region Methods

        /// <summary>
        /// Copies persisted preferences into the live UI and server state, loading the settings
        /// first if nothing has loaded them yet. Device matching is case-insensitive and stops at
        /// the first match. If no device matches the saved id, nothing is selected and the existing
        /// IsSelected flags are left as they were.
        /// </summary>
        private void CheckSavedSettings()
        {
            // Load if not already loaded
            if (!SquirrelsSettings.SettingsLoaded)
            {
                ReflectorSettings.LoadSettings();
            }

            // The flag stays raised across every setter call below and is cleared only at the end
            // of the method, so those calls run while it is true.
            InProcessOfManuallySettingValue = true;

            // A saved level of Nothing leaves the current logging level unchanged rather than
            // applying it.
            if (ReflectorSettings.LoggingLevel != Squirrels.LogLevel.Nothing)
            {
                SetLoggingLevel(ReflectorSettings.LoggingLevel);
            }

            String recordSettingDevice = ReflectorSettings.LastRecordingInputDevice;

            List<RFWinAudioInputDevice> availableInputDevices = GetAudioInputDevices();

            // first deselect all
            if (recordSettingDevice == "[NULL]")
            {
                foreach (RFWinAudioInputDevice inputDevice in availableInputDevices)
                {
                    inputDevice.IsSelected = false;
                }

                SetSelectedAudioSource(null);
            }
            else
            {
                // For example, a saved id "ABC" matches a device whose Id is "abc". That device is
                // flagged and becomes the source, and the loop ends.
                foreach (RFWinAudioInputDevice inputDevice in availableInputDevices)
                {
                    String deviceId = inputDevice.Id;
                    bool deviceMatchesSetting = String.Equals(deviceId, recordSettingDevice, StringComparison.OrdinalIgnoreCase);
                    if (deviceMatchesSetting)
                    {
                        inputDevice.IsSelected = true;
                        SetSelectedAudioSource(inputDevice);
                        break;
                    }
                }
            }

            String recordSettingWebcam = ReflectorSettings.LastWebcamDevice;
            List<RFWinWebcamDevice> availableWebcams = GetWebcamDevices();
            // deselect all
            if (recordSettingWebcam == "[NULL]")
            {
                foreach (RFWinWebcamDevice webcam in availableWebcams)
                {
                    webcam.IsSelected = false;
                }
            }
            else
            {
                foreach (RFWinWebcamDevice webcam in availableWebcams)
                {
                    String deviceId = webcam.Id;
                    bool deviceMatchesSetting = String.Equals(deviceId, recordSettingWebcam, StringComparison.OrdinalIgnoreCase);
                    if (deviceMatchesSetting)
                    {
                        webcam.IsSelected = true;
                        SetSelectedWebcamSource(webcam);
                        break;
                    }
                }
            }

            SetVoiceOverVolume(ReflectorSettings.VoiceOverVolume);

            // Update the network setings
            if (ReflectorSettings.UseSpecificNetworkInterfaces)
            {
                // Rebuilds the enabled and preferred id lists from the flags currently on each
                // interface and saves them back. An interface can appear in both lists. With no
                // interfaces known, nothing is saved.
                if (NetworkInterfaces != null && NetworkInterfaces.Count > 0)
                {
                    List<String> enabledInterfaceIds = new List<string>();
                    List<String> idsToBeMadePreferred = new List<string>();

                    foreach (RFNetworkInterface networkInterface in NetworkInterfaces.Values)
                    {
                        if (networkInterface.IsEnabled)
                        {
                            enabledInterfaceIds.Add(networkInterface.Id);
                        }
                        if (networkInterface.IsPreferred)
                        {
                            idsToBeMadePreferred.Add(networkInterface.Id);
                        }
                    }

                    SaveNetworkInterfaces(enabledInterfaceIds, idsToBeMadePreferred);
                }
            }

            InProcessOfManuallySettingValue = false;
        }

        /// <summary>
        /// Any stored browser mode other than Ie11FallbackMode, including an unset default, is
        /// overwritten with Ie11FallbackMode. After this runs, the registry always holds that
        /// value.
        /// </summary>
        private void CheckWebViewBrowserCompatibility()
        {
            SquirrelsWebBrowserUtility.WebViewBrowserVersions registryVersion = ReflectorRegistrySettings.WebViewBrowserVersion;
            bool needsReset = false;
            switch (registryVersion)
            {
                case SquirrelsWebBrowserUtility.WebViewBrowserVersions.Ie11FallbackMode:
                    break;
                default:
                    needsReset = true;
                    break;
            }

            if (needsReset)
            {
                registryVersion = SquirrelsWebBrowserUtility.WebViewBrowserVersions.Ie11FallbackMode;
                ReflectorRegistrySettings.StoreWebViewBrowserVersion(registryVersion);
            }
        }

        /// <summary>
        /// Erases information about devices we remember, so they will always be prompted for.
        /// </summary>
        internal void ClearDeviceCache()
        {
            ReflectorSettings.ClearRememberedDevices();

            // Besides clearing the stored list, resets each connected device to NotYetPrompted and
            // not remembered, so live devices are also prompted again.
            if (ConnectedDevices != null && ConnectedDevices.Count > 0)
            {
                foreach (Device device in ConnectedDevices.Values)
                {
                    device.PromptResult = Device.PromptResults.NotYetPrompted;
                    device.IsPromptResultRemembered = false;
                }
            }
        }

        void CloseRemotePairingWindow()
        {
            // Nulling the field after Close lets the next call, or a check elsewhere, see that no
            // pairing window is open.
            if (RemotePairingWindowInstance != null)
            {
                RemotePairingWindowInstance.Close();
                RemotePairingWindowInstance = null;
            }
        }

        /// <summary>
        /// Orders pre-cache entries by ascending "id". Every dictionary must contain that key, or
        /// the indexer throws during the sort.
        /// </summary>
        private int ComparePreCacheStatus(Dictionary<String, int> lhs, Dictionary<String, int> rhs)
        {
            return lhs["id"].CompareTo(rhs["id"]);
        }

        /// <summary>
        /// Shows a new window the first time a mirroring or streaming device is seen, and refreshes
        /// the existing window on later calls. Devices in any other state, audio remote-control
        /// devices and input devices are ignored. The existing window is found by the device's
        /// ClientIndex.
        /// </summary>
        private void CreateOrUpdateDeviceWindow(Device device)
        {
            // only care about devices actively mirroring or streaming
            if (device.DeviceState != Device.DeviceStates.Mirroring && device.DeviceState != Device.DeviceStates.StreamingVideo)
            {
                return;
            }

            // let's not show anything for audio devices yet
            if (device.ClientConnectionDeviceType == RFServerWrapper.RFServerWrapperClientConnectionDeviceType.IPhoneAudioRemoteControl)
            {
                return;
            }
            if (device.ClientConnectionDeviceType == RFServerWrapper.RFWinClientDeviceTypes.RFWinClientDeviceTypeInputDevice) return;

            // see if device window is already open
            bool deviceWindowIsOpen = false;
            // A window counts as open only when the shared map exists and contains this client
            // index.
            if (DeviceWindow.OpenDeviceWindows == null)
            {
                deviceWindowIsOpen = false;
            }
            else if (!DeviceWindow.OpenDeviceWindows.ContainsKey(device.ClientIndex))
            {
                deviceWindowIsOpen = false;
            }
            else
            {
                deviceWindowIsOpen = true;
            }

            // now create, or if it's already open, update
            DeviceWindow deviceWindow = null;
            if (!deviceWindowIsOpen)
            {
                // create
                deviceWindow = new DeviceWindow(device);

                // register to stop blocking of application closure
                deviceWindow.Closed += DeviceWindow_Closed;

                // A device approved as hidden, or a global setting of hidden on connection, gets a
                // window that is never shown. The early return also skips UpdateDimmer and the
                // fullscreen reapply below.
                if (device.PromptResult == Device.PromptResults.ApprovedAndHidden || ReflectorSettings.OnConnection == RFServerWrapper.RFServerWrapperDeviceStartupVisibility.Hidden)
                {
                    // hide device
                    SetDeviceVisibility(deviceWindow.Device, false);
                    return;
                }
                else
                {
                    // show device
                    // Windows that must wait for a pixel buffer are created but left hidden until
                    // a mirroring or video frame exists. A later call shows them through the
                    // IsLoaded branch below.
                    if (device.WindowShouldWaitForPixelBuffer)
                    {
                        if (device.ClientHasMirroringPixelBuffer || device.ClientHasVideoPixelBuffer)
                        {
                            deviceWindow.Show();
                            deviceWindow.FadeIn();
                        }
                    }
                    else
                    {
                        deviceWindow.Show();

                        // The classic renderer needs an explicit render request so the new window
                        // gets a frame. The mirroring path is used for Mirroring and the video
                        // path for StreamingVideo.
                        if (App.UseClassicRenderer)
                        {
                            if (device.DeviceState == Device.DeviceStates.Mirroring)
                            {
                                RendererMirroringRequestRender(device.Client);
                            }
                            else
                            {
                                RendererVideoRequestRender(device.Client);
                            }
                        }

                        deviceWindow.FadeIn();
                    }
                }
            }
            else
            {
                // get the existing device window
                deviceWindow = DeviceWindow.OpenDeviceWindows[device.ClientIndex];

                // if the orientation drifts, which can sometimes happen on iPads, let's ensure the windows aspect
                // ratio stays the same
                if (deviceWindow.SelectedOrientation != device.ClientOrientation)
                {
                    deviceWindow.SetOrientation(device.ClientOrientation, null);
                }

                // update it

                if (!deviceWindow.IsLoaded && device.WindowShouldWaitForPixelBuffer && device.ClientIsVisible)
                {
                    if (device.ClientHasMirroringPixelBuffer || device.ClientHasVideoPixelBuffer)
                    {
                        deviceWindow.Show();
                        deviceWindow.FadeIn();
                    }
                }
                else if (App.UseClassicRenderer == true)
                {
                    if (device.DeviceState == Device.DeviceStates.Mirroring)
                    {
                        RendererMirroringRequestRender(device.Client);
                    }
                    else
                    {
                        RendererVideoRequestRender(device.Client);
                    }
                }

                // update choice of frame
                if (deviceWindow.IsFrameShown && device.Frame != null)
                {
                    // make sure we don't have the same frame
                    if (deviceWindow.SelectedDeviceFrame == null || deviceWindow.SelectedDeviceFrame.Equals(device.Frame) == false)
                    {
                        deviceWindow.SetSelectedDeviceFrame(device.Frame, true);
                    }
                }

                // SwitchForFrameLessContent is a one-shot request. True hides the frame and
                // records whether it was shown. False restores it only if it was shown before the
                // switch. The value is reset to null after handling so it acts once.
                if (device.SwitchForFrameLessContent != null)
                {
                    if (device.SwitchForFrameLessContent == true)
                    {
                        deviceWindow.WasFrameShownBefore = deviceWindow.IsFrameShown;
                        if (deviceWindow.IsFrameShown == true)
                        {
                            deviceWindow.ShowFrame(false, true);
                        }
                    }
                    else if (deviceWindow.WasFrameShownBefore == true)
                    {
                        deviceWindow.WasFrameShownBefore = null;
                        deviceWindow.ShowFrame(true, true);
                    }
                    device.SwitchForFrameLessContent = null;
                }

                // SetBounds runs on every update of an existing window, after any orientation or
                // frame change above.
                deviceWindow.SetBounds();
            }

            // Both new and updated windows reach this point, except new windows that were hidden.
            UpdateDimmer(false);

            // if full screen, need to set it up agan
            // Fullscreen is reapplied after the new window has been shown, so the connection
            // window's fullscreen mode still covers it.
            if (ReflectorSettings.DisplayFullscreen || IsFullScreen || ((DittoMainWindowInstance != null) && (DittoMainWindowInstance.GetDittoConnectionWindowIsFullscreen() == true)))
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate { SetFullScreen(true); });
            }
        }

        /// <summary>
        /// Builds a new context menu on each call and assigns it to the settings button, replacing
        /// any earlier one. Debug items come first when the config enables them, then fullscreen
        /// items when the connection window exists, then the standard items.
        /// </summary>
        private void CreateMainContextMenu()
        {
            MainContextMenu = new ContextMenu();

            if (ReflectorConfigSettings.ShowDebugMenuOptions)
            {
                Logger.P("Showing debug menu options");

                // add menu item for remove registration
                MenuItem removeLicenseExtraMenu = new MenuItem();
                removeLicenseExtraMenu.Header = "Remove License";
                removeLicenseExtraMenu.Click += RemoveLicense_Click;
                MainContextMenu.Items.Add(removeLicenseExtraMenu);

                // add menu item for clear YouTube auth
                MenuItem clearYouTubeAuthExtraMenu = new MenuItem();
                clearYouTubeAuthExtraMenu.Header = "Clear YouTube Auth";
                clearYouTubeAuthExtraMenu.Click += ClearYouTubeAuth_Click;
                MainContextMenu.Items.Add(clearYouTubeAuthExtraMenu);

                MenuItem clearPairingMenuItem = new MenuItem();
                clearPairingMenuItem.Header = "Clear Pairing";
                clearPairingMenuItem.Click += new RoutedEventHandler(ClearPairing_Click);
                MainContextMenu.Items.Add(clearPairingMenuItem);

                // add menu item for check processes
                MenuItem checkProcessesExtraMenu = new MenuItem();
                checkProcessesExtraMenu.Header = "Check Processes";
                checkProcessesExtraMenu.Click += CheckProcesses_Click;
                MainContextMenu.Items.Add(checkProcessesExtraMenu);
                
                // add spacer
                MainContextMenu.Items.Add(new Separator());
            }

            if (DittoMainWindowInstance != null)
            {
                // Only the item that matches the connection window's current fullscreen state is
                // added, so the menu has to be rebuilt after that state changes.
                if (DittoMainWindowInstance.IsFullscreen == true)
                {
                    MenuItem fullscreenExitMenuItem = new MenuItem();
                    fullscreenExitMenuItem.Header = "Exit Fullscreen";
                    fullscreenExitMenuItem.Click += new RoutedEventHandler(ExitFullscreenMenuItem_Click);
                    MainContextMenu.Items.Add(fullscreenExitMenuItem);
                }
                else
                {
                    MenuItem fullscreenMenuItem = new MenuItem();
                    fullscreenMenuItem.Header = "Enter Fullscreen";
                    fullscreenMenuItem.Click += new RoutedEventHandler(EnterFullscreenMenuItem_Click);
                    MainContextMenu.Items.Add(fullscreenMenuItem);
                }
                MainContextMenu.Items.Add(new Separator());
            }

            // add "preferences" menu item
            MenuItem settingsMenu = new MenuItem();
            settingsMenu.Header = Reflector.Properties.Resources.Preferences + "...";
            settingsMenu.Click += ShowPreferencesMenuItem_Click;
            MainContextMenu.Items.Add(settingsMenu);

            // add "check for update" menu item
            MenuItem checkForUpdateMenu = new MenuItem();
            checkForUpdateMenu.Header = Reflector.Properties.Resources.CheckForUpdates + "...";
            checkForUpdateMenu.Click += CheckForUpdatesMenuItem_Click;
            MainContextMenu.Items.Add(checkForUpdateMenu);

            // add "about" menu item
            MenuItem aboutMenu = new MenuItem();
            // "%@" in the localized string is a placeholder, and it is replaced with the
            // application name.
            aboutMenu.Header = Reflector.Properties.Resources.AboutReflector.Replace("%@", App.APPNAME) + "...";
            aboutMenu.Click += AboutMenuItem_Click;
            MainContextMenu.Items.Add(aboutMenu);

            // add "help" menu item
            MenuItem helpMenu = new MenuItem();
            helpMenu.Header = Reflector.Properties.Resources.HelpAndSupport;
            helpMenu.Click += HelpMenuItem_Click;
            MainContextMenu.Items.Add(helpMenu);

            // add "register" menu item
            bool? isRegistered = ReflectorLicense.CheckLicenseIsValid(ReflectorRegistrySettings.LicenseKey);
            if (!isRegistered.GetValueOrDefault() && isRegistered.HasValue)
            {
                MenuItem registerMenu = new MenuItem();
                registerMenu.Header = Reflector.Properties.Resources.Register;
                registerMenu.Click += EnterLicenseMenuItem_Click;
                MainContextMenu.Items.Add(registerMenu);
            }

            // add spacer
            MainContextMenu.Items.Add(new Separator());

            // add "exit" menu item
            MenuItem exitMenu = new MenuItem();
            exitMenu.Header = Reflector.Properties.Resources.QuitReflector.Replace("%@", App.APPNAME);
            exitMenu.Click += ExitMenuItem_Click;
            MainContextMenu.Items.Add(exitMenu);

            // set ContextMenu property
            SettingsButton.ContextMenu = MainContextMenu;
        }

        /// <summary>
        /// Builds the record and broadcast menu and attaches it to the record-mode viewbox. Each
        /// call creates a new menu.
        /// </summary>
        private void CreateRecordModeSelectionContextMenu()
        {
            ContextMenu captureContextMenu = new ContextMenu();

            // add "Record All" Item
            MenuItem recordAllMenu = new MenuItem();
            recordAllMenu.Header = "Record All";
            recordAllMenu.Click += RecordAllMenuItem_Click;
            captureContextMenu.Items.Add(recordAllMenu);

            // add "Broadcast" Item
            MenuItem liveStreamAllMenu = new MenuItem();
            liveStreamAllMenu.Header = Reflector.Properties.Resources.Broadcast;
            liveStreamAllMenu.Click += BroadcastAll_Click;
            captureContextMenu.Items.Add(liveStreamAllMenu);

            // set ContextMenu property
            RecordModeSelectionViewbox.ContextMenu = captureContextMenu;
        }

        public void DenyRemotePairing(int deviceId)
        {
            ServerWrapper.DenyRemotePairing(deviceId);
        }

        internal void DiscoverClassHub()
        {
            // Opens preferences first so that PreferencesWindowInstance exists before its tab is
            // selected.
            ShowPreferencesWindow();
            PreferencesWindowInstance.PreferencesTabControl.SelectedItem = PreferencesWindowInstance.ClassHubTabItem;
        }

        /// <summary>
        /// Switching SizeToContent to Width and then back to Manual makes each open window fit its
        /// width to its content once and then return to manual sizing. This assumes the shared map
        /// is not null.
        /// </summary>
        private void DoDebugStuff()
        {
            foreach (DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values)
            {
                deviceWindow.SizeToContent = SizeToContent.Width;
                deviceWindow.SizeToContent = SizeToContent.Manual;
            }
        }

        /// <summary>
        /// Starts the server thread and schedules the follow-up UI setup. Work passed to
        /// BeginInvoke runs after the current dispatcher work finishes, not inline.
        /// </summary>
        private void FinalizeStartup()
        {
            // Runs once; closing the trial window opened from the Register menu item calls it again.
            if (ServerThread != null)
            {
                return;
            }
            // The import prompt appears only when migration is possible and the key-value store
            // does not hold a parsable true for the declined flag. A missing or unparsable value
            // counts as not declined.
            if (ServerWrapper.CanMigrateFromRF2())
            {
                string keyValue = GetKVStoreValue("DeclinedRF2SettingsImport", true);
                bool hasDeclinedImport = false;
                if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyValue, out bool hasDeclinedImportVar))
                {
                    hasDeclinedImport = hasDeclinedImportVar;
                }

                if (hasDeclinedImport == false)
                {
                    ImportSettingsMessageWindow = new MessageWindow("You previously used Reflector 2 on this computer. Do you want to import your previous settings?", "Import Settings", "Import", "Start Fresh");
                    ImportSettingsMessageWindow.ShowDialog();
                    // Accepting migrates the settings, reloads them and applies them. Declining
                    // stores "true" so the prompt is not shown on later startups. Either way the
                    // settings are applied again just below.
                    if (ImportSettingsMessageWindow.DialogResult == true)
                    {
                        ServerWrapper.MigrateFromRF2();
                        ReflectorSettings.LoadSettings();
                        SettingsDidChange(false);
                    }
                    else
                    {
                        SetValueInKVStore("DeclinedRF2SettingsImport", "true", true, false);
                    }
                }
            }

            // go ahead and process the settings
            SettingsDidChange(false);

            // ServerThread is assigned before it starts. Because of the early return above, any
            // later call to this method does nothing.
            ServerThread = new System.Threading.Thread(StartupServerThread);
            ServerThread.Start();

            UpdateQuickConnectCode();

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate
            {
                // Only a main window with no parent window gets a taskbar entry.
                if (ParentWindow == null)
                {
                    ShowInTaskbar = true;
                }
            });

            // From here on, every network address change raises
            // NetworkChange_NetworkAddressChanged.
            NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);

            // handle the delayed functions
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)delegate
            {
                // if preferences set to show QuickConnect window, do so
                if (ReflectorSettings.ShowQuickConnectWindowOnStartup || ReflectorRegistrySettings.ShowQuickConnectAtStartup)
                {
                    ShowQuickConnectWindow();
                }

                // see if we should show the un-dismissable Class Hub Get Started window
                bool? licenseIsValid = ReflectorLicense.CheckLicenseIsValid(ReflectorRegistrySettings.LicenseKey);
                // The intro window needs all of the following: a definitely valid license, the
                // intro not hidden, and a stored registration date that parses. For example, a
                // date 20 days ago gives TotalDays of 20, which is at least 14, so the window is
                // shown; a date 3 days ago is not.
                if (licenseIsValid == true)
                {
                    if (ReflectorSettings.ClassHubHideIntroWindow == false)
                    {
                        string registrationDateString = GetKVStoreValue("RegistrationDate", true);
                        if (String.IsNullOrWhiteSpace(registrationDateString) == false)
                        {
                            DateTime? registrationDate = null;
                            if (SquirrelsWPFExtendedFunctionality.TryParseDateTime(registrationDateString, out registrationDate))
                            {
                                if (registrationDate != null && registrationDate.HasValue)
                                {
                                    TimeSpan timeSpan = DateTime.Now.Subtract(registrationDate.Value);
                                    if (timeSpan.TotalDays >= 14)
                                    {
                                        ShowClassHubIntroWindow();
                                    }
                                }
                            }
                        }
                    }
                }

                // The argument passed is the inverse of the open-menu-at-startup setting.
                this.ShowMenu(!ReflectorRegistrySettings.OpenMenuAtStartup);

                if (ReflectorRegistrySettings.OpenMenuAtStartup == true)
                {
                    // move to last known position
                    string lastPositionString = ServerWrapper.GetValueFromSQKVStore("MainWindowLastPosition", true);
                    // If the saved string does not parse to a position, the window keeps its
                    // default placement.
                    WindowPosition position = WindowPosition.ParseFromString(lastPositionString, ',');
                    if (position != null)
                    {
                        // for the purposes of defaults, also apply current width and height, which we know
                        // because the xaml File declares it
                        position.Width = this.Width;
                        position.Height = this.Height;

                        Logger.P(String.Concat("[UX] [MNWND] Applying saved position: ", position.ToString()));
                        bool appliedPosition = position.ApplyPositionToWindow(this);
                        if (appliedPosition == false)
                        {
                            Logger.E("[UX] [MNWND] Unable to apply saved position.");
                        }
                    }
                }

                // From now on, moves of the window are saved through SaveWindowPosition. Size
                // changes are not tracked.
                SquirrelsWPFWindowPositionTracker tracker =
                    SquirrelsWPFWindowPositionTracker.BeginTrackingWindowPosition(this, SaveWindowPosition);
                tracker.TrackSize = false;

                // enable decoded frame logging if configured
                if (ReflectorConfigSettings.EnableDecodedFrameLogging)
                {
                    Logger.V("[UX] Enabling decoded frame logging");
                    ServerWrapper.SetEnableDecodedFrameLogging(true);
                }
            });
        }

        /// <summary>
        /// Works only with the classic renderer and only when at least one device window is open.
        /// With updateRendererContext set, the context-update timer starts with an interval of 3
        /// seconds if an initial delay is asked for, or 1 second otherwise. Without it, the refresh
        /// counter is reset to 0 and the refresh timer starts.
        /// </summary>
        public void FixRenderers(bool updateRendererContext, bool includeInitialDelay)
        {
            // no op if we're using the new renderer
            if (App.UseClassicRenderer == false)
            {
                return;
            }

            if (DeviceWindow.OpenDeviceWindows == null || DeviceWindow.OpenDeviceWindows.Count < 1)
            {
                return;
            }

            Logger.V("Fixing renderers");

            if (updateRendererContext)
            {
                if (includeInitialDelay)
                {
                    UpdateRenderersTimer.Interval = new TimeSpan(0, 0, 3);
                }
                else
                {
                    UpdateRenderersTimer.Interval = new TimeSpan(0, 0, 1);
                }

                UpdateRenderersTimer.Start();
            }
            else
            {
                RefreshRenderersCount = 0;
                RefreshRenderersTimer.Start();
            }
        }

        /// <summary>
        /// Shuts down the application, ignoring any failure to do so.
        /// </summary>
        private void ForceAppShutdown()
        {
            try
            {
                Application.Current.Shutdown();
            }
            catch
            {
                // nop
            }
        }

        /// <summary>
        /// Looks up when the device was last recorded in DeviceLastConnectedTimes. The
        /// compatibility id is tried first, so a hit on it wins over the device id. The method
        /// returns false when neither id is present or neither is in the map, and
        /// lastDisconnectTime is then null.
        /// </summary>
        private bool GetDeviceLastDisconnectTime(Device device, out DateTime? lastDisconnectTime)
        {
            lastDisconnectTime = null;
            string compatibilityId, deviceId;
            device.GetPossibleIds(out compatibilityId, out deviceId);

            if (String.IsNullOrWhiteSpace(compatibilityId) == true && String.IsNullOrWhiteSpace(deviceId) == true)
            {
                // no ids
                return false;
            }

            if (String.IsNullOrWhiteSpace(compatibilityId) == false)
            {   
                if (DeviceLastConnectedTimes.ContainsKey(compatibilityId))
                {
                    lastDisconnectTime = DeviceLastConnectedTimes[compatibilityId];
                    return true;
                }
            }

            if (String.IsNullOrWhiteSpace(deviceId) == false)
            {
                if (DeviceLastConnectedTimes.ContainsKey(deviceId))
                {
                    lastDisconnectTime = DeviceLastConnectedTimes[deviceId];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves the host name and returns the last IPv4 address in the address list. It returns
        /// "?" if there is none. IPv6 addresses are skipped.
        /// </summary>
        public String GetIPAddress()
        {
            String ip = "?";
            System.Net.IPHostEntry host;
            host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            foreach (System.Net.IPAddress item in host.AddressList)
            {
                if (item.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    ip = item.ToString();
                }
            }
            return ip;
        }

        /// <summary>
        /// Fetches the status list from the server wrapper and sorts it in place by "id" before
        /// returning it.
        /// </summary>
        private List<Dictionary<string, int>> GetPreCacheStatus()
        {
            var preCacheStatus = ServerWrapper.GetPreCacheStatus();
            preCacheStatus.Sort(ComparePreCacheStatus);
            return preCacheStatus;
        }

        /// <summary>
        /// Copies stored data onto a newly connected device. Setting RememberedDataRecovered makes
        /// later calls return at once. The flag is set only when a stored match exists, so a device
        /// with no match is looked up again on each call.
        /// </summary>
        private void GetRememberedDeviceData(Device device)
        {
            if (device == null || device.RememberedDataRecovered)
            {
                return;
            }

            Device rememberedDevice = ReflectorSettings.GetRememberedDeviceWithCurrentDevice(device);
            if (rememberedDevice != null)
            {
                device.RememberedDataRecovered = true;
                device.IsPromptResultRemembered = rememberedDevice.IsPromptResultRemembered;
                device.PromptResult = rememberedDevice.PromptResult;

                if (rememberedDevice.Frame != null)
                {
                    // An Unknown category would never equal the stored frame's category. The
                    // client is therefore asked to re-detect its type before the comparison.
                    if (device.DeviceCategory == Device.DeviceCategories.Unknown && device.Client != null)
                    {
                        // try updating it
                        device.Client.UpdateClientDeviceType();
                        if (device.DeviceCategory == Device.DeviceCategories.Unknown)
                        {
                            Logger.E("[UX] [REMDVCS] Could not update device type, may not be able to select saved frame");
                        }
                    }
                    
                    // The remembered frame is applied only if it belongs to the same device
                    // category, so a frame for another kind of device is not used.
                    if (rememberedDevice.Frame.DeviceCategory == device.DeviceCategory)
                    {
                        Logger.P("[UX] [REMDVCS] Found remembered device frame.");
                        device.Frame = rememberedDevice.Frame;
                    }
                }

                // Windows desktop clients keep their current scaling; every other type takes the
                // stored value.
                if (device.ClientConnectionDeviceType != RFServerWrapperClientConnectionDeviceType.WindowsDesktop)
                {
                    device.Scaling = rememberedDevice.Scaling;
                }

                // NaN marks a position that was never stored. The window position is copied only
                // when both left and top are real numbers.
                if (double.IsNaN(rememberedDevice.RememberedDeviceWindowLeft) == false && double.IsNaN(rememberedDevice.RememberedDeviceWindowTop) == false)
                {
                    device.RememberedDeviceWindowLeft = rememberedDevice.RememberedDeviceWindowLeft;
                    device.RememberedDeviceWindowTop = rememberedDevice.RememberedDeviceWindowTop;
                }
            }
        }

        /// <summary>
        /// Minimizes the main window.
        /// </summary>
        void HideMenu()
        {
            HideMenu(false);
        }

        /// <summary>
        /// Minimizes the main window. Unless forced, nothing happens when the window is already hidden.
        /// </summary>
        void HideMenu(bool forceHide)
        {
            // Without force, a window whose Visibility is Hidden is left alone. A minimized window
            // still has Visibility set to Visible, so it is minimized again.
            if (!forceHide && this.Visibility == System.Windows.Visibility.Hidden)
            {
                return;
            }

            Logger.P("[UX] [MNWND] Hiding main window");
            try
            {
                this.WindowState = System.Windows.WindowState.Minimized;
            }
            catch (Exception ex)
            {
                Logger.E("[UX] [MNWND] ERROR: Unable to minimize main widnow.  Exception: " + ex.Message);
                // IsWindowShowing is cleared only after minimizing succeeds. On an exception it
                // keeps its previous value.
                return;
            }
            IsWindowShowing = false;
        }

        private void LogMachineSpecs()
        {
            string memory = SquirrelsWindowsEnvironment.Memory.ToString();
            string model = SquirrelsWindowsEnvironment.SystemManufacturer + " " + SquirrelsWindowsEnvironment.SystemModel;
            string cores = SquirrelsWindowsEnvironment.NumberOfProcessorCores.ToString();
            string speed = SquirrelsWindowsEnvironment.CpuSpeed.ToString();
            bool is64 = SquirrelsWindowsEnvironment.Is64BitOs;
            string procArch = SquirrelsWindowsEnvironment.CpuType.ToString();

            // Each empty value is logged as "[null]". The model line joins manufacturer and model
            // with a space, so it is never empty.
            Logger.P("[UX] [SPECS] CPU Type:    " + (String.IsNullOrEmpty(procArch) == true ? "[null]" : (procArch)));
            Logger.P("[UX] [SPECS] CPU Freq:    " + (String.IsNullOrEmpty(speed) == true ? "[null]" : speed));
            Logger.P("[UX] [SPECS] CPU Cores:   " + (String.IsNullOrEmpty(cores) == true ? "[null]" : cores));
            Logger.P("[UX] [SPECS] Memory:      " + (String.IsNullOrEmpty(memory) == true ? "[null]" : memory));
            Logger.P("[UX] [SPECS] Model:       " + (String.IsNullOrEmpty(model) == true ? "[null]" : model));
        }

        private void OpenSquirrelsSite()
        {
            System.Diagnostics.Process.Start(@"http://www.cyranor.com/");
        }

        private void PauseVideoForDevice(Device device)
        {
            // The server wrapper identifies the device by client index.
            ServerWrapper.PauseVideoForClient(device.ClientIndex);
        }

        private void PlayVideoForDevice(Device device)
        {
            ServerWrapper.PlayVideoForClient(device.ClientIndex);
        }

        void ReapplyWindowContext()
        {
            // Activate brings the main window forward, and Topmost keeps it above non-topmost
            // windows.
            Activate();
            this.Topmost = true;
        }

        /// <summary>
        /// Restores display of devices windows based on last settings saved to SquirrelsSettings. Aids recovering from full screen mode.
        /// </summary>
        public void RedisplayDeviceWindows()
        {
            // Only windows whose client is visible are re-shown or have their topmost setting
            // changed. The fullscreen button state is refreshed on every open window, hidden ones
            // included.
            if (DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.Count > 0)
            {
                foreach (DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values)
                {
                    if (deviceWindow.Device.ClientIsVisible)
                    {
                        // In fullscreen mode, own or on the connection window, each visible device
                        // window is forced topmost and shown so it stays above the fullscreen
                        // surface. Otherwise topmost follows the always-on-top preference.
                        if (IsFullScreen || ((DittoMainWindowInstance != null) && (DittoMainWindowInstance.GetDittoConnectionWindowIsFullscreen() == true)))
                        {
                            deviceWindow.Topmost = true;
                            deviceWindow.Show();
                            deviceWindow.FadeIn();
                            deviceWindow.Activate();
                        }
                        else
                        {
                            deviceWindow.Topmost = GetAlwaysOnTop();
                            deviceWindow.UpdateSettingsAlwaysOnTopButtonState();
                        }
                    }
                    deviceWindow.UpdateSettingsDisplayFullscreenButtonState();
                }
            }

            DittoMirroringConnectionInfoWindow.ReapplyTopmostOnDittoMirroringConnectionInfoWindows(false);
        }

        private void RefreshConnectedDevicesList()
        {
            // This guard makes a re-entrant call during a refresh return at once instead of
            // rebuilding the list twice.
            if (IsCurrentlyRefreshingConnectedDevicesList)
            {
                return;
            }

            IsCurrentlyRefreshingConnectedDevicesList = true;

            // A new snapshot collection is bound on each refresh, so the list box shows the
            // devices as they were at this moment. Later dictionary changes need another refresh.
            ObservableCollection<Device> devices = new ObservableCollection<Device>();
            foreach (Device device in ConnectedDevices.Values)
            {
                devices.Add(device);
            }

            ConnectedDeviceListBox.ItemsSource = devices;

            IsCurrentlyRefreshingConnectedDevicesList = false;
        }

        private void RefreshDirectorConnectedIndicator()
        {
            // The tooltip names the director only when one is connected and reports a non-null
            // name. Otherwise it shows the localized not-connected text.
            string directorName = Reflector.Properties.Resources.NotConnected;
            bool isDirectorConnected = ServerWrapper.IsDirectorConnected();
            if (isDirectorConnected)
            {
                string dirName = ServerWrapper.GetConnectedDirectorName();
                if (dirName != null)
                {
                    directorName = dirName;
                }
            }

            if (isDirectorConnected)
            {
                ReflectorDirectorConnectedViewbox.Visibility = Visibility.Visible;
            }
            else
            {
                ReflectorDirectorConnectedViewbox.Visibility = Visibility.Hidden;
            }

            string directorConnectedToolTipText = "Reflector Director: " + directorName;
            ReflectorDirectorConnectedViewbox.ToolTip = directorConnectedToolTipText;
        }

        /// <summary>
        /// Shows the indicator only when at least one student is connected, and puts a count in the
        /// tooltip. For example, 1 gives "1 Device Connected", 3 gives "3 Devices Connected", and 0
        /// gives the localized no-devices text.
        /// </summary>
        private void RefreshStudentConnectedIndicator()
        {
            // get number of connected students
            int studentCount = ServerWrapper.NumberOfStudentsConnected();

            // derive visibility state
            if (studentCount > 0)
            {
                ReflectorStudentConnectedViewbox.Visibility = Visibility.Visible;
            }
            else
            {
                ReflectorStudentConnectedViewbox.Visibility = Visibility.Hidden;
            }

            // derive tool tip
            string studentsConnectedText = Reflector.Properties.Resources.NoDevicesConnected;
            if (studentCount > 0)
            {
                if (studentCount == 1)
                {
                    studentsConnectedText = "1 Device Connected";
                }
                else
                {
                    studentsConnectedText = studentCount.ToString() + " Devices Connected";
                }
            }

            string studentConnectedToolTipText = "Reflector Student: " + studentsConnectedText;
            ReflectorStudentConnectedViewbox.ToolTip = studentConnectedToolTipText;
        }
        #endregion Methods
    }
}
