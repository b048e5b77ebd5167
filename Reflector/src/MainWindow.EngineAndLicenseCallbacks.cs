/*
 * Turns notifications from the server wrapper and from license validation into changes to the main
 * window, its child windows and the stored license settings. Most callbacks hand their work to the
 * application dispatcher. Invoke is used where the caller should wait for the UI work to finish,
 * and BeginInvoke at DataBind or Background priority where it can return at once. Most
 * remote-update callbacks follow the same path: ignore one device type, require a connected
 * director, refresh the Device through UpdateDeviceWithClientInfo, then forward the change to the
 * DeviceWindow registered under its ClientIndex. Recorder callbacks share
 * RecordingProgressWindowInstance, which is created when recording reaches Processing, is fed
 * progress and files, and is force-closed on Closed.
 */
using RFServerWrapper;
using Squirrels;
using SquirrelsWPFControls;
using SquirrelsWPFObjects;
using SquirrelsWPFUpdater;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Interop;

namespace Reflector {
    public partial class MainWindow : Window, IRFServerWrapperCallback, ISQLicenseValidationCallback {
        // RFServerWrapperCallback Methods ============

        public void RFServerWrapperDisplayCaptureToggled(bool enabled) {
            // Runs synchronously on the UI thread, so the capture flag, the overlay grid and the
            // sleep state are all updated before the caller continues.
            Application.Current.Dispatcher.Invoke((Action)(() => {
                IsCapturingScreen = enabled;
                if (enabled)
                    PushingScreenGrid.Visibility = Visibility.Visible;
                else
                    PushingScreenGrid.Visibility = Visibility.Collapsed;

                // The sleep state follows the capture flag, so enabling capture and refreshing
                // sleep behaviour happen together in one step.
                RefreshSleepState(enabled);
            }));
        }

        public void RFServerAudioInputDeviceUpdated() {
            // Unlike its neighbours, this callback does not dispatch; UpdateAudioInputDevices runs
            // on whatever thread raised it.
            UpdateAudioInputDevices();
        }

        public void RFServerWrapperHideOnScreenCode() {
            // Returns before dispatching when the window is closing, so no UI work is queued
            // during shutdown.
            if (IsReflectorClosing)
                return;
            // Only closes an existing on-screen code window; if none is open, nothing happens.
            Application.Current.Dispatcher.Invoke((Action)(() => {
                // Hide it
                if (this.OnScreenWindowInstance != null) {
                    this.OnScreenWindowInstance.Close();
                }
            }));            
        }

        public void RFServerWrapperInvalidateTrial() {
            Application.Current.Dispatcher.Invoke((Action)(() => {
                // Expires the license in both the registry settings and the license object, so
                // both agree that the trial is over.
                ReflectorRegistrySettings.ForceExpireLicense();
                ReflectorLicense.ExpireTrial();

                // A pending import-settings message is closed because it no longer applies once
                // the trial is invalidated.
                if (this.ImportSettingsMessageWindow != null) {
                    this.ImportSettingsMessageWindow.Close();
                }
            }));
        }
        
        public void RFServerWarapperLicenseClearErrorMessage() {
            // Passing null to ShowErrorMessage is the way an error shown in the trial window is
            // cleared.
            if (this.TrialWindowInstance != null) {
                this.TrialWindowInstance.ShowErrorMessage(null);
            }
        }

        public void RFServerWrapperLicenseForWrongOS() {
            // Because this is a synchronous Invoke and the fallback dialog is modal, the calling
            // thread stays blocked until the user dismisses the message.
            Application.Current.Dispatcher.Invoke((Action)(() => {
                string message = "The key you entered is for activation on a different operating system.";
                // An open trial window shows the message inline; otherwise a standalone modal
                // MessageWindow is used.
                if (this.TrialWindowInstance != null) {
                    this.TrialWindowInstance.ShowErrorMessage(message);
                }
                else {
                    var errorWindow = new MessageWindow(message);
                    // WPF throws when Owner is set to a window that has never been shown, so
                    // ownership is only assigned while this window is visible.
                    if (this.IsVisible) {
                        errorWindow.Owner = this;
                    }
                    errorWindow.ShowDialog();
                }
            }));
        }

