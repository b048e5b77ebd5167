/*
 * Handles callbacks from the native server wrapper for this window: video seek and progress
 * events, client frame updates, alerts, branding, receiver status and remote settings changes.
 * Callbacks arrive on the wrapper's thread, so work that touches windows is marshalled either with
 * Application.Current.Dispatcher.BeginInvoke, which queues it and returns at once, or through
 * UiThreadDispatcher.Invoke. The receiver status handler is the main state machine: it records
 * CurrentStatus, then opens or closes the pairing and main windows and fills the pairing window
 * with a state or an error. Settings callbacks copy values into ReflectorSettings and raise the
 * matching ValueChanged flags, and the end-of-transaction callback then queues SettingsDidChange
 * and SaveSettings to apply and persist them together.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using System.IO;
using RFServerWrapper;
using Squirrels;
using SquirrelsWPFObjects;
using SquirrelsWPFControls;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window, IRFServerWrapperCallback
    {

        #region Private Properties

        /// <summary>
        /// Set to true when the receiver reports VerifiedAndLinkedButNotTested and back to false on
        /// VerifiedAndLinkedAndTested; no other callback here writes it.
        /// </summary>
        private bool DisableNonSSPMirroring;

        #endregion


        #region Callback functions

        /// <summary>
        /// Queued at DataBind priority, so the lookup and update run later on the UI thread with
        /// the captured clientIndex and position. The seek is stored on the Device first, then
        /// copied to that client's open DeviceWindow if one exists; a client with no window still
        /// keeps its position.
        /// </summary>
        public void RFServerWrapperVideoDidSeek(int clientIndex, double position)
        {
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(delegate ()
            {
                // The device may have disconnected between the callback and the queued work
                // running, so an unknown index ends the update with nothing changed.
                if (!HasConnectedDevices || !this.ConnectedDevices.ContainsKey(clientIndex))
                {
                    return;
                }

                Device d = null;
                if (this.ConnectedDevices.TryGetValue(clientIndex, out d) && d != null)
                {
                    d.VideoPosition = position;
                    // The static window map may be null when no device windows exist; the position
                    // is already stored on the Device before this exit.
                    if (DeviceWindow.OpenDeviceWindows == null)
                        return;

                    DeviceWindow deviceWindow = null;
                    DeviceWindow.OpenDeviceWindows.TryGetValue(clientIndex, out deviceWindow);
                    deviceWindow?.SetVideoPosition(d.VideoPosition);
                }
            }));
        }

        public void RFServerWrapperVideoDidSetClientFrame(RFWinClientConnection clientConnection)
        {
            // Frames from emulator clients return before anything is queued, so they never create
            // or update a device window.
            if (clientConnection.DeviceType == RFWinDeviceType.DeviceType_Emulator)
                return;

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(delegate ()
            {
                // The device is moved to StreamingVideo from the connection info; a null result
                // skips window creation.
                Device d = UpdateDeviceWithClientInfo(clientConnection, Device.DeviceStates.StreamingVideo);
                if (d != null)
                    CreateOrUpdateDeviceWindow(d);
            }));
        }

        public void RFServerWrapperVideoProgress(int clientIndex, double duration, double position, double audioLoaded, double videoLoaded)
        {
            // This check runs on the wrapper's thread so no work is queued for clients without an
            // open window; the lookup is repeated inside the delegate because the window may close
            // before it runs.
            if (DeviceWindow.OpenDeviceWindows == null || !DeviceWindow.OpenDeviceWindows.ContainsKey(clientIndex))
                            return;

            // Normal priority is higher than DataBind in WPF, so progress updates are dispatched
            // ahead of pending seek and frame work.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
            {
                DeviceWindow deviceWindow = null;
                if (DeviceWindow.OpenDeviceWindows.TryGetValue(clientIndex, out deviceWindow) && deviceWindow != null)
                {
                    // Duration is set before position. The position goes only to the window; the
                    // Device's VideoPosition is left unchanged here.
                    deviceWindow.SetVideoDuration(duration);
                    deviceWindow.SetVideoPosition(position);
                }
            }));
        }


        #region Ditto Callback Functions

        public void RFServerWrapperDittoAlertsEnabledChanged(bool areAlertsEnabled)
        {
            // Runs directly on the calling thread. A repeated value returns early, so only real
            // transitions are applied.
            Squirrels.Logger.I(TAG, "[UX] [DT] [MNWND] [ALERTS] Alerts enabled changed: " + areAlertsEnabled.ToString());
            if (AreAlertsEnabled == areAlertsEnabled)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [MNWND] [ALERTS] Already in that alerts enabled state");
                return;
            }

            AreAlertsEnabled = areAlertsEnabled;

            // Turning alerts off while one is displayed closes the alert windows at once; turning
            // them on shows nothing until the next alert starts.
            if (!AreAlertsEnabled && IsAlertShowing)
            {
                DittoAlertWindow.CloseAlertWindows();
            }
        }

        public void RFServerWrapperDittoAlertStarted(string id, string language, string identifier, WinDTAlertStatus status, WinDTAlertMessageType messageType, string scope, string note, string eventString,
            string title, string responseType, string affectedArea, WinDTAlertCategory category, WinDTAlertUrgency urgency, WinDTAlertSeverity severity, string description, string instruction,
            string updatedAtString, string expirationTimeString)
        {
            // The display attempt and the report run in one queued delegate on the UI thread, in
            // that order, so the report carries the real outcome of ShowAlertWindows. Every alert
            // is reported, whether or not it was displayed.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(delegate ()
            {
                bool alertWindowShown = false;
                if (AreAlertsEnabled)
                {
                    alertWindowShown = DittoAlertWindow.ShowAlertWindows(id, language, identifier, status, messageType, scope, note, eventString, title, responseType, affectedArea, category,
                        urgency, severity, description, instruction, updatedAtString, expirationTimeString);
                }

                // Receipt time is taken when the delegate runs, converted to UTC and then to a
                // Unix time string.
                String receivedOn = SquirrelsConversion.ConvertDateTimeToUnixTimeString(DateTime.Now.ToUniversalTime());
                // The screen state reported is Full in every case; no other value is chosen here.
                WinDTAlertDisplayScreenState alertDisplayScreenState = WinDTAlertDisplayScreenState.WinDTAlertDisplayScreenState_Full;
                String alertNotShownReason = null;
                // Three outcomes: shown sets IsAlertShowing and reports a null reason; alerts
                // disabled reports not shown with the disabled-room reason; enabled but
                // ShowAlertWindows returned false reports not shown with a null reason.
                if (alertWindowShown)
                {
                    IsAlertShowing = true;
                }
                else if (!AreAlertsEnabled)
                {
                    alertNotShownReason = "Alerts are disabled for this room.";
                }
                ReportAlertDisplayStatus(id, alertWindowShown, receivedOn, alertDisplayScreenState, alertNotShownReason, identifier, title, severity, description, instruction, expirationTimeString);
            }));
        }

        public void RFServerWrapperDittoAlertStopped()
        {
            // IsAlertShowing is cleared on the calling thread right away, while closing the
            // windows is queued, so the flag reads false before the windows are gone.
            IsAlertShowing = false;
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(delegate ()
            {
                DittoAlertWindow.CloseAlertWindows();
            }));
        }

        public void RFServerWrapperDittoAPIDeviceIDChanged(string apiDeviceID)
        {
            // The three API credential callbacks and the pairing code callback each persist the
            // new value under its own key in SquirrelsProgramData with the same true argument;
            // nothing is shown or dispatched.
            SquirrelsProgramData.StoreValueForKey(DITTOAPIDEVICEIDKEY, apiDeviceID, true);
        }

        public void RFServerWrapperDittoAPITokenPrivateChanged(string apiTokenPrivate)
        {
            SquirrelsProgramData.StoreValueForKey(DITTOAPITOKENPRIVATEKEY, apiTokenPrivate, true);
        }

        public void RFServerWrapperDittoAPITokenPublicChanged(string apiTokenPublic)
        {
            SquirrelsProgramData.StoreValueForKey(DITTOAPITOKENPUBLICKEY, apiTokenPublic, true);
        }

        public void RFServerWrapperDittoBrandingBackgroundColorChanged(string backgroundColor)
        {
            // Null or blank values log as [null]; the raw value, null included, is still passed to
            // the setter.
            Squirrels.Logger.I(TAG, "[UX] [DT] [CONNINFO] Background Color changed: " + (string.IsNullOrWhiteSpace(backgroundColor) ? "[null]" : backgroundColor));
            UiThreadDispatcher.Invoke(() =>
            {
                SetDittoMainWindowBackgroundColor(backgroundColor);
            });
        }

        public void RFServerWrapperDittoBrandingBackgroundImageChanged(string imageUrl, Byte[] imageData, string imageType)
        {
            // The image URL is logged, escaped for logging, only when EnableFullDittoAPILogging is
            // set; otherwise just the event is logged.
            Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] [BRANDING] Fullscreen background image changed" + (ReflectorConfigSettings.EnableFullDittoAPILogging ?
                    ": " + SquirrelsConversion.ConvertSpecialCharsForWebAddressLogging(imageUrl) : string.Empty));
            // The fetch from imageUrl runs inside the delegate passed to UiThreadDispatcher,
            // together with the setter.
            UiThreadDispatcher.Invoke(() =>
            {
                ImageSource newBackgroundImage = null;

                // A URL fetch is attempted only when the callback carried no image bytes and the
                // URL is not blank. When no fetch happens, newBackgroundImage stays null and the
                // setter receives null.
                if (imageData == null || imageData.Length == 0)
                {
                    if (!string.IsNullOrWhiteSpace(imageUrl))
                    {
                        newBackgroundImage = SquirrelsImageTools.GetImageFromUrl(imageUrl);
                    }
                }
                
                SetDittoMainWindowFullscreenBackgroundImage(newBackgroundImage);
            });
        }

        public void RFServerWrapperDittoBrandingCustomURLChanged(string customURL)
        {
            Squirrels.Logger.I(TAG, "[UX] [DT] [CONNINFO] Custom URL changed: " + (string.IsNullOrWhiteSpace(customURL) ? "[null]" : customURL));
            UiThreadDispatcher.Invoke(() =>
            {
                SetDittoMainWindowCustomURL(customURL);
            });
        }

        public void RFServerWrapperDittoBrandingLogoImageChanged(string imageUrl, Byte[] imageData, string imageType)
        {
            Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] [BRANDING] Logo image changed" + (ReflectorConfigSettings.EnableFullDittoAPILogging ? ": " +
                    SquirrelsConversion.ConvertSpecialCharsForWebAddressLogging(imageUrl) : "[null]"));
            UiThreadDispatcher.Invoke(() =>
            {
                ImageSource newLogoImage = null;
                // external starts true and becomes false only when the logo was fetched from
                // imageUrl; it is handed with the image to SetDittoMainWindowLogoImage.
                bool external = true;

                if (imageData == null || imageData.Length == 0)
                {
                    if (!string.IsNullOrWhiteSpace(imageUrl))
                    {
                        newLogoImage = SquirrelsImageTools.GetImageFromUrl(imageUrl);
                        external = false;
                    }
                }

                // When no logo could be obtained, the default logo embedded in the assembly is
                // used and the bottom-left logo is hidden; a fetched logo makes it visible.
                if (newLogoImage == null)
                {
                    newLogoImage = BitmapFrame.Create(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/" + "Resources/Ditto Receiver/default-logo.png", UriKind.RelativeOrAbsolute));
                    SetDittoMainWindowBottomLeftLogoVisibility(false);
                }
                else
                {
                    SetDittoMainWindowBottomLeftLogoVisibility(true);
                }

                SetDittoMainWindowLogoImage(newLogoImage, external);
            });
        }

        public void RFServerWrapperDittoMirroringEnabledChanged(bool isMirroringEnabled)
        {
            // Unlike the branding callbacks, both calls below run on the wrapper's thread without
            // dispatching, and the stored mirroring flag is set before the main window refresh.
            Squirrels.Logger.I(TAG, "[UX] [DT] [CONNINFO] Mirroring enabled changed: " + isMirroringEnabled.ToString());
            SetDittoIsAbleToMirror(isMirroringEnabled);
            RefreshDittoMainWindowIsMirroringEnabled();
        }

        public void RFServerWrapperDittoOnscreenCodePositionChanged(WinDTReceiverOnscreenCodePosition position)
        {
            // Replace strips the enum type name from the logged text, so a member named
            // WinDTReceiverOnscreenCodePosition_X logs as _X. The position is only stored here; no
            // window is refreshed.
            Squirrels.Logger.I(TAG, "[UX] [DT] [OSC] Onscreen code position changed: " + position.ToString().Replace("WinDTReceiverOnscreenCodePosition", ""));
            DittoOnscreenCodePosition = position;
        }

        public void RFServerWrapperDittoOrganizationNameChanged(string organizationName)
        {
            Squirrels.Logger.I(TAG, "[UX] [DT] [CONNINFO] Organization name changed: " + (string.IsNullOrWhiteSpace(organizationName) ? "[null]" : organizationName));
            UiThreadDispatcher.Invoke(() =>
            {
                SetDittoMainWindowOrganizationName(organizationName);
            });
        }

        public void RFServerWrapperDittoPairingCodeChanged(string pairingCode)
        {

            SquirrelsProgramData.StoreValueForKey(DITTOPAIRINGCODEKEY, pairingCode, true);
        }

        public void RFServerWrapperDittoStatusChanged(WinDTReceiverStatus status)
        {
            Squirrels.Logger.I(TAG, "[UX] [DT] [STATUS] Receiver status: " + status.ToString().Replace("WinDTReceiverStatus", ""));

            // The old status is saved before CurrentStatus is overwritten; the linked branch uses
            // it to choose between the pairing window's success state and the main window.
            // CurrentStatus changes on the calling thread before the UI work runs.
            WinDTReceiverStatus previousStatus = CurrentStatus;
            CurrentStatus = status;

            UiThreadDispatcher.Invoke(() =>
            {
                // Most branches follow the same order: clear the paired flag, close the main
                // window, show the pairing window, then configure DittoPairingWindowInstance.
                // Every branch that uses DittoPairingWindowInstance without a null check calls
                // ShowDittoPairingWindow first, so that call must stay ahead of it.
                switch (status)
                {
                    case (WinDTReceiverStatus.WinDTReceiverStatus_ReadyToPair):
                        SetDittoIsPaired(false);
                        CloseDittoMainWindow();
                        // ReadyToPair hands off to StartDittoFirstTimePairingProcess instead of
                        // configuring the pairing window itself.
                        StartDittoFirstTimePairingProcess();
                        break;
                    case (WinDTReceiverStatus.WinDTReceiverStatus_Loading):
                        SetDittoIsPaired(false);
                        CloseDittoMainWindow();
                        ShowDittoPairingWindow();
                        DittoPairingWindowInstance.SetWindowState(DittoPairingWindow.DittoPairingWindowState.Loading);
                        DittoPairingWindowInstance.SetLoadingMessage("Generating pairing code");
                        break;
                    case (WinDTReceiverStatus.WinDTReceiverStatus_Pairing):
                        SetDittoIsPaired(false);
                        CloseDittoMainWindow();
                        ShowDittoPairingWindow();
                        // When CheckIfNeedToPairWithPreGeneratedInfo returns false, the window
                        // shows the current pairing code with a null token; when it returns true,
                        // nothing more is set here.
                        if (!CheckIfNeedToPairWithPreGeneratedInfo())
                        {
                            DittoPairingWindowInstance.SetPairingCodeAndToken(GetDittoPairingCode(), null);
                        }
                        break;
                    case (WinDTReceiverStatus.WinDTReceiverStatus_Paired):
                        SetDittoIsPaired(false);
                        CloseDittoMainWindow();
                        break;
                    case (WinDTReceiverStatus.WinDTReceiverStatus_PairingError):
                    case (WinDTReceiverStatus.WinDTReceiverStatus_LinkingError):
                        SetDittoIsPaired(false);
                        CloseDittoMainWindow();
                        ShowDittoPairingWindow();
                        DittoPairingWindowInstance.SetWindowState(DittoPairingWindow.DittoPairingWindowState.Loading);
                        DittoPairingWindowInstance.ShowPairedButNotLinkedMessage(true);

                        // Pairing and linking errors still re-apply the deployment code from the
                        // registry settings when pre-generated deployment info exists.
                        if (CheckIfHasPreGeneratedDeploymentCodeInfo())
                        {
                            SetOverridingPreGeneratedDeploymentCode(ReflectorRegistrySettings.DittoDeploymentCode);
                        }
                        break;
                    case (WinDTReceiverStatus.WinDTReceiverStatus_VerifiedAndLinkedButNotTested):
                    case (WinDTReceiverStatus.WinDTReceiverStatus_VerifiedAndLinkedAndTested):
                        // Both linked statuses share this branch; only the DisableNonSSPMirroring
                        // value differs between them.
                        if (status == WinDTReceiverStatus.WinDTReceiverStatus_VerifiedAndLinkedButNotTested)
                        {
                            Squirrels.Logger.I(TAG, "[UX] [DT] [STATUS] [PAIR] Paired and linked, but not verified this app session.  Disable non-SSP mirroring");
                            DisableNonSSPMirroring = true;
                        }
                        else
                        {
                            DisableNonSSPMirroring = false;
                        }
                        // The three protocol toggles are re-applied from the stored
                        // ReflectorSettings between BeginTransaction and EndTransaction on the
                        // wrapper, before the paired flag is set.
                        ServerWrapper.BeginTransaction();
                        SetDisableAirPlay(ReflectorSettings.DisableAirPlay);
                        SetDisableChromecast(ReflectorSettings.DisableChromecast);
                        SetDisableMiracast(ReflectorSettings.DisableMiracast);
                        ServerWrapper.EndTransaction();

                        SetDittoIsPaired(true);

                        // With signage enabled, a successful link clears the offline signage that
                        // the NetworkError branch shows.
                        if (DittoSignageEnabled)
                        {
                            ShowDittoSignageOffline(false);
                        }

                        if (CheckIfHasPreGeneratedDeploymentCodeInfo())
                        {
                            SetOverridingPreGeneratedDeploymentCode(ReflectorRegistrySettings.DittoDeploymentCode);
                        }

                        // The pairing window switches to Success, instead of the main window
                        // opening, when that window exists, no pre-generated deployment code is
                        // present, and the previous status is LinkingCodeExpiredError or any
                        // status whose enum value is at or below LinkingError. Example: coming
                        // from LinkingCodeExpiredError with the window open and no deployment
                        // code, the window shows Success and the room name, and the main window is
                        // not opened by this call.
                        if (DittoPairingWindowInstance != null && (previousStatus <= WinDTReceiverStatus.WinDTReceiverStatus_LinkingError || previousStatus == WinDTReceiverStatus.WinDTReceiverStatus_LinkingCodeExpiredError) &&
                            !CheckIfHasPreGeneratedDeploymentCodeInfo())
                        {
                            DittoPairingWindowInstance.SetWindowState(DittoPairingWindow.DittoPairingWindowState.Success);
                            DittoPairingWindowInstance.SetRoomName(ServerWrapper.GetDittoRoomName()); // Updates the room name in the piring window in case the user changed the room name instead of the receiver name
                        }
                        else
                        {
                            // Otherwise the pairing window is closed and the main window shown;
                            // with pre-generated deployment info the main window is also put into
                            // fullscreen mode.
                            CloseDittoPairingWindow();
                            ShowDittoMainWindow();
                            if (CheckIfHasPreGeneratedDeploymentCodeInfo())
                            {
                                SetDittoMainWindowFullscreenMode(true);
                            }
                        }

                        // These refreshes run on both paths, after the windows have been arranged.
                        RefreshDittoMainWindowRoomCode();
                        RefreshDittoMainWindowAirPlayStatus();
                        RefreshDittoMainWindowGoogleCastStatus();
                        break;
                    case (WinDTReceiverStatus.WinDTReceiverStatus_PairingCodeExpiredError):
                        SetDittoIsPaired(false);
                        CloseDittoMainWindow();
                        ShowDittoPairingWindow();
                        DittoPairingWindowInstance.ShowError("Pairing Code Expired", "The pairing code has expired. Generate a new pairing code below.", false, true, true, false);
                        break;
                    case (WinDTReceiverStatus.WinDTReceiverStatus_LinkingCodeExpiredError):
                        SetDittoIsPaired(false);
                        CloseDittoMainWindow();
                        ShowDittoPairingWindow();
                        DittoPairingWindowInstance.ShowError("Failed To Link To Room", "Contact support@vendor.example, or manually link this receiver to a room.", true, false, false, true);
                        // LastAction is set after ShowError here and records AutoPairing for this
                        // error.
                        DittoPairingWindowInstance.LastAction = DittoPairingWindow.DittoPairingWindowLastAction.AutoPairing;
                        break;
                    case (WinDTReceiverStatus.WinDTReceiverStatus_DeletedError):
                        SetDittoIsPaired(false);
                        CloseDittoMainWindow();
                        ShowDittoPairingWindow();
                        // These flags become ShowError's third through fifth arguments. With
                        // pre-generated pairing info only enableResetCodes is set and LastAction
                        // becomes DeletedAfterAutoPairing; without it enableStartOver and
                        // enableRetryLink are set and LastAction is left as it was.
                        bool enableResetCodes = false;
                        bool enableStartOver = false;
                        bool enableRetryLink = false;
                        if (CheckIfHasPreGeneratedPairingInfo())
                        {
                            DittoPairingWindowInstance.LastAction = DittoPairingWindow.DittoPairingWindowLastAction.DeletedAfterAutoPairing;
                            enableResetCodes = true;
                        }
                        else
                        {
                            enableStartOver = true;
                            enableRetryLink = true;
                        }
                        DittoPairingWindowInstance.ShowError("Receiver Deleted", "This receiver was deleted from your Ditto account.  It may be added as a receiver again at any time.", enableResetCodes, enableStartOver, enableRetryLink, false);
                        
                        break;
                    case (WinDTReceiverStatus.WinDTReceiverStatus_AccountExpiredError):
                        SetDittoIsPaired(false);
                        CloseDittoMainWindow();
                        ShowDittoPairingWindow();
                        DittoPairingWindowInstance.ShowError("Account Expired", "Your Ditto account has expired.  Visit the account portal to purchase and reactivate Ditto.", false, true, false, false);
                        break;

                    case (WinDTReceiverStatus.WinDTReceiverStatus_NetworkError):
                        // NetworkError leaves the paired flag unchanged, unlike the other error
                        // branches. With signage enabled the main window stays in its offline
                        // state and both casting status indicators are set off; otherwise the
                        // pairing window shows the error.
                        if (DittoSignageEnabled)
                        {
                            ShowDittoSignageOffline(true);

                            SetDittoMainWindowAirPlayStatus(false);
                            SetDittoMainWindowGoogleCastStatus(false);
                        }
                        else
                        {
                            CloseDittoMainWindow();
                            ShowDittoPairingWindow();
                            DittoPairingWindowInstance.ShowError("No Network Connection", "This receiver is not connected to a network.", true, false, false, false);
                        }
                        break;
                    case (WinDTReceiverStatus.WinDTReceiverStatus_ServerError):
                        SetDittoIsPaired(false);
                        CloseDittoMainWindow();
                        ShowDittoPairingWindow();
                        DittoPairingWindowInstance.ShowError("Unable To Reach Server", "This receiver is unable to communicate with Ditto servers.", true, false, false, false);
                        break;
                    case (WinDTReceiverStatus.WinDTReceiverStatus_SomethingWentWrongGeneratingPairingCode):
                        SetDittoIsPaired(false);
                        CloseDittoMainWindow();
                        ShowDittoPairingWindow();
                        // LastAction is set before ShowError and records GeneratingPairingCode for
                        // this failure.
                        DittoPairingWindowInstance.LastAction = DittoPairingWindow.DittoPairingWindowLastAction.GeneratingPairingCode;
                        DittoPairingWindowInstance.ShowError("Unable to Generate Pairing Code", "This receiver is unable to generate a pairing code.", false, false, true, false);
                        break;
                    case (WinDTReceiverStatus.WinDTReceiverStatus_Error):
                        SetDittoIsPaired(false);
                        CloseDittoMainWindow();
                        // The message is read from the wrapper when the delegate runs; an empty or
                        // null message logs as [null] and is still passed to ShowError.
                        String errorMessage = ServerWrapper.GetDittoLastErrorMessage();
                        Squirrels.Logger.E(TAG, "[UX] [DT] [PAIR] Error: " + (string.IsNullOrEmpty(errorMessage) ? "[null]" : errorMessage));
                        ShowDittoPairingWindow();
                        DittoPairingWindowInstance.ShowError(errorMessage);
                        break;
                    case (WinDTReceiverStatus.WinDTReceiverStatus_NullError):
                        // NullError only clears the paired flag and leaves every window as it is.
                        SetDittoIsPaired(false);
                        break;
                    default:
                        // Any status without a case throws inside the UI delegate, so adding a
                        // WinDTReceiverStatus value needs a matching case here.
                        throw new Exception("Pairing status not yet handled");
                }
            });
        }

        public void RFServerWrapperDittoRoomCodeChanged(string roomCode)
        {
            // Blank room codes are ignored, so an existing code stays on screen.
            if (string.IsNullOrWhiteSpace(roomCode))
            {
                return;
            }

            // The duplicate check reads the main window's RoomCode on the calling thread; an equal
            // code is neither logged nor reapplied. With no main window the code still goes to the
            // setter.
            if (DittoMainWindowInstance != null && DittoMainWindowInstance.RoomCode == roomCode)
            {
                return;
            }

            Squirrels.Logger.I(TAG, "[UX] [DT] [CONNINFO] Room code changed: " + roomCode);

            UiThreadDispatcher.Invoke(() =>
            {
                SetDittoMainWindowRoomCode(roomCode);
            });
        }
        
        public void RFServerWrapperDittoRoomNameChanged(string roomName)
        {
            Squirrels.Logger.I(TAG, "[UX] [DT] [CONNINFO] Room name changed: " + (string.IsNullOrWhiteSpace(roomName) ? "[null]" : roomName));
            UiThreadDispatcher.Invoke(() =>
            {
                // The room name goes to both the pairing window and the main window.
                SetDittoPairingWindowRoomName(roomName);
                SetDittoMainWindowRoomName(roomName);
            });
        }

        public void RFServerWrapperDittoTextColorChanged(string textColor)
        {
            Squirrels.Logger.I(TAG, "[UX] [DT] [CONNINFO] Text Color changed: " + (string.IsNullOrWhiteSpace(textColor) ? "[null]" : textColor));
            UiThreadDispatcher.Invoke(() =>
            {
                SetDittoMainWindowTextColor(textColor);
            });
        }

        public void RFServerWrapperDittoSettingsChangedBeginTransaction()
        {
            // Opening a settings transaction only logs; the settings callbacks that follow write
            // ReflectorSettings directly.
            Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] Begin Transaction");
        }

        public void RFServerWrapperDittoSettingsChangedEndTransaction()
        {
            Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] End Transaction");
            // After the batch, SettingsDidChange(true) runs before SaveSettings on the UI thread,
            // so the changes are applied and then persisted. The ValueChanged flags raised by the
            // callbacks below mark which values changed.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(delegate ()
            {
                SettingsDidChange(true);
                ReflectorSettings.SaveSettings();
            }));
        }

        public void RFServerWrapperDittoSettingsGeneralBroadcastUseSystemNameChanged(bool settingsGeneralBroadcastUseSystemName)
        {
            // Only a real change is applied; an equal value does nothing.
            if (ReflectorSettings.UseSystemName != settingsGeneralBroadcastUseSystemName)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] Use System Name setting changed: " + settingsGeneralBroadcastUseSystemName.ToString());
                ReflectorSettings.UseSystemName = settingsGeneralBroadcastUseSystemName;
                ReflectorSettings.UseSystemNameValueChanged = true;
                // Ditto does nothing with Device Name when UseSystemName == true, so we need to make sure the device name here is the system name
                if (ReflectorSettings.UseSystemName && ReflectorSettings.BroadcastName != Environment.MachineName)
                {
                    // Example: with BroadcastName "Lobby" on machine "PC1", switching
                    // UseSystemName on rewrites BroadcastName to "PC1" and raises both
                    // ValueChanged flags.
                    ReflectorSettings.BroadcastName = Environment.MachineName;
                    ReflectorSettings.BroadcastNameValueChanged = true;
                }
            }
        }

        public void RFServerWrapperDittoSettingsGeneralBroadcastNameChanged(string settingsGeneralBroadcastName)
        {
            Squirrels.Logger.V(TAG, "[UX] [DT] [SETTINGS] Possible Broadcast Name setting change: " + (string.IsNullOrWhiteSpace(settingsGeneralBroadcastName) ? "[null]" : settingsGeneralBroadcastName));
            // A null or blank name falls back to the machine name, so this callback never stores a
            // blank BroadcastName.
            if (string.IsNullOrWhiteSpace(settingsGeneralBroadcastName))
            {
                Squirrels.Logger.V(TAG, "[UX] [DT] [SETTINGS] No broadcast name provided.  Using system name");
                settingsGeneralBroadcastName = Environment.MachineName;
            }

            if (ReflectorSettings.BroadcastName != settingsGeneralBroadcastName)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] Broadcast Name setting changed: " + (string.IsNullOrWhiteSpace(settingsGeneralBroadcastName) ? "[null]" : settingsGeneralBroadcastName));
                ReflectorSettings.BroadcastName = settingsGeneralBroadcastName;
                ReflectorSettings.BroadcastNameValueChanged = true;
                // Keeps the two settings consistent with the handler above: a custom name turns
                // UseSystemName off. Example: UseSystemName true and a new name "Lobby" on machine
                // "PC1" stores "Lobby" and sets UseSystemName false; receiving "PC1" or a blank
                // name leaves UseSystemName on.
                if (ReflectorSettings.BroadcastName != Environment.MachineName && ReflectorSettings.UseSystemName)
                {
                    ReflectorSettings.UseSystemName = false;
                    ReflectorSettings.UseSystemNameValueChanged = true;
                }
            }
        }

        public void RFServerWrapperDittoSettingsGeneralScreenDimPercentChanged(Int32 settingsScreenDimPercent)
        {
            Squirrels.Logger.V(TAG, "[UX] [DT] [SETTINGS] Possible screen dim percent setting change: " + settingsScreenDimPercent.ToString());
            // Unlike the other settings, the dim percent is neither compared nor stored in
            // ReflectorSettings; each call is passed straight to the main window.
            UiThreadDispatcher.Invoke(() =>
            {
                SetDittoMainWindowScreenDimPercent(settingsScreenDimPercent);
            });
            
        }

        public void RFServerWrapperDittoSettingsGeneralShowClientNameChanged(string settingsGeneralShowClientName)
        {
            Squirrels.Logger.V(TAG, "[UX] [DT] [SETTINGS] Possible change of Show Client Name setting: " + (string.IsNullOrWhiteSpace(settingsGeneralShowClientName) ? "[null]" : settingsGeneralShowClientName));
            if (string.IsNullOrWhiteSpace(settingsGeneralShowClientName))
            {
                // A blank value becomes the text of OnHover, which upper-cases to ONHOVER and so
                // selects OnHover below.
                settingsGeneralShowClientName = DeviceWindow.ShowClientNameOptions.OnHover.ToString();
            }

            // This starting value is overwritten by every switch branch.
            DeviceWindow.ShowClientNameOptions newShowClientName = ReflectorSettings.ShowClientName;;
            // Matching is case-insensitive through ToUpper, and any unrecognised text also selects
            // OnHover. Example: "always" becomes "ALWAYS" and maps to Always, while "hover" maps
            // to OnHover.
            switch (settingsGeneralShowClientName.ToUpper())
            {
                case "OFF":
                    newShowClientName = DeviceWindow.ShowClientNameOptions.Off;
                    break;
                case "ALWAYS":
                    newShowClientName = DeviceWindow.ShowClientNameOptions.Always;
                    break;
                case "ONHOVER":
                default:
                    newShowClientName = DeviceWindow.ShowClientNameOptions.OnHover;
                    break;
            }

            if (ReflectorSettings.ShowClientName != newShowClientName)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] Show Client Name setting changed " + newShowClientName.ToString());
                ReflectorSettings.ShowClientName = newShowClientName;
                ReflectorSettings.ShowClientNameValueChanged = true;
            }
        }

        public void RFServerWrapperDittoSettingsGeneralAlwaysOnTopChanged(bool settingsGeneralAlwaysOnTop)
        {
            // The remaining settings handlers share one pattern: compare with ReflectorSettings,
            // and on a real change log, store the value and raise its ValueChanged flag for the
            // end-of-transaction save.
            if (ReflectorSettings.AlwaysOnTop != settingsGeneralAlwaysOnTop)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] Always On Top setting changed " + settingsGeneralAlwaysOnTop.ToString());
                ReflectorSettings.AlwaysOnTop = settingsGeneralAlwaysOnTop;
                ReflectorSettings.AlwaysOnTopValueChanged = true;
            }
        }


        public void RFServerWrapperDittoSettingsGeneralDisableScreensaverChanged(bool settingsGeneralDisableScreensaver)
        {
            if (ReflectorSettings.DisableScreensaver != settingsGeneralDisableScreensaver)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] Disable Screensaver setting changed: " + settingsGeneralDisableScreensaver.ToString());
                ReflectorSettings.DisableScreensaver = settingsGeneralDisableScreensaver;
                ReflectorSettings.DisableScreensaverValueChanged = true;
            }
        }
        
        public void RFServerWrapperDittoSettingsConnectionAirPlayResolutionChanged(RFServerWrapperOptimizeMode settingsConnectionAirPlayResolution)
        {
            if (ReflectorSettings.DefaultResolution != settingsConnectionAirPlayResolution)
            {
                // The Replace strips the enum type name for logging, as with the other enum
                // settings below.
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] Airplay Resolution setting changed: " + settingsConnectionAirPlayResolution.ToString().Replace("RFServerWrapperOptimizeMode", ""));                
                ReflectorSettings.DefaultResolution = settingsConnectionAirPlayResolution;
                ReflectorSettings.DefaultResolutionValueChanged = true;
            }
        }

        public void RFServerWrapperDittoSettingsConnectionDefaultScaleChanged(RFWinLayoutScaleMode settingsConnectionDefaultScale)
        {
            if (ReflectorSettings.DefaultScale != settingsConnectionDefaultScale)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] Default Scale setting changed: " + settingsConnectionDefaultScale.ToString().Replace("RFWinLayoutScaleMode", ""));
                ReflectorSettings.DefaultScale = settingsConnectionDefaultScale;
                ReflectorSettings.DefaultScaleValueChanged = true;
            }
        }

        public void RFServerWrapperDittoSettingsConnectionAirPlaySecurityChanged(RFServerWrapperAirPlaySecurityMode settingsConnectionAirPlaySecurity)
        {
            if (ReflectorSettings.AirPlaySecurityMode != settingsConnectionAirPlaySecurity)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] AirPlay Security setting changed: " + settingsConnectionAirPlaySecurity.ToString().Replace("RFServerWrapperAirPlaySecurityMode", ""));
                ReflectorSettings.AirPlaySecurityMode = settingsConnectionAirPlaySecurity;
                ReflectorSettings.AirPlaySecurityModeValueChanged = true;
            }
        }

        public void RFServerWrapperDittoSettingsConnectionAirPlayPasswordChanged(string settingsConnectionPassword)
        {
            // The password itself is never logged. A changed password also sets the security mode:
            // an empty or null password selects Off, any other selects Password, and both
            // ValueChanged flags are raised.
            if (ReflectorSettings.AirPlayPassword != settingsConnectionPassword)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] Password setting changed");
                ReflectorSettings.AirPlayPassword = settingsConnectionPassword;
                ReflectorSettings.AirPlayPasswordValueChanged = true;
                // Example: a change from "abc" to "" stores the empty password and switches
                // AirPlaySecurityMode to Off; if the AirPlay security callback runs afterwards
                // with a different mode, its value replaces this one.
                if (string.IsNullOrEmpty(settingsConnectionPassword))
                {
                    ReflectorSettings.AirPlaySecurityMode = RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityMode_Off;
                    ReflectorSettings.AirPlaySecurityModeValueChanged = true;
                }
                else
                {
                    ReflectorSettings.AirPlaySecurityMode = RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityMode_Password;
                    ReflectorSettings.AirPlaySecurityModeValueChanged = true;
                }
            }
        }

        public void RFServerWrapperDittoSettingsConnectionSSPSecurityModeChanged(RFServerWrapperSSPSecurityMode settingsConnectionSSPSecurityMode)
        {
            if (ReflectorSettings.SSPSecurityMode != settingsConnectionSSPSecurityMode)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] SSP security mode setting changed: " + settingsConnectionSSPSecurityMode.ToString().Replace("RFServerWrapperSSPSecurityMode", ""));
                ReflectorSettings.SSPSecurityMode = settingsConnectionSSPSecurityMode;
                ReflectorSettings.SSPSecurityModeValueChanged = true;
            }
        }

        public void RFServerWrapperDittoSettingsConnectionShowFrameChanged(bool settingsConnectionShowFrame)
        {
        }

        public void RFServerWrapperDittoSettingsConnectionDisplayFullscreenChanged(bool settingsConnectionDisplayFullscreen)
        {
            // Only a differing value is stored and flagged for the save.
            if (ReflectorSettings.DisplayFullscreen != settingsConnectionDisplayFullscreen)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] Display Fullscreen setting changed: " + settingsConnectionDisplayFullscreen.ToString());
                ReflectorSettings.DisplayFullscreen = settingsConnectionDisplayFullscreen;
                ReflectorSettings.DisplayFullscreenValueChanged = true;
            }
        }

        public void RFServerWrapperDittoSettingsConnectionFullscreenBackgroundChanged(string settingsConnectionFullscreenBackground)
        {
            // String inequality here is ordinal, so a null and an empty background count as
            // different values and trigger a change.
            if (ReflectorSettings.FullscreenBackground != settingsConnectionFullscreenBackground)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] Fullscreen Background setting changed: " + (string.IsNullOrWhiteSpace(settingsConnectionFullscreenBackground) ? "[null]" : settingsConnectionFullscreenBackground));
                ReflectorSettings.FullscreenBackground = settingsConnectionFullscreenBackground;
                ReflectorSettings.FullscreenBackgroundValueChanged = true;
            }
        }

        #endregion Ditto Callback Functions

        #endregion

    }
}
