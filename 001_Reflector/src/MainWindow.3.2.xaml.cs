namespace Reflector
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;
    using RFServerWrapper;
    using SquirrelsWPFControls;
    using SquirrelsWPFObjects;
    using SquirrelsWPFUpdater;
    using Squirrels;
    using Color = System.Windows.Media.Color;
    using ContextMenu = System.Windows.Controls.ContextMenu;
    using Cursors = System.Windows.Input.Cursors;
    using Image = System.Windows.Controls.Image;
    using ListView = System.Windows.Controls.ListView;
    using MenuItem = System.Windows.Controls.MenuItem;
    using RadioButton = System.Windows.Controls.RadioButton;
    using TreeView = System.Windows.Controls.TreeView;
    using TreeViewItem = System.Windows.Controls.TreeViewItem;
    using Visibility = System.Windows.Visibility;
    using static SquirrelsWPFObjects.SquirrelsConversion;
    using static RFServerWrapper.RFServerWrapper;
    using ffme.win;
    using ffme.win.PropertiesEditor;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System.Windows.Forms;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using ReflectorNative;
    using Application = System.Windows.Application;
    using CheckBox = System.Windows.Controls.CheckBox;
    using MessageBox = System.Windows.MessageBox;
    using Point = System.Windows.Point;
    using SquirrelsWPFControls;
    using System.Windows.Threading;
    using Brushes = System.Windows.Media.Brushes;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IRFServerWrapperCallback
    {
        internal static bool RequestDittoGenerateRoomPairingCode()
        {
            Logger.V(TAG, "[UX] [DT] [PAIR] Requesting new room code");
            return ServerWrapper.RequestDittoGeneratePairingCode();
        }
        
        /// <summary>
        /// The full alert details are logged locally, but only the id, display result, intended
        /// time, screen state and notes are sent to the server.
        /// </summary>
        internal static bool ReportAlertDisplayStatus(String alertId, bool didAlertGetDisplayed, String intendedShowTimeInGMTEpoch, WinDTAlertDisplayScreenState screenState, String notes, String identifier, String title, WinDTAlertSeverity severity, String description, String instruction, String expirationTimeString)
        {
            LogAlertDisplayStatus(alertId, didAlertGetDisplayed, intendedShowTimeInGMTEpoch, screenState, notes, identifier, title, severity, description, instruction, expirationTimeString);
            return ServerWrapper.ReportAlertDisplayStatus(alertId, didAlertGetDisplayed, intendedShowTimeInGMTEpoch, screenState, notes);
        }

        internal static void SeekVideo(Device device, double time)
        {
            MainWindowInstance.SeekVideoForDevice(device, time);
        }

        internal static void SetOverridingPreGeneratedDeploymentCode(String code)
        {
            // Blank codes are ignored so that a stored override is never cleared by an empty
            // value.
            if (String.IsNullOrWhiteSpace(code))
            {
                return;
            }
            Logger.I(TAG, "[UX] [DT] [PAIR] [AUTOPAIR] Set overriding pre-generated deployment code");
            SquirrelsProgramData.StoreValueForKey(DITTOOVERRIDEREGDEPLOYCODE, code, false);
        }

        internal static void SetOverridingPreGeneratedPairingCode(String code)
        {
            if (String.IsNullOrWhiteSpace(code))
            {
                return;
            }
            Logger.I(TAG, "[UX] [DT] [PAIR] [AUTOPAIR] Set overriding pre-generated pairing code");
            SquirrelsProgramData.StoreValueForKey(DITTOOVERRIDEREGPAIRINGCODE, code, false);
        }

        /// <summary>
        /// Store a value in server's key value store
        /// </summary>
        /// <param name="key">Key</param>
        /// <param name="value">Value</param>
        /// <param name="useSecure">Use secure store if available</param>
        /// <param name="deferPersist">True if writing to disk should be deferred until convenient</param>
        internal static void SetValueInKVStore(String key, String value, bool useSecure, bool deferPersist)
        {
            // Validate
            if (String.IsNullOrEmpty(key))
            {
                return;
            }

            // Check
            if (ServerWrapper == null)
            {
                return;
            }

            // Protect DataState
            if (value == null)
            {
                // Null is stored as an empty string, because the server store is not given null.
                value = "";
            }

            // Set value
            ServerWrapper.SetValueInKVStore(key, value, useSecure, deferPersist);
        }

        internal static void ShowDittoHelp(Window ownerDittoWindow)
        {
            var helpDeskEmail = ServerWrapper.GetDittoHelpDeskEmail();
            var helpDeskPhone = ServerWrapper.GetDittoHelpDeskPhone();
            var helpDeskURL = ServerWrapper.GetDittoHelpDeskURL();
            var helpDeskText = ServerWrapper.GetDittoHelpText();
            
            // The fallback text is used only when the server supplies no help text. The fallback
            // address is used only inside that text, and only when no help desk email is set.
            if (String.IsNullOrWhiteSpace(helpDeskText))
            {
                if (String.IsNullOrWhiteSpace(helpDeskEmail))
                {
                    helpDeskEmail = "support@receiver.example";
                }

                helpDeskText =
                    $"If you’re experiencing issues with Ditto Receiver, please contact your account administrator or email {helpDeskEmail} for assistance.";
            }
            
            DittoHelpWindow helpWindow = new DittoHelpWindow(helpText:helpDeskText, helpDeskEmail:helpDeskEmail, helpDeskPhone:helpDeskPhone, helpDeskURL:helpDeskURL);
            helpWindow.Owner = ownerDittoWindow;
            helpWindow.ShowDialog();
        }

        internal static void SkipCurrentSignageContent(bool didPlayTilEnd)
        {
            if (didPlayTilEnd)
            {
                ServerWrapper.SkipCurrentSignageContent(didPlayTilEnd);
            }
            else
            {
                // When content is skipped early, the request to the server is delayed by 100 ms
                // through a one-shot UI timer. Content that played to its end is skipped at once.
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                timer.Tick += (sender, args) =>
                {
                    // The timer is stopped first so that it fires only once.
                    timer.Stop();
                    ServerWrapper.SkipCurrentSignageContent(didPlayTilEnd);
                };
                timer.Start();
            }
        }

        internal static void TakeDeviceScreenshot(int clientIndex, DeviceWindow deviceWindow)
        {
            byte[] bytes = ServerWrapper.TakeScreenshot(clientIndex);
            if (bytes == null)
            {
                return;
            }

            // The cast assumes the converter returns a BitmapFrame for screenshot bytes.
            BitmapFrame screenshot = (BitmapFrame)ConvertByteArrayToImageSource(bytes);


            // Configure save file dialog box
            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.AddExtension = true;
            dlg.AutoUpgradeEnabled = true;
            dlg.DefaultExt = ".png";
            dlg.FileName = "Ditto Receiver Screenshot";
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            dlg.OverwritePrompt = true;
            dlg.Title = "Save Screenshot";
            dlg.Filter = "PNG File (.png)|*.png";

            // The dialog has no owner, so the device window, or the menu when there is no visible
            // device window, is brought forward first so the dialog appears with it.
            if (deviceWindow != null && deviceWindow.IsVisible)
            {
                deviceWindow.Show();
                deviceWindow.Activate();
            }
            else
            {
                MainWindowInstance.ShowMenu();
            }

            // Show save file dialog box
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Save screenshot
                String filename = dlg.FileName;

                // If file exists, overwrite
                if (File.Exists(filename))
                {
                    // An existing file is deleted before writing. If the delete fails, the user is
                    // told and nothing is written.
                    try
                    {
                        File.Delete(filename);
                    }
                    catch (Exception exception)
                    {
                        MessageWindow messageWindow2 = new MessageWindow("Could not overwrite the existing file: " + exception.Message);
                        if (deviceWindow != null && deviceWindow.IsVisible)
                        {
                            messageWindow2.Owner = deviceWindow;
                        }
                        messageWindow2.ShowDialog();
                        return;
                    }
                }

                try
                {
                    // FileMode.Create also truncates the file if it reappears after the delete.
                    using (FileStream stream = new FileStream(filename, FileMode.Create))
                    {
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(screenshot);
                        encoder.Save(stream);
                    }
                }
                catch (Exception exception)
                {
                    MessageWindow messageWindow = new MessageWindow("Unable to save screenshot: " + exception.Message);
                    if (deviceWindow != null && deviceWindow.IsVisible)
                    {
                        messageWindow.Owner = deviceWindow;
                    }
                    messageWindow.ShowDialog();
                }
            }
        }

        internal static void UpdateDeviceWindowLayout(bool forceArrange)
        {
            // Before the timer exists, layout requests are dropped rather than queued.
            if (UpdateDeviceWindowLayoutTimer == null)
            {
                return;
            }

            // Stopping and restarting the timer debounces bursts of calls into a single layout
            // pass once the calls go quiet. A forced arrangement requested by any call in the
            // burst is kept.
            UpdateDeviceWindowLayoutTimer.Stop();

            if (forceArrange)
            {
                UpdateDeviceWindowLayoutForceArrange = true;
            }

            UpdateDeviceWindowLayoutTimer.Start();
        }

        private static void UpdateDeviceWindowLayoutDoLayout(bool forceArrange)
        {
            // With no open device windows there is nothing to lay out.
            if (DeviceWindow.OpenDeviceWindows == null || DeviceWindow.OpenDeviceWindows.Count < 1)
                return;

            Logger.V(TAG, $"[UX] [DVCLAYOUT] Updating window layout{(forceArrange ? " with forced arrangement" : "")}");

            // Set flag
            IsUpdatingLayout = true;

            // Capture screen and device window parameters
            List<RFWinLayoutDevice> layoutDevices = new List<RFWinLayoutDevice>();
            List<RFWinLayoutScreen> layoutScreens = new List<RFWinLayoutScreen>();

            // Get screen configuration
            Screen[] screens = Screen.AllScreens;
            // The loop below reads Screen.AllScreens again, so its length is assumed to match this
            // snapshot.
            if (screens == null)
            {
                return;
            }

            // Set parameters for screens
            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                RFWinLayoutScreen screen = new RFWinLayoutScreen();

                // Get plain frame from screen 
                System.Drawing.Rectangle frame = MainWindowInstance.IsFullScreen ? screens[i].Bounds : screens[i].WorkingArea;

                // Set up connection to WPF so we can use it to get actual screen position (which can account for scaling)
                HwndSourceParameters hwndParams = new HwndSourceParameters();

                // The HwndSource is placed one pixel inside the screen's frame so it lands on that
                // screen and its transform picks up that monitor's DPI scaling rather than a
                // neighbouring one's.
                hwndParams.SetPosition(frame.X + 1, frame.Y + 1);

                // Create HwndSource
                HwndSource source = null;
                Point xy = new Point(0.0, 0.0);
                Point wh = new Point(0.0, 0.0);

                // HwndSource and CompositionTarget are dispatcher-affine, so the conversion runs
                // synchronously on the UI thread and its results are read back through the
                // captured locals.
                UiThreadDispatcher.Invoke(() =>
                {
                    source = new HwndSource(hwndParams);

                    // Convert point from device to WPF
                    xy = source.CompositionTarget.TransformFromDevice.Transform(
                        new Point(frame.X, frame.Y));

                    wh = source.CompositionTarget.TransformFromDevice.Transform(
                        new Point(frame.Width, frame.Height));
                });

                screen.rect.x = xy.X;
                screen.rect.y = xy.Y;
                screen.rect.width = wh.X;
                screen.rect.height = wh.Y;

                layoutScreens.Add(screen);

                Logger.V(TAG, $"[UX] [DVCLAYOUT]  Screen {i}");
                Logger.V(TAG, $"[UX] [DVCLAYOUT]      screen.x                    = {screen.rect.x}");
                Logger.V(TAG, $"[UX] [DVCLAYOUT]      screen.y                    = {screen.rect.y}");
                Logger.V(TAG, $"[UX] [DVCLAYOUT]      screen.width                = {screen.rect.width}");
                Logger.V(TAG, $"[UX] [DVCLAYOUT]      screen.height               = {screen.rect.height}");
            }

            if (DeviceWindow.OpenDeviceWindows == null || DeviceWindow.OpenDeviceWindows.Count < 1)
            {
                Logger.V(TAG, $"[UX] [DVCLAYOUT] Not updating window layout.  No open device windows.");
                return;
            }

            // Save parameters for devices
            var keys = DeviceWindow.OpenDeviceWindows.Keys.ToList();
            for (int i = 0; i < keys.Count; i++)
            {
                // The key list is a snapshot, so a window may have closed since it was taken. In
                // that case the whole pass ends here and IsUpdatingLayout stays true.
                if (!DeviceWindow.OpenDeviceWindows.ContainsKey(keys[i]))
                    return;
                var window = DeviceWindow.OpenDeviceWindows[keys[i]];

                // Only update if visible and not streaming audio only
                if (window.Device.ClientIsVisibleAndIsNotStreamingAudioOnly)
                {
                    // A window whose position is currently being set by code aborts the whole
                    // layout pass, not just this window, and IsUpdatingLayout then stays true.
                    if (window.InProcessOfManuallySettingValue)
                    {
                        return;
                    }
                    RFWinLayoutDevice layoutDevice = new RFWinLayoutDevice();

                    layoutDevice.context = keys[i];

                    // Prepopulate with defaults
                    double left = double.NaN;
                    double top = double.NaN;
                    double width = double.NaN;
                    double height = double.NaN;
                    
                    UiThreadDispatcher.Invoke(() =>
                    {
                        // Current frame size/position
                        left = window.Left;
                        top = window.Top;
                        width = window.ActualWidth;
                        height = window.ActualHeight;
                    });

                    Logger.V(TAG, $"[UX] [DVCLAYOUT]  BEFORE {i}");
                    Logger.V(TAG, $"[UX] [DVCLAYOUT]      window.Left                         = {left}");
                    Logger.V(TAG, $"[UX] [DVCLAYOUT]      window.Top                          = {top}");
                    Logger.V(TAG, $"[UX] [DVCLAYOUT]      window.ActualWidth                  = {width}");
                    Logger.V(TAG, $"[UX] [DVCLAYOUT]      window.ActualHeight                 = {height}");
                    Logger.V(TAG, $"[UX] [DVCLAYOUT]      window.HeaderHeight                 = {window.HeaderHeight}");
                    Logger.V(TAG, $"[UX] [DVCLAYOUT]      window scale mode                   = {window.SelectedDeviceScaling.Scaling}");
                    Logger.V(TAG, $"[UX] [DVCLAYOUT]      window.BoundingSize                 = {window.BoundingSize}");

                    layoutDevice.currentRect.x = left;
                    layoutDevice.currentRect.y = top;
                    layoutDevice.currentRect.width = width;
                    layoutDevice.currentRect.height = height;

                    // In the scaling layout algo, the top-left values should be non-negative.
                    // The topmost logical screen will start at y=0 and
                    // the next screen will start at y=(y of height of logical first screen)
                    layoutDevice.desiredRect.x = 0;
                    layoutDevice.desiredRect.y = 0;

                    // Desired size = current client size, accounting for bounding size.
                    double desiredWidth = window.Device.ClientCurrentWidth;
                    double desiredHeight = window.Device.ClientCurrentHeight;

                    layoutDevice.fixedTopSpace = 0;

                    Logger.V(TAG, $"[UX] [DVCLAYOUT]      desiredRect.width                   = {desiredWidth} (before boundingsize)");
                    Logger.V(TAG, $"[UX] [DVCLAYOUT]      desiredRect.height                  = {desiredHeight} (before boundingsize)");

                    // Scales the client size so its larger side equals BoundingSize while keeping
                    // the aspect ratio. For example, with a 1080x1920 client and a BoundingSize of
                    // 960, the factor is 0.5 and the desired size becomes 540x960.
                    if (window.BoundingSize > 0)
                    {
                        double largerSide = Math.Max(desiredHeight, desiredWidth);

                        double factor = window.BoundingSize / largerSide;

                        desiredHeight *= factor;
                        desiredWidth *= factor;
                    }

                    layoutDevice.desiredRect.height = desiredHeight;
                    layoutDevice.desiredRect.width = desiredWidth;

                    Logger.V(TAG, $"[UX] [DVCLAYOUT]      desiredRect.width                   = {layoutDevice.desiredRect.width}");
                    Logger.V(TAG, $"[UX] [DVCLAYOUT]      desiredRect.height                  = {layoutDevice.desiredRect.height}");

                    // Default value for device window frame is the current.
                    layoutDevice.bestRect = layoutDevice.currentRect;

                    // Emphasized devices are given twice the weight in the native layout engine.
                    layoutDevice.emphasizeFactor = window.Device.IsDeviceEmphasized ? 2 : 1;

                    layoutDevice.scaleMode = window.SelectedDeviceScaling.Scaling;

                    layoutDevice.fixedScale = 1.0;

                    // Set initial value for screen (current screen)
                    Screen deviceScreen = null;
                    UiThreadDispatcher.Invoke(() =>
                    {
                        deviceScreen = Screen.FromHandle(new WindowInteropHelper(window).Handle);
                    });

                    // Add device screen to list for native layout engine
                    layoutDevice.screen = null;
                    for (int j = 0; j < layoutScreens.Count; j++)
                    {
                        // Screens are matched by index, which relies on layoutScreens having been
                        // filled in the same order as the screens array. If no screen matches, the
                        // engine receives a null screen for this device.
                        if (screens[j].Equals(deviceScreen))
                        {
                            layoutDevice.screen = layoutScreens[j];
                            break;
                        }
                    }

                    // Add to list for native layout engine 
                    layoutDevices.Add(layoutDevice);
                }
            }

            // Compute layouts using native engine
            ServerWrapper.ComputeLayouts(layoutDevices, layoutScreens, forceArrange);

            // Use computed layout
            for (int i = 0; i < layoutDevices.Count; i++)
            {
                DeviceWindow window = null;
                if (DeviceWindow.OpenDeviceWindows != null
                    && DeviceWindow.OpenDeviceWindows.ContainsKey((layoutDevices[i].context)))
                {
                    window = DeviceWindow.OpenDeviceWindows[layoutDevices[i].context];
                }

                    // The window is looked up again by its context key, because it may have closed
                    // while the native engine was computing.
                    if (window != null && window.Device.ClientIsVisible)
                {
                    try
                    {
                        // Updated values
                        double left = layoutDevices[i].bestRect.x;
                        double top = layoutDevices[i].bestRect.y;
                        double width = layoutDevices[i].bestRect.width;
                        double height = layoutDevices[i].bestRect.height;

                        // This flag marks the position and size changes below as coming from the
                        // layout engine. While it is set, a new layout pass returns early at the
                        // check above instead of measuring a window mid-update.
                        window.InProcessOfManuallySettingValue = true;

                        UiThreadDispatcher.Invoke(() =>
                        {
                            window.Left = left;
                            window.Top = top;
                            window.Width = width;
                            window.Height = height;
                            window.UpdateLayout();
                            window.UpdateMinMaxSizes(false);
                        });

                        // If the UI-thread update throws, this reset is skipped and the flag stays
                        // true for that window.
                        window.InProcessOfManuallySettingValue = false;

                        // Logging
                        Logger.V(TAG, $"[UX] [DVCLAYOUT]  AFTER {i}");
                        Logger.V(TAG, $"[UX] [DVCLAYOUT]      window.Left                         = {left}");
                        Logger.V(TAG, $"[UX] [DVCLAYOUT]      window.Top                          = {top}");
                        Logger.V(TAG, $"[UX] [DVCLAYOUT]      window.Width                        = {width}");
                        Logger.V(TAG, $"[UX] [DVCLAYOUT]      window.Height                       = {height}");
                    }
                    catch (Exception ex)
                    {
                        Squirrels.Logger.E(TAG, $"[UX] [DVCLAYOUT] Exception while updating device window {i} with layout engine: {ex.Message}");
                    }

                    // Update header
                    window.UpdateHeaderPositionAsync();

                    // Update visibility to visible (if not visible)
                    if (window.IsHiddenForUiUpdate)
                    {
                        UiThreadDispatcher.Invoke(() =>
                        {
                            window.FadeIn();
                        });
                        window.IsHiddenForUiUpdate = false;
                    }
                }
            }

            // Unset flag
            IsUpdatingLayout = false;

        }

        internal static void UpdateServerWithSelectedFrame(Device device, int clientIndex)
        {
            // The server is always told that no frame is selected; the device argument is not
            // used.
            String frameName = "No Frame";
            ServerWrapper.SendClientFrameSelected(frameName, clientIndex);
            ServerWrapper.AddFrameToFrameDictionary(clientIndex, frameName);
        }
        
        public bool IsMiracastProjectToEnabled()
        {
            bool isEnabled = false;
            try
            {
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(MiracastPlayToReceiverKey);
                object value = null;
                if (registryKey != null)
                {
                    value = registryKey.GetValue(MiracastPlayToReceiverAutoEnabledValue);
                }
                // Project To is reported as enabled only when the value is the DWORD 1. A missing
                // key, a missing value, another value type or a read error all count as disabled.
                if (value != null && value is int)
                {
                    isEnabled = (int)value == 1;
                }
            }
            catch (Exception ex)
            {
                Logger.E(TAG, "Failed to read Miracast Project To settings: " + ex);
            }
            return isEnabled;
        }

        public void RFServerWrapperHasVoiceRating(int voiceRating)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind, new Action(() =>
                {
                    {
                        if (DeviceWindow.OpenDeviceWindows != null
                            && DeviceWindow.OpenDeviceWindows.Count() > 0)
                        {
                            foreach (DeviceWindow deviceWindow in
                                DeviceWindow.OpenDeviceWindows.Values)
                            {
                                // The same voice rating is applied to every open device window.
                                deviceWindow.SetVolumeLevel(voiceRating, 15);
                            }
                        }
                        return;
                    }
                }));
        }

        public void RFServerWrapperAudioHasSongInfo(int clientIndex, String artist, String album, String trackName)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind, new Action(() =>
                {
                    // Validate
                    if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
                    {
                        return;
                    }

                    // Get the device
                    Device device = ConnectedDevices[clientIndex];
                    device.AudioArtist = SquirrelsWPFObjects.SquirrelsConversion.ConvertSpecialChars(artist, true);
                    device.AudioAlbum = SquirrelsWPFObjects.SquirrelsConversion.ConvertSpecialChars(album, true);
                    device.AudioTrackName = SquirrelsWPFObjects.SquirrelsConversion.ConvertSpecialChars(trackName, true);

                    // Refresh
                    RefreshConnectedDevicesList();
                }
                ));
        }

        public void RFServerWrapperAudioHasAlbumArtwork(int clientIndex, byte[] bytes)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind, new Action(() =>
                {
                    // Validate
                    if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
                    {
                        return;
                    }

                    // Get the device
                    Device device = ConnectedDevices[clientIndex];
                    device.AlbumArtworkImageSource = ConvertByteArrayToImageSource(bytes);

                    // Refresh
                    RefreshConnectedDevicesList();
                }
                ));
        }

        /// <summary>
        /// Called when the desired or actual client streaming state changes
        /// </summary>
        public void RFServerWrapperClientDidChangeStreamingState(int clientIndex, int currentlyStreaming)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind, new Action(() =>
                {
                    // Validate
                    if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
                    {
                        return;
                    }

                    // Convert to enumeration
                    RFServerWrapperCurrentlyStreaming state = (RFServerWrapperCurrentlyStreaming)currentlyStreaming;

                    // Get the device
                    Device device = ConnectedDevices[clientIndex];

                    // If we don't have the device ID and client is streaming audio only, retrieve device ID. This is being added because of ANDROIDADMIN-852
                    if (String.IsNullOrEmpty(device.Id))
                    {
                        Logger.I(TAG, "Device doesn't have ID. Attempt to retrieve");
                        device.Client.UpdateClientId();
                    }

                    // Refresh UI if nothing is streaming
                    if (state == RFServerWrapperCurrentlyStreaming.Nothing)
                    {
                        RefreshConnectedDevicesList();
                    }

                    // Tell the device window it changed
                    DeviceWindow.SetStreamingState(clientIndex, state);
                }
                ));
        }

        /// <summary>
        /// Ditto level 1 connections are dropped before anything is dispatched, so they never reach
        /// the device list.
        /// </summary>
        public void RFServerWrapperClientDidConnect(RFWinClientConnection clientConnection)
        {
            // Ignore if the device type is Ditto level 1.  Don't even consider it.
            if (clientConnection.DeviceType == (int)RFWinDeviceType.eRFWinDeviceTypeDittoLevel1)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind, new Action(() =>
                {
                    // If we don't have the device ID, retrieve. This is being added because of ANDROIDADMIN-852
                    if (String.IsNullOrEmpty(clientConnection.Id))
                    {
                        Logger.I(TAG, "Device doesn't have ID. Attempt to retrieve");
                        clientConnection.UpdateClientId();

                        if (String.IsNullOrEmpty(clientConnection.Id))
                        {
                            Logger.I(TAG, "Device still doesn't have ID");
                        }
                    }

                    // Update screensaver state (Android and iOS only, no Windows or macOS)
                    // Refreshing sleep state has been optimized to avoid PowerSetRequest if
                    // the current request and desired request haven't changed.
                    if (!ReflectorSettings.DisableScreensaver)
                    {
                        RefreshSleepState(true);
                    }

                    // Attempt to connect
                    AttemptToConnectDevice(clientConnection);
                }
            ));
        }

        /// <summary>
        /// Unlike most callbacks here, the disconnect runs synchronously on the UI thread. It is
        /// skipped while the app is closing or once there is no Application.
        /// </summary>
        public void RFServerWrapperClientDidDisconnect(int index)
        {
            if (IsReflectorClosing)
                return;
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Logger.I(TAG, "[UX] Client " + index + " did disconnect");

                    CloseConnection(index, true);

                    // Update screensaver state (Android and iOS only, no Windows or macOS)
                    if (!ReflectorSettings.DisableScreensaver)
                    {
                        RefreshSleepState(false);
                    }

                    RefreshConnectedDevicesList();
                }
                ));
            }
        }

        /// <summary>
        /// Called when the client friendly name has been changed
        /// </summary>
        public void RFServerWrapperClientNameChanged(int clientIndex)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind, new Action(() =>
                {
                    // Validate
                    if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
                    {
                        return;
                    }
                    Logger.V(TAG, "[UX] Client " + clientIndex + " name changed");

                    // Update the device name
                    ConnectedDevices[clientIndex].UpdateName();

                    // Update the device window name if it's open.
                    if (DeviceWindow.OpenDeviceWindows == null || DeviceWindow.OpenDeviceWindows.Count < 1
                        || !DeviceWindow.OpenDeviceWindows.ContainsKey(clientIndex))
                    {
                        return;
                    }
                    DeviceWindow.OpenDeviceWindows[clientIndex].UpdateName();
                }
                ));
        }

        public void RFServerWrapperDidStart()
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind, new Action(() =>
                {
                    // Save the state of available network interfaces for comparison later
                    StoreStateOfBroadcastNetworkInterfaces();
                }));
        }

        /// <summary>
        /// Called when the server wants to disable fullscreen
        /// </summary>
        public void RFServerWrapperDisableFullscreen()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.SetFullScreen(false);
            }));
        }

        /// <summary>
        /// Called when the server wants to enable fullscreen
        /// </summary>
        public void RFServerWrapperEnableFullscreen()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.SetFullScreen(true);
            }));
        }

        public void RFServerWrapperHasMirroringPixelBuffer(int clientIndex, bool hasMirroringPixelBuffer)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind, new Action(() =>
                {
                    // Validate
                    if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
                    {
                        return;
                    }

                    // Get the device
                    Device device = ConnectedDevices[clientIndex];

                    if (device != null)
                    {
                        // Create a device window
                        CreateOrUpdateDeviceWindow(device);
                    }
                }));
        }

        /// <summary>
        /// Called when the image data for Thumbnail Preview is available
        /// </summary>
        public void RFServerWrapperHasThumbnailPreview(int clientIndex, byte[] imageData)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind, new Action(() =>
                {
                    // Validate
                    if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
                    {
                        return;
                    }

                    // Get the device and set the preview image source
                    ConnectedDevices[clientIndex].PreviewImageSource = ConvertByteArrayToImageSource(imageData);
                }));
        }

        public void RFServerWrapperHasVideoPixelBuffer(int clientIndex, bool hasVideoPixelBuffer)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind, new Action(() =>
                {
                    // Validate
                    if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
                    {
                        return;
                    }

                    // Get the device
                    Device device = ConnectedDevices[clientIndex];

                    if (device != null)
                    {
                        // Create a device window
                        CreateOrUpdateDeviceWindow(device);
                    }
                }));
        }

        public void RFServerWrapperHideOnScreenCode()
        {
            // Closing is skipped during shutdown so that no work is queued on a dispatcher that is
            // going away.
            if (IsReflectorClosing)
                return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (OnscreenCodeWindowInstance != null)
                {
                    OnscreenCodeWindowInstance.Close();
                }
            }));
        }

        public void RFServerWrapperHideQuickConnect()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (QuickConnectWindowInstance != null)
                {
                    QuickConnectWindowInstance.Close();
                }
            }));
        }

        public void RFServerWrapperMirroringDidSetClientFrame(RFWinClientConnection clientConnection)
        {
            // Ignore if the device type is Ditto level 1.  Don't even consider it.
            if (clientConnection.DeviceType == (int)RFWinDeviceType.eRFWinDeviceTypeDittoLevel1)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind, new Action(() =>
                {
                    Device device = UpdateDeviceWithClientInfo(clientConnection, Device.DeviceStates.Mirroring);

                    if (device != null)
                    {
                        // Set the current state to nothing.  When the device window opens, it will tell us what may be streaming.
                        if (device.Client.CurrentlyStreaming == (int)RFWinClientMediaStreaming.eRFWinClientMediaStreamingBusyMirroring)
                        {
                            device.Client.CurrentlyStreaming = (int)RFWinClientMediaStreaming.eRFWinClientMediaStreamingMirroring;
                        }

                        // Create a device window
                        CreateOrUpdateDeviceWindow(device);
                    }
                }));
        }

        public void RFServerWrapperRefreshMirroringBackBuffer(int clientIndex)
        {
            // These back-buffer and render callbacks only matter to the classic renderer and are
            // ignored otherwise. They run at Background priority, below the DataBind priority used
            // for state changes.
            if (!App.UseClassicRenderer)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Background, new Action(() =>
                {
                    if (DeviceWindow.OpenDeviceWindows == null)
                    {
                        return;
                    }
                    DeviceWindow deviceWindow;
                    if (DeviceWindow.OpenDeviceWindows.TryGetValue(clientIndex, out deviceWindow) && deviceWindow != null)
                    {
                        deviceWindow.RefreshMirroringBackBuffer();
                    }
                }));
        }

        public void RFServerWrapperRefreshVideoBackBuffer(int clientIndex)
        {
            if (!App.UseClassicRenderer)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Background, new Action(() =>
                {
                    if (DeviceWindow.OpenDeviceWindows == null)
                    {
                        return;
                    }
                    DeviceWindow deviceWindow;
                    if (DeviceWindow.OpenDeviceWindows.TryGetValue(clientIndex, out deviceWindow) && deviceWindow != null)
                    {
                        deviceWindow.RefreshVideoBackBuffer();
                    }
                }));
        }

        public void RFServerWrapperRendererHasRendered(int clientIndex)
        {
            if (!App.UseClassicRenderer)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Background, new Action(() =>
                {
                    if (DeviceWindow.OpenDeviceWindows == null)
                    {
                        return;
                    }
                    DeviceWindow deviceWindow;
                    if (DeviceWindow.OpenDeviceWindows.TryGetValue(clientIndex, out deviceWindow) && deviceWindow != null
                        && deviceWindow.IsWaitingOnNativeForcedOrientation)
                    {
                        deviceWindow.IsWaitingOnNativeForcedOrientation = false;
                    }
                }));
        }

        public void RFServerWrapperShowOnScreenCode(string onscreenCode)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ShowOnscreenCodeWindow(onscreenCode);
            }));
        }

        public void RFServerWrapperShowQuickConnect()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ShowQuickConnectWindow();
            }));
        }

        public void RFServerWrapperUpdatedNetworkList()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                UpdateQuickConnectCode();
            }));
        }

        public void RFServerWrapperVideoDidStop(int index)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Background, new Action(() =>
                {
                    Logger.I(TAG, "[UX] Video " + index + " did stop");
                    CloseConnection(index, true);
                }));
        }

        public void RFServerWrapperVideoDidChangeState(int clientIndex, int state)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind, new Action(() =>
                {
                    // Validate
                    if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
                    {
                        return;
                    }

                    Device device = null;
                    if (ConnectedDevices.TryGetValue(clientIndex, out device) && device != null)
                    {
                        device.VideoState = (RFServerWrapperAirPlayHTTPVideoClientState)state;
                        if (DeviceWindow.OpenDeviceWindows == null)
                        {
                            return;
                        }
                        DeviceWindow window = null;
                        if (DeviceWindow.OpenDeviceWindows.TryGetValue(clientIndex, out window) && window != null)
                        {
                            window.SetVideoState(device.VideoState);
                        }
                    }
                }));
        }
    }
}