        public void RFServerWrapperLicenseForWrongProduct() {
            // Same flow as the wrong-OS callback, with only the message text changed: inline in
            // the trial window if open, else a blocking modal dialog.
            Application.Current.Dispatcher.Invoke((Action)(() => {
                string message = "The key you entered is for a different product.";
                if (this.TrialWindowInstance != null) {
                    this.TrialWindowInstance.ShowErrorMessage(message);
                }
                else {
                    var errorWindow = new MessageWindow(message);
                    if (this.IsVisible) {
                        errorWindow.Owner = this;
                    }
                    errorWindow.ShowDialog();
                }
            }));
        }

        public void RFServerWrapperLicenseForWrongVersion() {
            // Same flow as the wrong-OS callback, with a version-mismatch message.
            Application.Current.Dispatcher.Invoke((Action)(() => {
                string message = "The key you entered is for a different version.";
                if (this.TrialWindowInstance != null) {
                    this.TrialWindowInstance.ShowErrorMessage(message);
                }
                else {
                    var errorWindow = new MessageWindow(message);
                    if (this.IsVisible) {
                        errorWindow.Owner = this;
                    }
                    errorWindow.ShowDialog();
                }
            }));
        }

        public void RFServerWrapperMirroringDidSetClientFrame(RFWinClientConnection clientConnection) {
            // Connections with this DeviceType are ignored before any UI work is queued; the same
            // check opens every remote-update callback below.
            if (clientConnection.DeviceType == 536870912) {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() => {
                // UpdateDeviceWithClientInfo refreshes the tracked Device from the connection and
                // marks it Mirroring; a null result means the device is not in the main device
                // list.
                Device updatedDevice = this.UpdateDeviceWithClientInfo(clientConnection, Device.DeviceStates.Mirroring);
                if (updatedDevice != null) {
                    // Set the current state to nothing.  When the device window opens, it will tell us what may be streaming.
                    if (updatedDevice.Client.CurrentlyStreaming == (int)RFWinClientMediaStreaming.eRFWinClientMediaStreamingBusyMirroring)
                    {
                        // A BusyMirroring value is lowered to plain Mirroring; any other streaming
                        // value is left untouched.
                        updatedDevice.Client.CurrentlyStreaming = (int)RFWinClientMediaStreaming.eRFWinClientMediaStreamingMirroring;
                    }

                    // Create a device window
                    CreateOrUpdateDeviceWindow(updatedDevice);
                }
                else {
                    // Waiting on prompt
                    if (ConnectedDevicesWaitingOnPrompt.ContainsKey(clientConnection.Index)) {
                        // A device still waiting for the connection prompt gets the same
                        // BusyMirroring to Mirroring change, but no window is created for it yet.
                        Device selectedDevice = ConnectedDevicesWaitingOnPrompt[clientConnection.Index];
                        if (selectedDevice.Client.CurrentlyStreaming == (int)RFWinClientMediaStreaming.eRFWinClientMediaStreamingBusyMirroring)
                            selectedDevice.Client.CurrentlyStreaming = (int)RFWinClientMediaStreaming.eRFWinClientMediaStreamingMirroring;
                    }
                }
            }));
        }

