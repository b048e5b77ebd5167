/*
 * Connects the native server wrapper to the WPF main window in both directions. The static helpers
 * pass UI requests such as pairing codes, alert reports, key-value writes, signage skips and
 * screenshots to ServerWrapper. The instance methods implement IRFServerWrapperCallback and move
 * each event onto the UI dispatcher. Most callbacks are queued with BeginInvoke and look the
 * client index up again in ConnectedDevices or DeviceWindow.OpenDeviceWindows when they run. The
 * fullscreen, quick-connect, onscreen-code, network-list and disconnect callbacks use Invoke, so
 * the caller's thread waits until the UI work is done.
 */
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
    using Application = System.Windows.Application;
    using CheckBox = System.Windows.Controls.CheckBox;
    using MessageBox = System.Windows.MessageBox;
    using Point = System.Windows.Point;
    using System.Windows.Threading;
    using Brushes = System.Windows.Media.Brushes;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IRFServerWrapperCallback
    {
        /// <summary>
        /// Logs the request and then returns the wrapper's success flag unchanged. A new code is
        /// expected to arrive later through the wrapper's own paths, not in this return value.
        /// </summary>
        internal static bool RequestDittoGenerateRoomPairingCode()
        {
            Logger.V(TAG, "[UX] [DT] [PAIR] Requesting new room code");
            return ServerWrapper.RequestDittoGeneratePairingCode();
        }
        
        /// <summary>
        /// Every alert field is written to the local log, but only the id, the displayed flag, the
        /// intended show time, the screen state and the notes go to the server. The identifier,
        /// title, severity, description, instruction and expiration are used only for logging.
        /// </summary>
        internal static bool ReportAlertDisplayStatus(String alertId, bool didAlertGetDisplayed, String intendedShowTimeInGMTEpoch, WinDTAlertDisplayScreenState screenState, String notes, String identifier, String title, WinDTAlertSeverity severity, String description, String instruction, String expirationTimeString)
        {
            LogAlertDisplayStatus(alertId, didAlertGetDisplayed, intendedShowTimeInGMTEpoch, screenState, notes, identifier, title, severity, description, instruction, expirationTimeString);
            return ServerWrapper.ReportAlertDisplayStatus(alertId, didAlertGetDisplayed, intendedShowTimeInGMTEpoch, screenState, notes);
        }

        /// <summary>
        /// A null, empty or whitespace code is ignored, so an override that is already stored is
        /// never overwritten with a blank one. The log line records that an override was set but
        /// leaves out the code itself.
        /// </summary>
        internal static void SetOverridingPreGeneratedDeploymentCode(String code)
        {
            if (String.IsNullOrWhiteSpace(code))
            {
                return;
            }
            Logger.I(TAG, "[UX] [DT] [PAIR] [AUTOPAIR] Set overriding pre-generated deployment code");
            SquirrelsProgramData.StoreValueForKey(DITTOOVERRIDEREGDEPLOYCODE, code, false);
        }

        /// <summary>
        /// Works the same way as the deployment-code override, but stores under the pairing-code
        /// key. Blank input leaves any earlier stored value as it is.
        /// </summary>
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
                // An empty or null key makes the call a silent no-op. The caller gets no error.
                return;
            }

            // Check
            if (ServerWrapper == null)
            {
                // A write made before the wrapper exists is dropped, not queued, so callers that
                // write during startup lose the value.
                return;
            }

            // Protect DataState
            if (value == null)
            {
                // Null is turned into an empty string so the wrapper never receives null. For
                // example, SetValueInKVStore("k", null, false, false) stores "" under "k".
                value = "";
            }

            // Set value
            ServerWrapper.SetValueInKVStore(key, value, useSecure, deferPersist);
        }

        /// <summary>
        /// Reads four help fields from the server and builds fallback text only when the server
        /// gives none. The phone number and URL are passed on exactly as returned and may be empty.
        /// ShowDialog blocks until the user closes the help window, which stays modal over the
        /// given owner.
        /// </summary>
        internal static void ShowDittoHelp(Window ownerDittoWindow)
        {
            var helpDeskEmail = ServerWrapper.GetDittoHelpDeskEmail();
            var helpDeskPhone = ServerWrapper.GetDittoHelpDeskPhone();
            var helpDeskURL = ServerWrapper.GetDittoHelpDeskURL();
            var helpDeskText = ServerWrapper.GetDittoHelpText();
            
            // Help text from the server takes priority. The email fallback is applied only inside
            // this branch, so when the server supplies text, an empty email stays empty in the
            // window.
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

        /// <summary>
        /// When content played to its end, the skip is sent at once. Otherwise it is delayed by one
        /// timer tick on the calling thread's dispatcher, and ServerWrapper is read only when the
        /// tick fires.
        /// </summary>
        internal static void SkipCurrentSignageContent(bool didPlayTilEnd)
        {
            if (didPlayTilEnd)
            {
                ServerWrapper.SkipCurrentSignageContent(didPlayTilEnd);
            }
            else
            {
                DispatcherTimer timer = new DispatcherTimer();
                // The TimeSpan arguments are days, hours, minutes, seconds and milliseconds, which
                // gives a 100 ms delay.
                timer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                timer.Tick += (sender, args) =>
                {
                    // The timer is stopped before the skip is sent so the handler runs only once.
                    // Without this it would skip again every 100 ms.
                    timer.Stop();
                    ServerWrapper.SkipCurrentSignageContent(didPlayTilEnd);
                };
                timer.Start();
            }
        }

        /// <summary>
        /// A null byte array from the wrapper means no screenshot was captured, and the method ends
        /// without showing any dialog.
        /// </summary>
        internal static void TakeDeviceScreenshot(int clientIndex, DeviceWindow deviceWindow)
        {
            byte[] bytes = ServerWrapper.TakeScreenshot(clientIndex);
            if (bytes == null)
            {
                return;
            }

            // The cast expects the converter to return a BitmapFrame, because PngBitmapEncoder
            // accepts frames only, not general image sources.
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

            // A visible device window is brought to the front so the save dialog appears over the
            // mirrored content. Otherwise the main menu is shown to give the dialog a visible
            // context.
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
                    // An existing file is deleted before writing. If the delete fails, an error
                    // window is shown, owned by the device window when that window is visible, and
                    // nothing is written.
                    try
                    {
                        File.Delete(filename);
                    }
                    catch (Exception exception)
                    {
                        MessageWindow overwriteErrorWindow = new MessageWindow("Could not overwrite the existing file: " + exception.Message);
                        if (deviceWindow != null && deviceWindow.IsVisible)
                        {
                            overwriteErrorWindow.Owner = deviceWindow;
                        }
                        overwriteErrorWindow.ShowDialog();
                        return;
                    }
                }

                // Writes the single captured frame as a PNG through a FileStream that the using
                // block closes. Any encode or IO exception is shown to the user and is not passed
                // on.
                try
                {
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

        /// <summary>
        /// Debounces layout updates by restarting the shared timer. Several calls within one
        /// interval end in a single tick. Calls made before the timer exists are ignored.
        /// </summary>
        internal static void UpdateDeviceWindowLayout(bool forceArrange)
        {
            if (UpdateDeviceWindowLayoutTimer == null)
            {
                return;
            }

            // Stopping before Start resets the countdown, so the layout work runs one full
            // interval after the latest call and not after the first one.
            UpdateDeviceWindowLayoutTimer.Stop();

            if (forceArrange)
            {
                // This method only sets the force flag and never clears it. A later unforced call
                // that restarts the timer therefore cannot cancel a forced arrange that is still
                // pending.
                UpdateDeviceWindowLayoutForceArrange = true;
            }

            UpdateDeviceWindowLayoutTimer.Start();
        }

        /// <summary>
        /// BeginInvoke returns at once, so the wrapper's thread is not held while the UI updates
        /// the device's track fields and redraws the list.
        /// </summary>
        public void RFServerWrapperAudioHasSongInfo(int clientIndex, String artist, String album, String trackName)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind, new Action(() =>
                {
                    // Validate
                    // Events for a client index that is not in ConnectedDevices are dropped.
                    if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
                    {
                        return;
                    }

                    // Get the device
                    Device device = ConnectedDevices[clientIndex];
                    // Each metadata string goes through ConvertSpecialChars with the flag set to
                    // true before it is stored on the device.
                    device.AudioArtist = SquirrelsWPFObjects.SquirrelsConversion.ConvertSpecialChars(artist, true);
                    device.AudioAlbum = SquirrelsWPFObjects.SquirrelsConversion.ConvertSpecialChars(album, true);
                    device.AudioTrackName = SquirrelsWPFObjects.SquirrelsConversion.ConvertSpecialChars(trackName, true);

                    // Refresh
                    RefreshConnectedDevicesList();
                }
                ));
        }

        /// <summary>
        /// The artwork bytes are turned into an image source on the UI thread. The device's
        /// previous artwork is replaced, and the list is refreshed so the change shows.
        /// </summary>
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
            // The integer state from the wrapper is cast straight to
            // RFServerWrapperCurrentlyStreaming inside the queued work.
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
                    // A missing Id triggers a fetch, and the state change is applied either way.
                    if (String.IsNullOrEmpty(device.Id))
                    {
                        // Device id lookup is started here. The streaming-state handling below
                        // runs in the same pass, whatever the lookup later returns.
                        Logger.I(TAG, "Device doesn't have ID. Attempt to retrieve");
                        device.Client.UpdateClientId();
                    }

                    // Refresh UI if nothing is streaming
                    if (state == RFServerWrapperCurrentlyStreaming.Nothing)
                    {
                        // The full device list is rebuilt only when streaming stops. Other states
                        // reach only the device window through SetStreamingState.
                        RefreshConnectedDevicesList();
                    }

                    // Tell the device window it changed
                    // The window's state is updated after the list refresh above.
                    DeviceWindow.SetStreamingState(clientIndex, state);
                }
                ));
        }

        /// <summary>
        /// During shutdown the disconnect is ignored, and a null Application.Current also skips the
        /// work. Invoke is synchronous, so the wrapper thread waits until the connection is closed
        /// and the list is refreshed.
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

                    // The connection is closed first, so the sleep-state and list refreshes that
                    // follow run after the teardown for this index.
                    CloseConnection(index, true);

                    // Update screensaver state (Android and iOS only, no Windows or macOS)
                    if (!ReflectorSettings.DisableScreensaver)
                    {
                        // Sleep state is refreshed only when the screensaver is not disabled in
                        // ReflectorSettings.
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
            // The device's own name is updated first. An open window for the same index, if there
            // is one, gets its name updated afterwards.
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
                        // With no open window for this client, only the device entry in the list
                        // gets the new name.
                        return;
                    }
                    DeviceWindow.OpenDeviceWindows[clientIndex].UpdateName();
                }
                ));
        }

        /// <summary>
        /// The interface snapshot is queued at DataBind priority, so it is taken after the wrapper
        /// reports that it has started.
        /// </summary>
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
            // Invoke blocks the wrapper thread until the window has left fullscreen.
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
            // Invoke blocks the wrapper thread until the window has entered fullscreen.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.SetFullScreen(true);
            }));
        }

        /// <summary>
        /// A mirroring-buffer notification and a video-buffer notification both lead to
        /// CreateOrUpdateDeviceWindow for the same device entry.
        /// </summary>
        public void RFServerWrapperHasMirroringPixelBuffer(int clientIndex, bool hasMirroringPixelBuffer)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.DataBind, new Action(() =>
                {
                    // The device is looked up when the queued work runs, not when the event arrives,
                    // because it may have disconnected in between.
                    // Validate
                    if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
                    {
                        return;
                    }

                    // Get the device
                    Device device = ConnectedDevices[clientIndex];

                    // A null value stored under a present key is also skipped, so no window is
                    // built for it.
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
            // Only the preview image is replaced. There is no list refresh, so any binding to
            // PreviewImageSource has to pick up the change itself.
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

        /// <summary>
        /// Works the same way as the mirroring-buffer callback: the device is looked up when the
        /// queued work runs, and its window is created or updated.
        /// </summary>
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

        /// <summary>
        /// Closes the quick-connect window synchronously when an instance exists. If none is open,
        /// nothing happens.
        /// </summary>
        public void RFServerWrapperHideQuickConnect()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Hide it
                if (QuickConnectWindowInstance != null)
                {
                    QuickConnectWindowInstance.Close();
                }
            }));
        }

        /// <summary>
        /// The renderer check runs before anything is queued, so with other renderers these events
        /// cost no dispatcher work. Background priority places the refresh after pending DataBind
        /// work.
        /// </summary>
        public void RFServerWrapperRefreshMirroringBackBuffer(int clientIndex)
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
                        deviceWindow.RefreshMirroringBackBuffer();
                    }
                }));
        }

        /// <summary>
        /// Works the same way as the mirroring back-buffer refresh but calls
        /// RefreshVideoBackBuffer. A missing or null window means the refresh is skipped.
        /// </summary>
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

        /// <summary>
        /// Clears the forced-orientation wait flag once a frame has been drawn. The flag is changed
        /// only when it is currently set.
        /// </summary>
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

        /// <summary>
        /// Invoke blocks until the onscreen-code window has been shown with the given code.
        /// </summary>
        public void RFServerWrapperShowOnScreenCode(string onscreenCode)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ShowOnscreenCodeWindow(onscreenCode);
            }));
        }

        /// <summary>
        /// Invoke blocks until ShowQuickConnectWindow has run on the UI thread.
        /// </summary>
        public void RFServerWrapperShowQuickConnect()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ShowQuickConnectWindow();
            }));
        }

        /// <summary>
        /// After the network list changes, the quick-connect code is recomputed synchronously on
        /// the UI thread.
        /// </summary>
        public void RFServerWrapperUpdatedNetworkList()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                UpdateQuickConnectCode();
            }));
        }

        /// <summary>
        /// Unlike the other queued callbacks, this one does no ConnectedDevices check. It closes
        /// the connection for the index at Background priority.
        /// </summary>
        public void RFServerWrapperVideoDidStop(int index)
        {
            Application.Current.Dispatcher.BeginInvoke(
                DispatcherPriority.Background, new Action(() =>
                {
                    Logger.I(TAG, "[UX] Video " + index + " did stop");
                    CloseConnection(index, true);
                }));
        }

        /// <summary>
        /// The integer state is cast to RFServerWrapperAirPlayHTTPVideoClientState and stored on
        /// the device. An open window then receives the stored value, so the device and the window
        /// stay in step.
        /// </summary>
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
                            // Without any open windows, the state stays recorded on the device
                            // only.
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
