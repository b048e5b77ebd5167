/*
 * Part of the main window that tracks connected mirroring devices, tears connections down, builds
 * the frame and audio context menus, and forwards renderer calls to the native server wrapper.
 * Client connection updates pass through UpdateDeviceWithClientInfo, which picks the Device from
 * ConnectedDevicesWaitingOnPrompt or ConnectedDevices, fills in missing identity and frame data,
 * and refreshes the device list. CloseConnection removes an index from
 * DeviceWindow.OpenDeviceWindows, DeviceWindow.WebcamWindows, ConnectedDevices and
 * ConnectedDevicesWaitingOnPrompt, records the device in DeviceLastConnectedTimes, and then
 * updates fullscreen, layout, the live stream and the dimmer. The static helpers reach the single
 * window through MainWindowInstance and the shared ServerWrapper. Most renderer helpers do
 * nothing, or return false, unless App.UseClassicRenderer is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using System.Windows.Resources;
using System.Reflection;

using Reflector.Properties;
using RFServerWrapper;
using Squirrels;
using SquirrelsWPFObjects;
using SquirrelsWPFControls;
using SquirrelsWPFUpdater;

namespace Reflector
{
    public partial class MainWindow : Window, IRFServerWrapperCallback, ISQLicenseValidationCallback
    {
        #region Device Management

        /// <summary>
        /// Stamps DateTime.Now into DeviceLastConnectedTimes under a single key. Both the Bluetooth
        /// and the WiFi ids are cleared first so that no stale entry remains, and the WiFi id wins
        /// when both exist. For example, wifiId "A" and bluetoothId "B" removes "A" and "B" and
        /// then adds only "A". A null device, or one with neither id, leaves the dictionary
        /// untouched.
        /// </summary>
        private void UpdateDeviceLastConnectedTime(Device device)
        {
            if (device == null)
            {
                return;
            }

            // These are initialised only to satisfy the compiler; GetPossibleIds writes both
            // through its out parameters.
            string wifiId = null;
            string bluetoothId = null;
            device.GetPossibleIds(out wifiId, out bluetoothId);

            if (string.IsNullOrWhiteSpace(wifiId) && string.IsNullOrWhiteSpace(bluetoothId))
            {
                return;
            }

            string id = null;

            // Order matters: the Bluetooth id is taken first and then overwritten by the WiFi id,
            // so the WiFi id is the one that ends up as the key.
            if (!string.IsNullOrWhiteSpace(bluetoothId))
            {
                id = bluetoothId;
                // Removing before the Add further down keeps Dictionary.Add from throwing when the
                // same key is refreshed.
                if (DeviceLastConnectedTimes.ContainsKey(id))
                {
                    DeviceLastConnectedTimes.Remove(id);
                }
            }

            if (!string.IsNullOrWhiteSpace(wifiId))
            {
                id = wifiId;
                if (DeviceLastConnectedTimes.ContainsKey(id))
                {
                    DeviceLastConnectedTimes.Remove(id);
                }
            }

            // id can be null only when both ids were blank, and the early return above has already
            // handled that case, so in practice this always adds an entry.
            if (!string.IsNullOrWhiteSpace(id))
            {
                DeviceLastConnectedTimes.Add(id, DateTime.Now);
            }
        }

        /// <summary>
        /// Binds a client connection to its Device and brings the device's identity, state and
        /// frame up to date. A device found in ConnectedDevicesWaitingOnPrompt is updated but the
        /// method returns null, because shouldConnect is cleared for it. A device that is already
        /// connected, or newly accepted, is returned. A client that AttemptToConnectDevice rejects
        /// also yields null. The optional deviceState is applied only when it is supplied.
        /// </summary>
        private Device UpdateDeviceWithClientInfo(RFWinClientConnection clientConnection, Device.DeviceStates? deviceState = null)
        {
            Device device = null;
            // Cleared only on the waiting-on-prompt path. It decides whether the caller receives
            // the device or null after all of the updates below have run.
            bool shouldConnect = true;

            // Is this a device already connected?
            if (ConnectedDevicesWaitingOnPrompt.ContainsKey(clientConnection.Index))
            {
                Device waitingDevice = ConnectedDevicesWaitingOnPrompt[clientConnection.Index];
                waitingDevice.Client = clientConnection;
                device = waitingDevice;
                shouldConnect = false;

                // Do we need to show the prompt because the window wasn't open?
                if (ReflectorSettings.OnConnection == RFServerWrapperDeviceStartupVisibility.ApprovalPrompt && DevicePromptWindowInstance == null)
                {
                    ShowPromptToApproveWindow(device);
                }
            }
            else if (!ConnectedDevices.ContainsKey(clientConnection.Index))
            {
                // New client indexes must be accepted by AttemptToConnectDevice before any state is
                // applied; a rejected client yields null and is not tracked.
                // Attempt to connect
                if (!AttemptToConnectDevice(clientConnection))
                {
                    // No connection, kick out.
                    return null;
                }
            }
            
            // device is still null for both the already-connected path and the newly accepted
            // path, so both look the device up in ConnectedDevices by client index.
            if (device == null)
            {
                if (HasConnectedDevices == true)
                {
                    device = ConnectedDevices[clientConnection.Index];
                }
                else
                {
                    return null;
                }
                // Replaces the stored connection with the current one so that later calls reach
                // the live client object.
                device.Client = clientConnection;
            }

            // The identity lookup runs only until remembered data has been recovered. After that,
            // the id and category are no longer re-requested on each update.
            if (!device.RememberedDataRecovered)
            {
                if (string.IsNullOrEmpty(device.Id) || device.Id == App.UNKNOWNDEVICEID || device.DeviceCategory == Device.DeviceCategories.Unknown)
                {
                    // The id is requested from the client only when the connection itself also
                    // lacks one. If the connection already has an id, that step is skipped and
                    // only the remembered-data lookup runs.
                    if (string.IsNullOrEmpty(clientConnection.Id) || clientConnection.Id == App.UNKNOWNDEVICEID)
                    {
                        Logger.P("[UX] Device doesn't have ID. Attempt to retrieve");
                        clientConnection.UpdateClientId();
                    }

                    if (device.DeviceCategory == Device.DeviceCategories.Unknown)
                    {
                        Logger.P("[UX] Device has unknown category. Attempt to retrieve");
                        clientConnection.UpdateClientDeviceType();
                    }

                    // GetRememberedDeviceData runs whenever the device lacked an id or a category,
                    // even if the client requests above have not yet produced a result.
                    GetRememberedDeviceData(device);
                }
            }

            // Update state
            if (deviceState.HasValue)
            {
                device.DeviceState = deviceState.Value;
            }

            // Runs only when the client reports a type that differs from the last one seen.
            // OldDeviceType is then synced so that this block does not run again until the next
            // change.
            if (device.Client.OldDeviceType != device.Client.DeviceType)
            {
                // Firetv frameless option
                if (device.Client.DeviceType == 1073741824 || device.Client.OldDeviceType == 1073741824)
                {
                    if (device.Client.DeviceType == 1073741824)
                    {
                        device.SwitchForFrameLessContent = true;
                    }
                    else
                    {
                        device.SwitchForFrameLessContent = false;
                    }
                }
                else
                {
                    // If we're already running a device that went and changed type, set the frame
                    if (device.Frame != null)
                    {
                        // The frame keeps its device type and colour but is rebuilt with the cast
                        // ratio for the new client type, so the displayed aspect follows the
                        // device.
                        device.Frame = DeviceFrame.GetDeviceFrame(device.Frame.DeviceType, device.Frame.DeviceColor, Device.GetCastDeviceRatioByClientDeviceType(device.ClientConnectionDeviceType));
                    }
                }

                device.Client.OldDeviceType = device.Client.DeviceType;
            }

            // Guarantees that every device leaving this method has a frame, using the default for
            // its client connection type.
            if (device.Frame == null)
            {
                // No frame? Set the default.
                device.Frame = DeviceFrame.GetDefaultDeviceFrame(device.ClientConnectionDeviceType);
            }
            
            // Refresh device in device list
            RefreshConnectedDevicesList();

            // The list refresh above runs on every path that gets this far, including the
            // waiting-on-prompt path that returns null.
            if (shouldConnect)
            {
                return device;
            }

            return null;
        }

        #endregion

        #region Device Pair Management

        #endregion

        #region Renderer Management

        /// <summary>
        /// Asks the server wrapper to update the renderer for every open device window. It has any
        /// effect only when the classic renderer is in use.
        /// </summary>
        private void UpdateRenderers()
        {
            if (!App.UseClassicRenderer)
            {
                return;
            }

            // Async to avoid mouse block
            // Queued at Background priority, so it runs after pending UI work and can be called
            // from any thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                try
                {
                    // OpenDeviceWindows is enumerated when the queued action runs, not when
                    // UpdateRenderers is called, so windows opened or closed in between are
                    // reflected.
                    foreach (DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values)
                    {
                        ServerWrapper.RendererUpdate(deviceWindow.Device.ClientIndex);
                    }
                }
                catch (Exception ee)
                {
                    Logger.P("Exception updating renderers: " + ee.Message);
                }
            }));
        }

        #endregion

        #region External Methods

        private static void AsyncDelegateDidCallback(IAsyncResult obj)
        {
        }

        /// <summary>
        /// Asks the user to confirm, then deletes the stored YouTube API file and the user
        /// authorisation file. Files that do not exist are skipped.
        /// </summary>
        internal static void ClearYouTubeAuth(Window promptMessageOwner)
        {
            bool? answer = new MessageWindow("Are you sure you would like to clear your YouTube authorization?", "", "Yes", "No") { Owner = promptMessageOwner }.ShowDialog();
            // ShowDialog returns null when the dialog closes without a result. That case counts as
            // "No", so only an explicit true continues.
            if (answer == null || answer == false)
            {
                return;
            }

            // Start clearing
            string filePath = YouTubeLiveStreamPage.GetAPIFilePath();
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception ee)
                {
                    new MessageWindow("Unable to clear YouTube authorization API info.  Please try again.") { Owner = promptMessageOwner }.ShowDialog();
                    Logger.P("Exception: " + ee.Message);
                    // A failure on the API file shows a message and stops here, so the user auth
                    // file is left in place until the user retries.
                    return;
                }
            }

            filePath = YouTubeLiveStreamPage.GetUserAuthFilePath();
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception ee)
                {
                    // A failure on the second file is reported, but nothing remains to do
                    // afterwards, so there is no early return.
                    new MessageWindow("Unable to clear YouTube authorization user data.  Please try again.") { Owner = promptMessageOwner }.ShowDialog();
                    Logger.P("Exception: " + ee.Message);
                }
            }
        }

        /// <summary>
        /// Convenience overload for callers that only know the client index. The full overload
        /// looks up the window and the device from the shared dictionaries.
        /// </summary>
        internal static void CloseConnection(int index, bool disconnectCameFromCore)
        {
            CloseConnection(index, disconnectCameFromCore, null, null);
        }

        /// <summary>
        /// Removes every trace of the client index from the UI and the device collections. The
        /// device and window come from the arguments when given, otherwise from the first
        /// dictionary that holds the index, in this order: open windows, webcam windows,
        /// ConnectedDevices, and the waiting-on-prompt list. disconnectCameFromCore decides whether
        /// the server wrapper is also told to drop the client. The order of the steps matters:
        /// windows close before the device lists change, and the fullscreen, layout and live-stream
        /// checks read the collections only after the removals.
        /// </summary>
        internal static void CloseConnection(int index, bool disconnectCameFromCore, Device device, DeviceWindow deviceWindow)
        {
            Logger.P("[UX] Closed connection " + index + (device == null ? "" : ": " + device.Name));

            // Set only when a visible window is closed while others remain open. Re-tiling is then
            // done once, near the end.
            bool updateLayout = false;
            
            if (DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.ContainsKey(index))
            {
                if (deviceWindow == null)
                {
                    deviceWindow = DeviceWindow.OpenDeviceWindows[index];
                }

                if (device == null && deviceWindow != null)
                {
                    device = deviceWindow.Device;
                }

                // Closing a webcam client hides the header's "webcam on" image.
                if (device != null && device.Client != null && device.Client.DeviceType == (int)RFWinClientDeviceType.Webcam)
                {
                    MainWindowInstance.HeaderWebcamButtonWebcamOnImage.Visibility = Visibility.Hidden;
                }

                // The count includes the window being removed, so a count greater than 1 means at
                // least one other window will still be open.
                if (deviceWindow != null && deviceWindow.IsVisible && DeviceWindow.OpenDeviceWindows.Count > 1)
                {
                    updateLayout = true;
                }

                DeviceWindow.OpenDeviceWindows.Remove(index);
            }

            // Webcam windows are tracked in a separate dictionary, so a webcam device needs its
            // own removal. The window found there is used only when none was found among the open
            // windows.
            if (device != null
             && device.DeviceCategory == Device.DeviceCategories.Webcam
             && DeviceWindow.WebcamWindows != null
             && DeviceWindow.WebcamWindows.ContainsKey(index) == true)
            {
                if (deviceWindow == null)
                {
                    deviceWindow = DeviceWindow.WebcamWindows[index];
                }
                DeviceWindow.WebcamWindows.Remove(index);
            }

            // Close window (redundancy)
            if (deviceWindow != null)
            {
                // Alert window of connection closing
                deviceWindow.CloseConnection();
                // The local is nulled after the close, so later steps cannot touch the closed
                // window through it.
                deviceWindow = null;
            }

            if (MainWindowInstance.ConnectedDevices != null && MainWindowInstance.ConnectedDevices.ContainsKey(index))
            {
                if (device == null)
                {
                    device = MainWindowInstance.ConnectedDevices[index];
                }

                MainWindowInstance.ConnectedDevices.Remove(index);
            }

            // A device still waiting for approval is removed from the pending list, and from an
            // open prompt window as well, so that the prompt cannot approve a client that is gone.
            if (MainWindowInstance.ConnectedDevicesWaitingOnPrompt != null && MainWindowInstance.ConnectedDevicesWaitingOnPrompt.ContainsKey(index))
            {
                if (device == null)
                {
                    device = MainWindowInstance.ConnectedDevicesWaitingOnPrompt[index];
                }

                // At this point device may come from any of the lookups above, including this
                // dictionary.
                Logger.P("[UX] [APRVPRMT] Removing device " + device.Name + " from list of waiting on prompt (closing connection)");
                MainWindowInstance.ConnectedDevicesWaitingOnPrompt.Remove(index);

                // If prompt is open, update its device list
                if (MainWindowInstance.DevicePromptWindowInstance != null)
                {
                    MainWindowInstance.DevicePromptWindowInstance.RemoveDevice(index);
                }
            }

            // Update last connected time
            MainWindowInstance.UpdateDeviceLastConnectedTime(device);

            // Update devices
            // When the core reported the disconnect it already dropped the client, so the core is
            // only told to remove connections for closes started on this side.
            if (!disconnectCameFromCore)
            {
                // Debug devices skip both the core removal and the approved-device cleanup below.
                if (device == null || !device.IsDebugDevice)
                {
                    // Close client connection
                    bool isClosing = true;
                    // IsReflectorClosing is read under IsReflectorClosingLock. The local isClosing
                    // ends up true only when Reflector is not closing, and only then are the
                    // client's connections removed through the wrapper.
                    lock (MainWindowInstance.IsReflectorClosingLock)
                    {
                        if (IsReflectorClosing)
                        {
                            isClosing = false;
                        }
                    }
                    if (isClosing)
                    {
                        ServerWrapper.RemoveAllConnectionsForClient(index);
                    }
                    
                    // Is this device set to be remembered?
                    MainWindowInstance.RemovePromptedAndApprovedDevice(device);
                }
            }

            // This device was previously selected, so remove it
            if (MainWindowInstance.PreviouslySelectedDevice != null && device != null)
            {
                // The match is by reference or by client index, because the selected Device object
                // may be a different instance for the same connection.
                if (MainWindowInstance.PreviouslySelectedDevice == device || MainWindowInstance.PreviouslySelectedDevice.ClientIndex == device.ClientIndex)
                {
                    MainWindowInstance.PreviouslySelectedDevice = null;
                }
            }

            device = null;

            // Did we close the last connection while fullscreen?
            if (MainWindowInstance.IsFullScreen && MainWindowInstance.ConnectedDevices.Count == 0)
            {
                MainWindowInstance.SetFullScreenIsOpen(false);
            }

            // Update windows list if device window was closed, but others are still open
            if (updateLayout)
            {
                UpdateDeviceWindowLayout(true);
            }

            // No connections, so see if we need to close the LSS
            if (MainWindowInstance.ConnectedDevices != null && MainWindowInstance.ConnectedDevices.Count == 0)
            {
                // Close LSS instance
                if (MainWindowInstance.LiveStreamSetupWindowInstance != null)
                {
                    MainWindowInstance.LiveStreamSetupWindowInstance.IgnoreCloseWarning = true;
                    MainWindowInstance.LiveStreamSetupWindowInstance.Close();
                }

                // If still live streaming, end the live stream
                if (IsLiveStreaming)
                {
                    SetIsLiveStreaming(false, true);
                }

                MainWindowInstance.UpdateDimmer(true);

                if (MainWindowInstance.DittoMainWindowInstance != null)
                {
                    MainWindowInstance.DittoMainWindowInstance.RefreshSignageAsync();
                }
            }

            // The device list refresh runs on every path, so the UI reflects all of the removals
            // above.
            MainWindowInstance.RefreshConnectedDevicesList();
        }

        internal static void CloseBecauseOfAppSessionEnding()
        {
            MainWindowInstance.CloseReflector();
        }

        internal static void CloseBecauseOfUpdating()
        {
            Logger.P("[UX] [Update] [CLOSE] Closing because of installing an update");
            MainWindowInstance.CloseReflector();
        }

        /// <summary>
        /// Builds the menu items for choosing a device frame. Each item's Tag is a KeyValuePair of
        /// the device and the chosen DeviceFrame, and the frame is null for "No Frame". Alternate
        /// frames are grouped by device type: an iPod gets one flat list, several types get one
        /// submenu per type, and a single type gets a flat list. Returns null when the device is
        /// null or no frame can be resolved.
        /// </summary>
        internal static List<MenuItem> GenerateFrameSelectionContextMenu(Device device, RoutedEventHandler frameSelectionClickEventHandler, RoutedEventHandler noFrameSelectionClickEventHandler)
        {
            if (device == null)
            {
                return null;
            }

            // Without a current frame, the default frame for the device category's default type is
            // used only as the source of alternate frames. The device itself is not changed.
            DeviceFrame frame = device.Frame;
            if (frame == null)
            {
                frame = DeviceFrame.GetDefaultDeviceFrame(Device.GetDefaultDeviceTypeByCategory(device.DeviceCategory));
            }

            if (frame == null)
            {
                return null;
            }

            List<Device.DeviceTypes> availableDeviceTypes = new List<Device.DeviceTypes>();
            // Builds a distinct list of device types in DeviceTypeOrderingIndex order. This list
            // fixes both the order of the submenus and whether submenus are used at all.
            foreach (DeviceFrame dvcFrm in frame.AlternateDeviceFrames.OrderBy((DeviceFrame f) => f.DeviceTypeOrderingIndex))
            {
                if (!availableDeviceTypes.Contains(dvcFrm.DeviceType))
                {
                    availableDeviceTypes.Add(dvcFrm.DeviceType);
                }
            }

            var items = new List<MenuItem>();

            // No Frame Option
            if (noFrameSelectionClickEventHandler != null)
            {
                MenuItem noFrameMenuItem = new MenuItem();
                noFrameMenuItem.Header = "No Frame";
                noFrameMenuItem.Tag = new KeyValuePair<Device, DeviceFrame>(device, null);
                noFrameMenuItem.IsCheckable = true;
                if (!device.IsFrameShown)
                {
                    noFrameMenuItem.IsChecked = true;
                }
                noFrameMenuItem.Click += noFrameSelectionClickEventHandler;
                items.Add(noFrameMenuItem);
            }
            
            // iPod devices list only the iPod frames, sorted by ordering index and then by name,
            // with each header reading type name and colour.
            if (device.DeviceCategory == Device.DeviceCategories.iPod)
            {
                // Always show iPod as a single header in the menu
                IEnumerable<DeviceFrame> iPodFrames = frame.AlternateDeviceFrames.Where((DeviceFrame dvcFrm) => dvcFrm.DeviceType == Device.DeviceTypes.iPod);

                if (iPodFrames != null && iPodFrames.Any())
                {
                    foreach (DeviceFrame childFrame in iPodFrames.OrderBy((DeviceFrame f) => f.DeviceTypeOrderingIndex).ThenBy((DeviceFrame t) => t.Name))
                    {
                        MenuItem deviceTypeMenuItem = new MenuItem();

                        Image iconImage = new Image();
                        iconImage.Source = childFrame.IconSource;

                        // Icons are 17 by 17 on Windows 7 or later and 25 by 25 on older systems.
                        // The same rule repeats in each branch below.
                        if (SquirrelsWindowsEnvironment.CheckOsVersionMeetsMinimum(SquirrelsWindowsEnvironment.WindowsVersions.Seven))
                        {
                            iconImage.Height = 17d;
                            iconImage.Width = 17d;
                        }
                        else
                        {
                            iconImage.Height = 25d;
                            iconImage.Width = 25d;
                        }

                        deviceTypeMenuItem.Icon = iconImage;

                        deviceTypeMenuItem.Header = Device.GetDeviceTypeName(Device.DeviceTypes.iPod) + ": " + DeviceFrame.GetDeviceColorName(childFrame.DeviceColor);
                        deviceTypeMenuItem.Tag = new KeyValuePair<Device, DeviceFrame>(device, childFrame);
                        deviceTypeMenuItem.Click += frameSelectionClickEventHandler;
                        items.Add(deviceTypeMenuItem);
                    }
                }
            }
            else
            {
                // The ratio text is computed once from the current frame's type and the client's
                // device type. It is then appended to every cast type header, both submenu and
                // item.
                string castRatioString = "";
                if (Device.IsCastDeviceType(frame.DeviceType))
                {
                    Device.CastDeviceRatio ratio = Device.GetCastDeviceRatioByClientDeviceType(device.ClientConnectionDeviceType);
                    castRatioString = Device.GetCastRatioString(ratio);
                }

                // With more than one type, each type becomes a parent item whose ItemsSource holds
                // its frames sorted by name. A type without frames gets no parent item.
                if (availableDeviceTypes.Count > 1)
                {
                    foreach (Device.DeviceTypes deviceType in availableDeviceTypes)
                    {
                        MenuItem deviceTypeMenuItem = new MenuItem();

                        if (Device.IsCastDeviceType(deviceType))
                        {
                            deviceTypeMenuItem.Header = Device.GetDeviceTypeName(deviceType) + " " + castRatioString;
                        }
                        else
                        {
                            deviceTypeMenuItem.Header = Device.GetDeviceTypeName(deviceType);
                        }

                        var subItems = new List<MenuItem>();
                        IEnumerable<DeviceFrame> childrenFrames = frame.AlternateDeviceFrames.Where((DeviceFrame dvcFrm) => dvcFrm.DeviceType == deviceType);

                        if (childrenFrames != null && childrenFrames.Any())
                        {
                            foreach (DeviceFrame childFrame in childrenFrames.OrderBy((DeviceFrame f) => f.Name))
                            {
                                MenuItem deviceFrameMenuItem = new MenuItem();

                                Image iconImage = new Image();
                                iconImage.Source = childFrame.IconSource;

                                if (SquirrelsWindowsEnvironment.CheckOsVersionMeetsMinimum(SquirrelsWindowsEnvironment.WindowsVersions.Seven))
                                {
                                    iconImage.Height = 17d;
                                    iconImage.Width = 17d;
                                }
                                else
                                {
                                    iconImage.Height = 25d;
                                    iconImage.Width = 25d;
                                }

                                deviceFrameMenuItem.Icon = iconImage;

                                if (Device.IsCastDeviceType(deviceType))
                                {
                                    deviceFrameMenuItem.Header = Device.GetDeviceTypeName(deviceType) + " " + castRatioString + ": " + DeviceFrame.GetDeviceColorName(childFrame.DeviceColor);
                                }
                                else
                                {
                                    deviceFrameMenuItem.Header = Device.GetDeviceTypeName(deviceType) + ": " + DeviceFrame.GetDeviceColorName(childFrame.DeviceColor);
                                }

                                deviceFrameMenuItem.Tag = new KeyValuePair<Device, DeviceFrame>(device, childFrame);
                                deviceFrameMenuItem.Click += frameSelectionClickEventHandler;
                                subItems.Add(deviceFrameMenuItem);
                            }

                            deviceTypeMenuItem.ItemsSource = subItems;
                            items.Add(deviceTypeMenuItem);
                        }
                    }
                }
                else
                {
                    // With exactly one type, the frames are added at the top level with no parent
                    // item.
                    Device.DeviceTypes deviceType = availableDeviceTypes[0];

                    IEnumerable<DeviceFrame> childrenFrames = frame.AlternateDeviceFrames.Where((DeviceFrame dvcFrm) => dvcFrm.DeviceType == deviceType);

                    if (childrenFrames != null && childrenFrames.Any())
                    {
                        foreach (DeviceFrame childFrame in childrenFrames.OrderBy((DeviceFrame f) => f.Name))
                        {
                            MenuItem deviceFrameMenuItem = new MenuItem();

                            Image iconImage = new Image();
                            iconImage.Source = childFrame.IconSource;

                            if (SquirrelsWindowsEnvironment.CheckOsVersionMeetsMinimum(SquirrelsWindowsEnvironment.WindowsVersions.Seven))
                            {
                                iconImage.Height = 17d;
                                iconImage.Width = 17d;
                            }
                            else
                            {
                                iconImage.Height = 25d;
                                iconImage.Width = 25d;
                            }

                            deviceFrameMenuItem.Icon = iconImage;

                            if (Device.IsCastDeviceType(deviceType))
                            {
                                deviceFrameMenuItem.Header = Device.GetDeviceTypeName(deviceType) + " " + castRatioString + ": " + DeviceFrame.GetDeviceColorName(childFrame.DeviceColor);
                            }
                            else
                            {
                                deviceFrameMenuItem.Header = Device.GetDeviceTypeName(deviceType) + ": " + DeviceFrame.GetDeviceColorName(childFrame.DeviceColor);
                            }

                            deviceFrameMenuItem.Tag = new KeyValuePair<Device, DeviceFrame>(device, childFrame);
                            deviceFrameMenuItem.Click += frameSelectionClickEventHandler;
                            items.Add(deviceFrameMenuItem);
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Builds the header audio menu: a voice-over volume slider at the top, a separator, a
        /// "None" entry, and one checkable entry per audio input device. The caller's handlers are
        /// attached to the slider and to every device entry, and each device entry's Tag carries
        /// its RFWinAudioInputDevice.
        /// </summary>
        internal static ContextMenu GenerateHeaderAudioContextMenu(RoutedEventHandler audioMenuItemClickEventHandler, RoutedPropertyChangedEventHandler<double> voiceOverVolumeSliderValueChangedEventHandler)
        {
            ContextMenu contextMenu = new ContextMenu();

            // A pack URI into this assembly's compiled resources. The assembly name is read at run
            // time so the path follows the executing assembly.
            Uri resourceUri = new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/" + "Resources/Menu/volume-up.png", UriKind.RelativeOrAbsolute);
            BitmapImage imageSource = new BitmapImage(resourceUri);
            Image icon = new Image();
            icon.Source = imageSource;
            icon.Width = 20d;
            icon.Height = 20d;

            Slider slider = new Slider();
            slider.Width = 150;
            slider.Maximum = 100;
            slider.Minimum = 0;
            // The setting is stored as a fraction and the slider runs from 0 to 100, so 0.35 shows
            // as 35. A NaN setting falls back to 50.
            if(!double.IsNaN(ReflectorSettings.VoiceOverVolume))
            {
                slider.Value = ReflectorSettings.VoiceOverVolume * 100;
            }
            else
            {
                slider.Value = 50;
            }
            slider.ValueChanged += voiceOverVolumeSliderValueChangedEventHandler;

            MenuItem voiceOverVolumeMenuItem = new MenuItem();
            voiceOverVolumeMenuItem.Icon = icon;
            voiceOverVolumeMenuItem.Header = slider;
            voiceOverVolumeMenuItem.IsCheckable = false;
            // StaysOpenOnClick keeps the menu open while the slider is dragged.
            voiceOverVolumeMenuItem.StaysOpenOnClick = true;

            contextMenu.Items.Add(voiceOverVolumeMenuItem);
            contextMenu.Items.Add(new Separator());

            MenuItem noneMenuItem = new MenuItem();
            noneMenuItem.IsCheckable = true;
            noneMenuItem.Header = Reflector.Properties.Resources.None;
            noneMenuItem.Click += audioMenuItemClickEventHandler;
            contextMenu.Items.Add(noneMenuItem);

            List<RFWinAudioInputDevice> devices = GetAudioInputDevices();

            bool anySelected = false;
            if (devices != null && devices.Count > 0)
            {
                foreach (RFWinAudioInputDevice device in devices)
                {
                    MenuItem deviceMenuItem = new MenuItem();
                    deviceMenuItem.IsCheckable = true;
                    deviceMenuItem.IsChecked = device.IsSelected;
                    deviceMenuItem.Header = device.Name;
                    deviceMenuItem.Tag = device;
                    deviceMenuItem.Click += audioMenuItemClickEventHandler;
                    contextMenu.Items.Add(deviceMenuItem);

                    if (device.IsSelected)
                    {
                        anySelected = true;
                    }
                }
            }

            // "None" is checked only when no device reports IsSelected, including when the device
            // list is null or empty.
            noneMenuItem.IsChecked = !anySelected;
            return contextMenu;
        }

        /// <summary>
        /// Refreshes AudioInputDevices and then returns a snapshot list sorted by name, so later
        /// changes to the dictionary do not alter the returned list.
        /// </summary>
        internal static List<RFWinAudioInputDevice> GetAudioInputDevices()
        {
            UpdateAudioInputDevices();

            return AudioInputDevices.Values.OrderBy((RFWinAudioInputDevice f) => f.Name).ToList();
        }

        /// <summary>
        /// Reads a value from the server wrapper's key-value store, optionally from its secure
        /// area. An empty key, or no wrapper yet, returns null without calling the wrapper.
        /// </summary>
        internal static string GetKVStoreValue(string key, bool useSecure)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            if (ServerWrapper == null)
            {
                return null;
            }

            return ServerWrapper.GetValueFromSQKVStore(key, useSecure);
        }

        internal static List<Dictionary<string, int>> PreCacheStatus()
        {
            return MainWindowInstance.GetPreCacheStatus();
        }

        /// <summary>
        /// Refreshes WebcamDevices and then returns its devices as a new list sorted by name.
        /// </summary>
        internal static List<RFWinWebcamDevice> GetWebcamDevices()
        {
            UpdateWebcamDevices();

            return WebcamDevices.Values.OrderBy((RFWinWebcamDevice f) => f.Name).ToList();
        }

        internal static void PauseVideo(Device device)
        {
            MainWindowInstance.PauseVideoForDevice(device);
        }

        internal static void PlayVideo(Device device)
        {
            MainWindowInstance.PlayVideoForDevice(device);
        }

        /// <summary>
        /// Sets every open window's recording state to record. Only windows that are streaming and
        /// whose device is not already in that state are changed, so a repeated call does nothing
        /// more.
        /// </summary>
        private static void RecordAll(bool record)
        {
            if (DeviceWindow.OpenDeviceWindows == null || DeviceWindow.OpenDeviceWindows.Count < 1)
            {
                return;
            }

            foreach (DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values)
            {
                if (deviceWindow.Device.IsRecording != record && deviceWindow.StreamingState == RFServerWrapperCurrentlyStreaming.Streaming)
                {
                    deviceWindow.SetRecording(record);
                }
            }
        }

        /// <summary>
        /// Rebuilds NetworkInterfaces from the wrapper, in name order. If the wrapper returns no
        /// interfaces the field becomes null instead of an empty dictionary, so readers must check
        /// for null.
        /// </summary>
        internal static void RefreshNetworkInterfaces()
        {
            List<RFWinNetworkInterface> nics = ServerWrapper.GetNetworkInterfaces();

            if (nics == null || nics.Count < 1)
            {
                NetworkInterfaces = null;
                return;
            }
            NetworkInterfaces = new Dictionary<string, RFNetworkInterface>();

            RFNetworkInterface newNic;
            foreach (RFWinNetworkInterface nic in nics.OrderBy((RFWinNetworkInterface f) => f.Name))
            {
                newNic = new RFNetworkInterface(nic);
                // When the settings do not restrict the app to specific interfaces, every
                // interface is marked enabled. Otherwise IsEnabled keeps whatever
                // RFNetworkInterface set.
                if (!ReflectorSettings.UseSpecificNetworkInterfaces)
                {
                    newNic.IsEnabled = true;
                }
                // The dictionary is keyed by Id; Dictionary.Add throws if two interfaces report
                // the same Id.
                NetworkInterfaces.Add(newNic.Id, newNic);
            }
        }

        /// <summary>
        /// Queued at Background priority on the application dispatcher. The preferences window is
        /// refreshed only if it is open when the action runs.
        /// </summary>
        internal static void RefreshPairedRemotes()
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (MainWindowInstance.PreferencesWindowInstance != null)
                {
                    MainWindowInstance.PreferencesWindowInstance.RefreshPairedRemotes();
                }
            }));
        }

        /// <summary>
        /// The DirectX dump is forwarded only when the classic renderer is in use.
        /// </summary>
        internal static void RendererDumpDirectX()
        {
            if (!App.UseClassicRenderer)
            {
                return;
            }

            ServerWrapper.RendererDumpDirectX();
        }

        internal static void RendererLock(RFServerWrapper.RFWinClientConnection client)
        {
            if (!App.UseClassicRenderer)
            {
                return;
            }

            ServerWrapper.RendererLock(client);
        }

        /// <summary>
        /// The mirroring and video calls that take only a client index, unlike those taking a
        /// connection, forward with no classic-renderer check.
        /// </summary>
        internal static void RendererMirroringForceRebuild(int clientIndex)
        {
            ServerWrapper.RendererMirroringForceRebuild(clientIndex);
        }

        /// <summary>
        /// The pointer starts as IntPtr.Zero and is filled through the ref parameter. The caller
        /// gets Zero if the wrapper writes nothing to it.
        /// </summary>
        internal static IntPtr RendererMirroringGetBackBuffer(int clientIndex)
        {
            IntPtr backBuffer = IntPtr.Zero;
            ServerWrapper.RendererMirroringGetBackBuffer(clientIndex, ref backBuffer);
            return backBuffer;
        }

        /// <summary>
        /// Returns false without asking the wrapper when the classic renderer is off, so callers
        /// treat the back buffer as clean.
        /// </summary>
        internal static bool RendererMirroringGetBackBufferDirty(RFServerWrapper.RFWinClientConnection client)
        {
            if (!App.UseClassicRenderer)
            {
                return false;
            }

            return ServerWrapper.RendererMirroringGetBackBufferDirty(client);
        }

        internal static bool RendererMirroringRender(int clientIndex)
        {
            return ServerWrapper.RendererMirroringRender(clientIndex);
        }

        /// <summary>
        /// The render request is sent only for the classic renderer; otherwise the call does
        /// nothing.
        /// </summary>
        internal static void RendererMirroringRequestRender(RFServerWrapper.RFWinClientConnection client)
        {
            if (!App.UseClassicRenderer)
            {
                return;
            }

            ServerWrapper.RendererMirroringRequestRender(client);
        }

        internal static bool RendererMirroringSetAdapterPoint(int clientIndex, int xPoint, int yPoint)
        {
            return ServerWrapper.RendererMirroringSetAdapterPoint(clientIndex, xPoint, yPoint);
        }

        /// <summary>
        /// Forwards to RendererMirroringSetWindowSize, so the size given is the window size passed
        /// to the mirroring renderer.
        /// </summary>
        internal static bool RendererMirroringSetSize(int clientIndex, int width, int height)
        {
            return ServerWrapper.RendererMirroringSetWindowSize(clientIndex, width, height);
        }

        /// <summary>
        /// Releases what RendererLock acquired for the same client. Both calls use the same
        /// classic-renderer gate, so they are either both skipped or both forwarded.
        /// </summary>
        internal static void RendererUnlock(RFServerWrapper.RFWinClientConnection client)
        {
            if (!App.UseClassicRenderer)
            {
                return;
            }

            ServerWrapper.RendererUnlock(client);
        }

        internal static void RendererVideoForceRebuild(int clientIndex)
        {
            ServerWrapper.RendererVideoForceRebuild(clientIndex);
        }

        /// <summary>
        /// Same pattern as the mirroring back buffer: the result stays IntPtr.Zero unless the
        /// wrapper writes to the ref parameter.
        /// </summary>
        internal static IntPtr RendererVideoGetBackBuffer(int clientIndex)
        {
            IntPtr backBuffer = IntPtr.Zero;
            ServerWrapper.RendererVideoGetBackBuffer(clientIndex, ref backBuffer);
            return backBuffer;
        }

        /// <summary>
        /// Returns false without asking the wrapper when the classic renderer is off.
        /// </summary>
        internal static bool RendererVideoGetBackBufferDirty(RFServerWrapper.RFWinClientConnection client)
        {
            if (!App.UseClassicRenderer)
            {
                return false;
            }

            return ServerWrapper.RendererVideoGetBackBufferDirty(client);
        }

        internal static bool RendererVideoRender(int clientIndex)
        {
            return ServerWrapper.RendererVideoRender(clientIndex);
        }

        /// <summary>
        /// Forwarded only for the classic renderer, like the mirroring render request.
        /// </summary>
        internal static void RendererVideoRequestRender(RFServerWrapper.RFWinClientConnection client)
        {
            if (!App.UseClassicRenderer)
            {
                return;
            }

            ServerWrapper.RendererVideoRequestRender(client);
        }

        #endregion
    }
}