        public void RFServerWrapperRecorderChangedState(RFServerWrapperRecorderState previousState, RFServerWrapperRecorderState nextState) {
            // Builds a log line such as "Recorder (LiveStreaming) changed state: Processing -->
            // Closed" when live streaming; the prefix Replace strips the enum type name if
            // ToString includes it.
            string message = "Recorder ";
            message += (IsLiveStreaming) ? "(LiveStreaming) " : "";

            message += "changed state: " + previousState.ToString().Replace("RFServerWrapperRecorderState", "") + " --> " + nextState.ToString().Replace("RFServerWrapperRecorderState", "");
            Logger.P("[UX] [RCRD] " + message);

            // Dispatcher.Invoke passes exceptions from its delegate back to the caller, so this
            // catch covers the Processing branch; work queued with BeginInvoke for Closed runs
            // later and outside it.
            try {
                if (nextState == RFServerWrapperRecorderState.Processing) {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, (Action)(() => {
                        if (IsLiveStreaming) {
                            bool hasDeviceWindowsStillRecording = false;
                            // Live streaming ends only when no open device window is still
                            // recording; a single recording window keeps the stream going.
                            foreach (DeviceWindow selectedDeviceWindow in DeviceWindow.OpenDeviceWindows.Values) {
                                if (selectedDeviceWindow.Device.IsRecording) {
                                    hasDeviceWindowsStillRecording = true;
                                }
                            }

                            if (!hasDeviceWindowsStillRecording) {
                                Logger.P("[UX] [RCRD] Recorder says we're done livestreaming");
                                // The stream is marked stopped before the setup window is told to
                                // end it.
                                SetIsLiveStreaming(false, false);

                                if (this.LiveStreamSetupWindowInstance != null) {
                                    this.LiveStreamSetupWindowInstance.EndLiveStream(false);
                                }
                            }
                        }
                        else {
                            Logger.V("[UX] [RCRD] Setting up recording progress window");
                            // The progress window is created only once and reused; its Closed
                            // handler is attached only when it is created, so repeated Processing
                            // states do not stack handlers.
                            if (this.RecordingProgressWindowInstance == null) {
                                this.RecordingProgressWindowInstance = new RecordingProgressWindow();

                                if (this.IsVisible) {
                                    this.RecordingProgressWindowInstance.Owner = this;
                                }

                                this.RecordingProgressWindowInstance.Closed += RecordingProgressWindowInstance_Closed;
                            }

                            this.RecordingProgressWindowInstance.Show();
                            this.RecordingProgressWindowInstance.Activate();
                            // Show, Activate, then Topmost brings the progress window to the front
                            // and keeps it above the other windows.
                            this.RecordingProgressWindowInstance.Topmost = true;
                        }
                    }));
                }
                else if (nextState == RFServerWrapperRecorderState.Closed) {
                    // Queued rather than invoked, so the recorder's thread does not wait for the
                    // progress window to close.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() => {
                        if (this.RecordingProgressWindowInstance != null) {
                            this.RecordingProgressWindowInstance.ForceClose();
                        }
                    }));
                }
            }
            catch (Exception ex) {
                Logger.P("[UX] [RCRD] Exception in recording changing state: " + ex.Message);
            }
        }

        public void RFServerWrapperRecorderHasAuxiliaryFiles(string[] paths) {
            // Files are handed over only when a progress window exists; otherwise the paths are
            // dropped without logging.
            if (this.RecordingProgressWindowInstance != null) {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, (Action)(() => {
                    this.RecordingProgressWindowInstance.SaveAuxiliaryFiles(paths);
                }));
            }
        }

        public void RFServerWrapperRecorderHasFile(string path, string extension) {
            Logger.V("Recording file ready to save");

            // Synchronous, so the recorder waits until SaveFile returns before it continues.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.DataBind, (Action)(() => {
                if (this.RecordingProgressWindowInstance != null) {
                    this.RecordingProgressWindowInstance.SaveFile(path, extension);
                }
                else {
                    Logger.V("UNABLE TO SAVE: Recording progress window has been closed.");
                }
            }));
        }

        /// <summary>
        /// Fills the ref outputs with an image for the named skin theme; for an unknown theme all
        /// four are set to null or zero so the caller can detect the failure.
        /// </summary>
        public void RFServerWrapperRecorderNeedsSkinTheme(string skinTheme, ref byte[] data, ref int size, ref int width, ref int height, bool smallSkin) {
            DeviceFrame selectedDeviceFrame = DeviceFrame.GetDeviceFrameFromString(skinTheme);
            if (selectedDeviceFrame == null) {
                data = null;
                size = 0;
                width = 0;
                height = 0;
                return;
            }

            // The small skin is PNG-encoded icon bytes, with size equal to the encoded length and
            // width and height taken from the ImageSource in device-independent units.
            if (smallSkin) {
                ImageSource imageSource = selectedDeviceFrame.IconSource;
                BitmapSource bitmapSource = imageSource as BitmapSource;

                PngBitmapEncoder encoder = new PngBitmapEncoder();

                encoder.Frames.Add(BitmapFrame.Create(bitmapSource));

                byte[] bit = null;
                // The encoder writes into an in-memory stream, and ToArray copies the finished PNG
                // bytes out before the stream is disposed.
                using (MemoryStream stream = new MemoryStream()) {
                    encoder.Save(stream);
                    bit = stream.ToArray();
                }

                if (bit == null) {
                    data = null;
                    size = 0;
                    width = 0;
                    height = 0;
                    return;
                }

                data = bit;
                size = bit.Length;
                width = (int)imageSource.Width;
                height = (int)imageSource.Height;
            }
            else {
                ImageSource frameSource = selectedDeviceFrame.FrameImageSource;
                Uri frameUri = selectedDeviceFrame.GetFrameImageSourceUri();

                // The frame is decoded directly from its source URI, so the pixel data comes from
                // the image file at its native size.
                var frame = BitmapFrame.Create(frameUri);
            
                // Bytes per row: for example, 32 bits per pixel and 100 pixels wide give 4 * 100 =
                // 400 bytes; 200 rows then give a 80000-byte buffer.
                var stride = frame.PixelWidth * (frame.Format.BitsPerPixel / 8);
                var memoryBlockSize = stride * frame.PixelHeight;

                var pixels = new byte[memoryBlockSize];
                frame.CopyPixels(pixels, stride, 0);

                // Sending BGR instead of RGB
                for (int i = 0; i < memoryBlockSize; i += 4) {
                    byte R = pixels[i + 0];
                    byte B = pixels[i + 2];
                    pixels[i + 0] = B;
                    pixels[i + 2] = R;
                }
                // Done

                data = pixels;
                // Size is the whole raw buffer, stride times height, not a compressed length.
                size = memoryBlockSize;
                width = frame.PixelWidth;
                height = frame.PixelHeight;
            }
        }

        public void RFServerWrapperRecorderProgress(ulong writtenPackets, ulong totalPackets) {
            if (this.RecordingProgressWindowInstance != null) {
                // Progress updates are queued rather than waited on, so frequent reports do not
                // stall the recorder; the bound progressModel values refresh the window.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() => {
                    this.RecordingProgressWindowInstance.progressModel.Written = writtenPackets;
                    this.RecordingProgressWindowInstance.progressModel.Total = totalPackets;
                }));
            }
        }

        public void RFServerWrapperRemoteAuthorization(string remoteName, int remoteId) {
            Application.Current.Dispatcher.Invoke((Action)(() => {
                // A remoteId of -1 closes the pairing window; any other id opens it for that
                // remote, with special characters in the name converted first.
                if (remoteId == -1) {
                    this.CloseRemotePairingWindow();
                }
                else {
                    this.ShowRemotePairingWindow(SquirrelsConversion.ConvertSpecialChars(remoteName, true), remoteId);
                }
            }));
        }

        public void RFServerWrapperRemoteDidConnect(string remoteName, int remoteIndex) {
            // Connect and disconnect both trigger the same refresh of the paired remotes and of
            // the director and student indicators.
            Application.Current.Dispatcher.Invoke((Action)(() => {
                RefreshPairedRemotes();
                this.RefreshDirectorConnectedIndicator();
                this.RefreshStudentConnectedIndicator();
            }));
        }

        public void RFServerWrapperRemoteDidDisconnect(int remoteIndex) {
            Application.Current.Dispatcher.Invoke((Action)(() => {
                RefreshPairedRemotes();
                this.RefreshDirectorConnectedIndicator();
                this.RefreshStudentConnectedIndicator();
            }));
        }

        public void RFServerWrapperRemoteUpdateVisibility(RFWinClientConnection clientConnection) {
            if (clientConnection.DeviceType == 536870912) {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() => {
                // The director check runs when the queued work executes, not when the callback
                // arrived, so updates that arrive after the director leaves are dropped.
                if (!ServerWrapper.IsDirectorConnected()) {
                    return;
                }
                Logger.P("Remote updated device visibility");
                Device updatedDevice = this.UpdateDeviceWithClientInfo(clientConnection);
                if (updatedDevice != null) {
                    // The visibility reported by the client is applied to the local device.
                    this.SetDeviceVisibility(updatedDevice, updatedDevice.ClientIsVisible, false);
                }
            }));
        }

        public void RFServerWrapperRemoteUpdateEmphasize(RFWinClientConnection clientConnection) {
            if (clientConnection.DeviceType == 536870912) {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() => {
                if (!ServerWrapper.IsDirectorConnected()) {
                    return;
                }

                Device updatedDevice = this.UpdateDeviceWithClientInfo(clientConnection);
                if (updatedDevice != null) {
                    // ToggleDeviceIsEmphasized flips the state, so it is called only when the
                    // local emphasis differs from the connection's; calling it every time would
                    // undo a matching state.
                    if (updatedDevice.IsDeviceEmphasized != clientConnection.IsEmphasized)
                        this.ToggleDeviceIsEmphasized(updatedDevice.ClientIndex, false);
                }
            }));
        }

        public void RFServerWrapperRemoteUpdateFrame(RFWinClientConnection clientConnection) {
            if (clientConnection.DeviceType == 536870912) {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() => {
                if (!ServerWrapper.IsDirectorConnected()) {
                    return;
                }
                Device updatedDevice = this.UpdateDeviceWithClientInfo(clientConnection);
                // Frame changes are ignored for devices that are not streaming anything.
                if ((updatedDevice == null) || (updatedDevice.ClientCurrentlyStreaming == RFServerWrapperCurrentlyStreaming.Nothing)) {
                    return;
                }
                // The frame name stored on the device is turned back into a DeviceFrame before it
                // is applied.
                this.SetSelectedDeviceFrame(updatedDevice, DeviceFrame.GetDeviceFrameFromString(updatedDevice.ClientDeviceFrameString), false);
            }));
        }

        public void RFServerWrapperRemoteUpdateOrientation(RFWinClientConnection clientConnection) {
            if (clientConnection.DeviceType == 536870912) {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() => {
                if (!ServerWrapper.IsDirectorConnected()) {
                    return;
                }

                Device updatedDevice = this.UpdateDeviceWithClientInfo(clientConnection);
                if (updatedDevice == null) {
                    return;
                }
                // An orientation change needs an open window for this device; without one there is
                // nothing to rotate.
                if (DeviceWindow.OpenDeviceWindows == null) {
                    return;
                }
                if (!DeviceWindow.OpenDeviceWindows.ContainsKey(updatedDevice.ClientIndex)) {
                    return;
                }

                // A forced orientation overrides the reported one; when ClientForcedOrientation is
                // NotSet, the client's own ClientOrientation is used and passed as not forced.
                bool isOrientationForced = (updatedDevice.ClientForcedOrientation != RFServerWrapperDeviceOrientation.NotSet);
                RFServerWrapperDeviceOrientation newOrientation = updatedDevice.ClientOrientation;
                if (isOrientationForced) {
                    newOrientation = updatedDevice.ClientForcedOrientation;
                }

                DeviceWindow.OpenDeviceWindows[updatedDevice.ClientIndex].SetOrientation(newOrientation, isOrientationForced);
            }));
        }

        public void RFServerWrapperRemoteUpdateScale(RFWinClientConnection clientConnection) {
            if (clientConnection.DeviceType == 536870912) {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() => {
                if (!ServerWrapper.IsDirectorConnected()) {
                    return;
                }

                Device updatedDevice = this.UpdateDeviceWithClientInfo(clientConnection);
                if (updatedDevice == null) {
                    return;
                }
                if (DeviceWindow.OpenDeviceWindows == null) {
                    return;
                }
                if (!DeviceWindow.OpenDeviceWindows.ContainsKey(updatedDevice.ClientIndex)) {
                    return;
                }

                // The client's numeric scale mode is cast directly to a DeviceScaling.Scalings
                // member and applied to the open window.
                DeviceWindow.OpenDeviceWindows[updatedDevice.ClientIndex].SetSelectedDeviceScaling((DeviceScaling.Scalings)updatedDevice.ClientScaleMode, true);
            }));
        }

        public void RFServerWrapperRemoteUpdateRecording(RFWinClientConnection clientConnection) {
            if (clientConnection.DeviceType == 536870912) {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() => {
                if (!ServerWrapper.IsDirectorConnected()) {
                    return;
                }

                Device updatedDevice = this.UpdateDeviceWithClientInfo(clientConnection);
                if (updatedDevice == null) {
                    return;
                }
                if (DeviceWindow.OpenDeviceWindows == null) {
                    return;
                }
                if (!DeviceWindow.OpenDeviceWindows.ContainsKey(updatedDevice.ClientIndex)) {
                    return;
                }

                // The recording wish is read from the connection itself rather than from the
                // refreshed device.
                DeviceWindow.OpenDeviceWindows[updatedDevice.ClientIndex].SetWantsToBeRecording(clientConnection.WantsToBeRecording);
            }));
        }

        public void RFServerWrapperRemoteUpdateStartupVisibility(RFWinClientConnection clientConnection) {
            if (clientConnection.DeviceType == 536870912) {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() => {
                if (!ServerWrapper.IsDirectorConnected()) {
                    return;
                }

                Device selectedDevice = new Device();
                // If the key is missing, TryGetValue sets the out value to null and discards the
                // new Device, so the null check below catches devices that are not waiting on a
                // prompt.
                this.ConnectedDevicesWaitingOnPrompt.TryGetValue(clientConnection.Index, out selectedDevice);
                if (selectedDevice == null) {
                    return;
                }

                // The remote's choice is forwarded only when connections are set to prompt and a
                // prompt window is open; startup values other than Shown or Hidden leave the
                // prompt unanswered.
                if ((ReflectorSettings.OnConnection == DeviceDisplay.OnClientConnection.ShowPrompt) && (this.DevicePromptWindowInstance != null)) {
                    switch ((RFServerWrapperDeviceStartupVisibility)clientConnection.ClientDeviceStartupVisibility) {
                        case RFServerWrapperDeviceStartupVisibility.Shown:
                            this.DevicePromptWindowInstance.SetPromptChoice(selectedDevice, Device.PromptResults.ApprovedAndShown);
                            break;
                        case RFServerWrapperDeviceStartupVisibility.Hidden:
                            this.DevicePromptWindowInstance.SetPromptChoice(selectedDevice, Device.PromptResults.ApprovedAndHidden);
                            break;
                        default:
                            break;
                    }
                }
            }));
        }

        public void RFServerWrapperRemoteUpdateClientName(RFWinClientConnection clientConnection) {
            if (clientConnection.DeviceType == 536870912) {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() => {
                if (!ServerWrapper.IsDirectorConnected()) {
                    return;
                }

                Device updatedDevice = this.UpdateDeviceWithClientInfo(clientConnection);
                if (updatedDevice == null) {
                    return;
                }
                if (DeviceWindow.OpenDeviceWindows == null) {
                    return;
                }
                if (!DeviceWindow.OpenDeviceWindows.ContainsKey(updatedDevice.ClientIndex)) {
                    return;
                }

                DeviceWindow.OpenDeviceWindows[updatedDevice.ClientIndex].HeaderDeviceName.Text = clientConnection.Name;
            }));
        }

        public void RFServerWrapperRemoteLayoutUpdate() {
            // The result of IsDirectorConnected is not used here; the call is the only thing this
            // callback does.
            ServerWrapper.IsDirectorConnected();
        }
        
        // Licensing =============================================

        public void SQLicensePhoneHomeDidSucceedCallback() {
            // Background priority records the phone-home result after pending higher-priority UI
            // work.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => {
                ReflectorRegistrySettings.PhonedHome = true;
            }));
        }

        public void SQLicensePhoneHomeDidFailCallback() {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => {
                ReflectorRegistrySettings.PhonedHome = false;
            }));
        }

        public void SQLicenseValidateDidSucceedCallback(string key, bool isBlacklisted) {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, (Action)(() => {
                // A blacklisted key expires the license, hides the main window or stops it from
                // showing, and opens the trial window; the taskbar entry keeps the app reachable
                // meanwhile.
                if (isBlacklisted == true) {
                    ReflectorRegistrySettings.ForceExpireLicense();
                    ReflectorLicense.ExpireTrial();

                    this.IsWaitingForContinueTrial = true;

                    this.ShowInTaskbar = true;

                    // When the window is active it is hidden now; otherwise AbortShowWindow is set
                    // so a later attempt to show it is cancelled.
                    if (this.IsActive) {
                        this.Hide();
                        this.HideMenu();
                    }
                    else {
                        this.AbortShowWindow = true;
                    }

                    this.ShowTrialWindow(false);
                }
                else {
                    // A valid key is marked as needing validation, then the stored registry key is
                    // checked with the licensing server. This window implements the license
                    // callback interface, so it is passed as the receiver.
                    ReflectorRegistrySettings.BLNeedsValidated = true;

                    ReflectorLicense license = new ReflectorLicense();
                    license.PhoneHome(ReflectorRegistrySettings.LicenseKey, this);
                }
            }));
        }

        public void SQLicenseValidateDidFailCallback() {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => {
                // A failed validation clears the flag that was set when validation succeeded.
                ReflectorRegistrySettings.BLNeedsValidated = false;
            }));
        }
    }
}
