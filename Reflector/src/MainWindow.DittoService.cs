/*
 * Manages the receiver's secondary windows (About, Ditto main, pairing, on-screen code and quick
 * connect), starts the native server and tracks close-hang, device emphasis, dimmer and
 * quick-connect state, and provides static helpers for the Ditto service. Each window field is
 * created on first use and reused afterwards. ShowDittoMainWindow and ShowDittoPairingWindow
 * record the window they show in ParentWindow, and ShowAboutWindow uses it as a fallback owner
 * while this window is hidden. The static helpers reach the window through MainWindowInstance and
 * the native core through ServerWrapper. They resolve service URLs from config overrides with
 * built-in defaults, check registry-deployed pairing data, write emergency-alert log files and
 * open portal pages in the browser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Management;
using SquirrelsWPFObjects;
using System.Web.Script.Serialization;
using System.IO;
using Squirrels;
using System.Runtime;
using System.Diagnostics.CodeAnalysis;

using ImageFormat = System.Drawing.Imaging.ImageFormat;
using Rectangle = System.Drawing.Rectangle;
using SizeF = System.Drawing.SizeF;
using ToolTip = System.Windows.Controls.ToolTip;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, RFServerWrapper.IRFServerWrapperCallback
    {
        /*--------------------------------------------------*/
        #region Methods / Private

        private void ShowAboutWindow()
        {
            // Only one About window is kept. The Closed handler is attached only when the window
            // is created, so it is attached once per window object.
            Logger.I(TAG, "About window opened");

            if (AboutWindowInstance == null)
            {
                AboutWindowInstance = new AboutWindow();
                AboutWindowInstance.Closed += AboutWindowInstance_Closed;
            }

            // Assign owner
            if (IsVisible == true)
            {
                AboutWindowInstance.Owner = this;
            }
            else
            {
                // Owner is reassigned on every call. While this window is hidden, the last Ditto
                // window stored in ParentWindow becomes the owner only if it is visible; otherwise
                // the owner is left as it was.
                if (ParentWindow != null
                    && ParentWindow.IsVisible == true)
                {
                    AboutWindowInstance.Owner = ParentWindow;
                }
            }

            // Show
            AboutWindowInstance.Show();
            // Activate brings the window to the foreground when it was already open, which Show
            // alone does not do.
            AboutWindowInstance.Activate();
        }

        private void ShowDittoMainWindow()
        {
            Logger.V(TAG, "[UX] [DT] [CONNWND] Showing Ditto connection info window");

            // Owner, Topmost, the Closed handler and the full refresh of every displayed field run
            // only when the window is created. A window that is already open is simply shown and
            // activated again.
            if (DittoMainWindowInstance == null)
            {
                DittoMainWindowInstance = new DittoMainWindow();

                // Assign owner
                if (IsVisible == true)
                {
                    DittoMainWindowInstance.Owner = this;
                }

                // Uses GetAlwaysOnTop rather than the user setting directly, so the config's
                // DisableAlwaysOnTop flag overrides the user's choice.
                DittoMainWindowInstance.Topmost = GetAlwaysOnTop();

                DittoMainWindowInstance.Closed += DittoMainWindowInstance_Closed;

                // Refresh existing data
                RefreshDittoMainWindowAirPlayStatus();
                RefreshDittoMainWindowBackgroundColor();
                RefreshDittoMainWindowFullscreenBackgroundImage();
                RefreshDittoMainWindowCustomUrl();
                RefreshDittoMainWindowDittoBottomLeftLogoVisibility();
                RefreshDittoMainWindowLogoImage();
                RefreshDittoMainWindowGoogleCastStatus();
                RefreshDittoMainWindowIsAlwaysOnTop();
                RefreshDittoMainWindowIsFullscreen();
                RefreshDittoMainWindowOrganizationName();
                RefreshDittoMainWindowRoomCode();
                RefreshDittoMainWindowRoomName();
                RefreshDittoMainWindowTextColor();
                RefreshDittoMainWindowIsMirroringEnabled();
                // The dim level is read straight from the core here instead of through a Refresh
                // helper like the other fields.
                SetDittoMainWindowScreenDimPercent(ServerWrapper.GetDittoSettingsGeneralScreenDimPercent());
            }

            // Show
            DittoMainWindowInstance.Show();
            DittoMainWindowInstance.Activate();

            // ParentWindow is set after the window is shown. Whichever of the Ditto main or
            // pairing window was shown last becomes the fallback owner used by ShowAboutWindow.
            ParentWindow = DittoMainWindowInstance;
        }

        private void ShowDittoPairingWindow()
        {
            Logger.V(TAG, "[UX] [DT] [PAIRWND] Showing Ditto pairing window");

            // Unlike the Ditto main window, the pairing window is always topmost, regardless of
            // the always-on-top settings.
            if (DittoPairingWindowInstance == null)
            {
                DittoPairingWindowInstance = new DittoPairingWindow();
                if (IsVisible == true)
                {
                    DittoPairingWindowInstance.Owner = this;
                }
                DittoPairingWindowInstance.Topmost = true;
                DittoPairingWindowInstance.Closed += DittoPairingWindowInstance_Closed;
            }

            // Show
            DittoPairingWindowInstance.Show();
            DittoPairingWindowInstance.Activate();

            ParentWindow = DittoPairingWindowInstance;
        }

        private void ShowDittoSignageOffline(bool isOffline)
        {
            // With no Ditto main window the offline state is dropped. It is not stored here, so a
            // window created later does not receive it.
            if (DittoMainWindowInstance == null)
            {
                return;
            }

            DittoMainWindowInstance.SetSignageIsOffline(isOffline);
        }

        private void ShowOnscreenCodeWindow(string onscreenCode)
        {
            if (OnScreenWindowInstance == null)
            {
                // The code window opens on the same screen as the Ditto main window. When that
                // window does not exist, a null screen is passed to the constructor.
                System.Windows.Forms.Screen screen = null;
                if (DittoMainWindowInstance != null)
                {
                    screen = DittoMainWindowInstance.CurrentScreen;
                }

                OnScreenWindowInstance = new OnScreenWindow(onscreenCode, screen);
                if (IsVisible == true)
                {
                    OnScreenWindowInstance.Owner = this;
                }

                OnScreenWindowInstance.Closed += OnScreenWindowInstance_Closed;
            }
            else
            {
                // An existing window only receives the new code and stays on the screen it was
                // created for.
                OnScreenWindowInstance.SetCode(onscreenCode);
            }

            // Topmost and Show are applied on every call, so a reused window is brought back in
            // front.
            OnScreenWindowInstance.Topmost = true;
            OnScreenWindowInstance.Show();
        }

        internal void ShowQuickConnectWindow()
        {
            // Returns without showing anything while no network is reported, so the window is not
            // opened with the disconnected text set by UpdateQuickConnectCode.
            if (NetworkInterface.GetIsNetworkAvailable() == false)
            {
                return;
            }

            // Refreshes QuickConnectCode from the core before it is read on the next line.
            UpdateQuickConnectCode();

            string quickConnectCode = QuickConnectCode;
            byte[] buffer = null;
            int width = 0;
            int height = 0;

            // The core fills the pixel buffer and sets its width and height through the ref
            // parameters.
            ServerWrapper.GetQuickConnectQRPixels(ref buffer, ref width, ref height);

            // Bgr32 uses 4 bytes per pixel, so the row stride is 4 * width. For example, a
            // 200-pixel-wide code gives 800-byte rows and needs 800 * height bytes in the buffer.
            // At 96 dpi, pixels map one to one to device-independent units.
            WriteableBitmap qrBitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr32, null);
            qrBitmap.WritePixels(new System.Windows.Int32Rect(0, 0, width, height), buffer, (4 * width), 0);

            // Setup window if needed
            if (QuickConnectWindowInstance == null)
            {
                QuickConnectWindowInstance = new QuickConnectWindow();
                if (IsVisible == true)
                {
                    QuickConnectWindowInstance.Owner = this;
                }
                QuickConnectWindowInstance.Topmost = true;
                QuickConnectWindowInstance.Closed += QuickConnectWindowInstance_Closed;
            }

            // Both the code text and the QR image are replaced on every call, including for a
            // window that is already open.
            QuickConnectWindowInstance.SetQuickConnectCode(quickConnectCode);
            QuickConnectWindowInstance.SetQRCodeImageSource(qrBitmap);
            QuickConnectWindowInstance.Show();

            // Tell core
            // The server is told the window is open only after it has been shown.
            ServerWrapper.SetShowQuickConnectWindow(true);
        }

        private void StartCloseHangTimer()
        {
            // Does nothing until the timer has been created.
            if (CloseHangTimer == null)
            {
                return;
            }

            Logger.I(TAG, "[UX] [CLOSE] Starting close hang timer");

            // Stopping before starting makes repeated calls restart the countdown from this
            // moment.
            CloseHangTimer.Stop();
            CloseHangTimer.Start();
        }

        private void StartDittoFirstTimePairingProcess()
        {
            // The flag blocks re-entry while the pairing window is being set up. It is cleared on
            // both return paths below.
            if (InProcessOfFirstTimePairing == true)
            {
                return;
            }

            InProcessOfFirstTimePairing = true;
            Logger.I(TAG, "[UX] [DT] [PAIR] Starting first time pairing process");

            // Show window first for right dimensions
            ShowDittoPairingWindow();

            // If this instance of the app was manually deployed with a pre-generated pairing code + token, start pairing with those values
            if (CheckIfNeedToPairWithPreGeneratedInfo())
            {
                // When registry-deployed pairing data is used, the core's stored pairing code is
                // never consulted.
                InProcessOfFirstTimePairing = false;
                return;
            }

            // A pairing code already held by the core is reused and passed with a null token. Only
            // when the core has none does the window generate a new one.
            string code = GetDittoPairingCode();

            if (string.IsNullOrWhiteSpace(code) == false)
            {
                Logger.V(TAG, "[UX] [DT] [PAIR] Has pairing code in core.  No need to generate new one");

                // No need to generate a new pairing code
                DittoPairingWindowInstance.SetPairingCodeAndToken(code, null);
            }
            else
            {
                Logger.V(TAG, "[UX] [DT] [PAIR] Need to generate pairing code");

                DittoPairingWindowInstance.GeneratePairingCode();
            }

            InProcessOfFirstTimePairing = false;
        }

        private void StartupServerThread()
        {
            Logger.V(TAG, "Startup server thread");

            // Launch the Server
            string broadcastName = ReflectorSettings.BroadcastName;
            // The password is dropped only when neither security setting asks for one. If either
            // AirPlaySecurityMode is Password or Security is SpecifyPassword, the stored password
            // is sent to the server.
            string airplayPassword = ReflectorSettings.AirPlayPassword;

            // Handle not needing password
            if (ReflectorSettings.AirPlaySecurityMode != RFServerWrapper.RFServerWrapperAirPlaySecurityMode.Password && ReflectorSettings.Security != RFServerWrapper.RFServerWrapperPasswordMode.RFServerWrapperPasswordModeSpecifyPassword)
            {
                airplayPassword = null;
            }

            // The broadcast name comes straight from settings; the UseSystemName fallback in
            // GetDisplayName is not applied here.
            ServerWrapper.NativeRun(broadcastName, airplayPassword, ReflectorSettings.DefaultResolution);
        }

        private void StopCloseHangTimer()
        {
            if (CloseHangTimer == null)
            {
                return;
            }

            Logger.I(TAG, "[UX] [CLOSE] Stopping close hang timer");

            CloseHangTimer.Stop();
        }

        private void ToggleDeviceIsEmphasized(int index, bool updateServer)
        {
            // Emphasis is exclusive: every other device is cleared. For example, with device 2
            // emphasized, toggling 1 leaves only 1 emphasized, and toggling 1 again leaves none
            // emphasized.
            foreach (Device device in ConnectedDevices.Values)
            {
                if (device.ClientIndex == index)
                {
                    // Toggle my emphasized state
                    device.IsDeviceEmphasized = !device.IsDeviceEmphasized;
                }
                else
                {
                    // Force other devices not to be emphasized
                    device.IsDeviceEmphasized = false;
                }
            }

            // The layout is rebuilt before the server is told, and it is rebuilt even when
            // updateServer is false.
            UpdateDeviceWindowLayout(true);

            if (updateServer == true)
            {
                // Update server
                // The server flag is flipped from the value the server reports, not from the local
                // IsDeviceEmphasized.
                bool emphasized = !ServerWrapper.GetClientEmphasized(index);
                ServerWrapper.SetClientEmphasized(index, emphasized);
            }
        }

        /// <summary>
        /// Does nothing when the Ditto main window does not exist. When canShow is false, the
        /// dimmer is hidden immediately before its timer is updated.
        /// </summary>
        private void UpdateDimmer(bool canShow)
        {
            // Force update
            if (DittoMainWindowInstance != null)
            {
                Logger.V(TAG, "[UX] [DIM] Updating dimmer timer: " + canShow);

                // No need for the timer to continue running if the Reflector window should not show
                if (canShow == false)
                {
                    DittoMainWindowInstance.ShowDimmer(false);
                }

                DittoMainWindowInstance.UpdateDimmerTimer();
            }
        }

        private void UpdateQuickConnectCode()
        {
            // Both quick connect displays are enabled and given the same text, so they always
            // agree.
            // If we don't have any network interfaces, just show the disconnected message
            if (NetworkInterface.GetIsNetworkAvailable() == true)
            {
                QuickConnectDisplay.IsEnabled = true;
                QuickConnectDisplayCHT.IsEnabled = true;

                // The fresh code is also pushed to the remote display so that it matches what this
                // window shows.
                QuickConnectCode = ServerWrapper.GetQuickConnectCode();
                ServerWrapper.UpdateRemoteDisplayQuickConnectCode(QuickConnectCode);
            }
            else
            {
                QuickConnectDisplay.IsEnabled = false;
                QuickConnectDisplayCHT.IsEnabled = false;

                // This text is stored in QuickConnectCode and shown in both displays in place of a
                // code.
                QuickConnectCode = "Network Disconnected";
            }

            QuickConnectDisplay.Code = QuickConnectCode;
            QuickConnectDisplayCHT.Code = QuickConnectCode;
        }

        #endregion


        /*--------------------------------------------------*/
        #region Methods / Internal

        internal bool VerifyRemoteDevicePairing(string device, string code, int deviceId)
        {
            // Only codes of exactly four characters are accepted; "123" and "12345" are both
            // rejected. A true result means the code was sent to the core, not that pairing
            // succeeded.
            if (string.IsNullOrEmpty(code))
            {
                return false;
            }
            else if (code.Length > 4
             || code.Length < 4)
            {
                return false;
            }

            ServerWrapper.SendRemotePairCode(code, deviceId);

            return true;
        }

        #endregion


        /*--------------------------------------------------*/
        #region Properties / Internal

        internal static bool HasConnectedDevices
        {
            // Returns false, rather than failing, when the window instance or its device
            // collection does not exist yet.
            get
            {
                if (MainWindowInstance != null
                 && MainWindowInstance.ConnectedDevices != null
                 && MainWindowInstance.ConnectedDevices.Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Read-only static view of the closing flag, so code without the window instance can check
        /// whether shutdown has begun.
        /// </summary>
        internal static bool IsReflectorClosing
        {
            get
            {
                return _IsReflectorClosing;
            }
        }

        #endregion


        /*--------------------------------------------------*/
        #region CALLBACK METHODS

        #endregion


        /*--------------------------------------------------*/
        #region STATIC METHODS

        internal static bool CheckDittoReceiverStatus()
        {
            // Make sure core is running before calling
            if (ServerWrapper == null)
            {
                // Returns false without asking the core when the core has not been created.
                // Otherwise it returns whatever RequestDittoStatus reports.
                Logger.E(TAG, "[UX] [DT] Unable to check pairing status, core not instantiated");
                return false;
            }

            return ServerWrapper.RequestDittoStatus();
        }

        internal static bool CheckIfHasPreGeneratedPairingInfo()
        {
            // Deployment-code data is checked first, and either complete set is enough to return
            // true.
            if (CheckIfHasPreGeneratedDeploymentCodeInfo() == true)
            {
                return true;
            }

            if (CheckIfHasPreGeneratedPairingCodeInfo() == true)
            {
                return true;
            }

            return false;
        }

        internal static bool CheckIfHasPreGeneratedDeploymentCodeInfo()
        {
            // Both the deployment code and the organization id must be non-blank; one of them
            // alone does not count.
            if (string.IsNullOrWhiteSpace(ReflectorRegistrySettings.DittoDeploymentCode) == false
                && string.IsNullOrWhiteSpace(ReflectorRegistrySettings.DittoOrganizationId) == false)
            {
                return true;
            }

            return false;
        }

        internal static bool CheckIfHasPreGeneratedPairingCodeInfo()
        {
            // Both the pairing code and the token must be non-blank.
            if (string.IsNullOrWhiteSpace(ReflectorRegistrySettings.DittoPairingCode) == false
             && string.IsNullOrWhiteSpace(ReflectorRegistrySettings.DittoPairingToken) == false)
            {
                return true;
            }

            return false;
        }

        private static bool CheckIfOverridingPreGeneratedDeployment()
        {
            // Compares the value saved under the override key with the registry deployment code,
            // ignoring case. A blank saved value always returns false.
            string savedDeploymentCode = SquirrelsProgramData.GetStoredValueForKey(DITTOOVERRIDEREGDEPLOYCODE, false);
            if (string.IsNullOrWhiteSpace(savedDeploymentCode) == true)
            {
                return false;
            }

            if (savedDeploymentCode.ToUpper() == ReflectorRegistrySettings.DittoDeploymentCode.ToUpper())
            {
                return true;
            }

            return false;
        }

        private static bool CheckIfOverridingPreGeneratedPairing()
        {
            // Same comparison as above, for the saved pairing code against the registry pairing
            // code.
            string savedPairingCode = SquirrelsProgramData.GetStoredValueForKey(DITTOOVERRIDEREGPAIRINGCODE, false);
            if (string.IsNullOrWhiteSpace(savedPairingCode) == true)
            {
                return false;
            }

            if (savedPairingCode.ToUpper() == ReflectorRegistrySettings.DittoPairingCode.ToUpper())
            {
                return true;
            }

            return false;
        }

        internal static void ClearPairingInfo()
        {
            // The saved deployment override is cleared by storing null before the core clears its
            // pairing.
            SquirrelsProgramData.StoreValueForKey(DITTOOVERRIDEREGDEPLOYCODE, null, false);

            ServerWrapper.ClearDittoPairing();
        }

        internal static void ClearValueInKVStore(string key, bool useSecure)
        {
            // An empty key or a core that has not been created is ignored without any error.
            if (string.IsNullOrEmpty(key) == true)
            {
                return;
            }

            if (ServerWrapper == null)
            {
                return;
            }

            ServerWrapper.ClearValueInKVStore(key, useSecure);
        }

        internal static void CloseAllConnections()
        {
            Logger.I(TAG, "Closing all connections");

            // Each open device window closes its connection. ConnectedDevices is cleared inside
            // the loop, so it is left untouched when no device window is open.
            foreach (DeviceWindow device in DeviceWindow.OpenDeviceWindows.Values)
            {
                device.CloseConnection();

                MainWindowInstance.ConnectedDevices.Clear();
            }
        }

        internal static bool GetAlwaysOnTop()
        {
            // The config-level disable flag takes priority over the user's AlwaysOnTop setting.
            if (ReflectorConfigSettings.DisableAlwaysOnTop == true)
            {
                return false;
            }

            return ReflectorSettings.AlwaysOnTop;
        }

        internal static System.Windows.Controls.ContextMenu GetContextMenu()
        {
            // The menu is rebuilt on every call before it is returned.
            MainWindowInstance.CreateMainContextMenu();
            return MainWindowInstance.MainContextMenu;
        }

        internal static string GetDisplayName()
        {
            string displayName = ReflectorSettings.BroadcastName;

            // Falls back to the machine name when the broadcast name is blank or the system-name
            // option is on.
            if (string.IsNullOrWhiteSpace(displayName) == true || ReflectorSettings.UseSystemName == true)
            {
                displayName = Environment.MachineName;
            }

            return displayName;
        }

        internal static string GetDittoAccountPortalURL()
        {
            string urlString = GetDittoAccountPortalFriendlyURL();

            if (urlString.ToLower().StartsWith("http") == false)
            {
                urlString = "https://" + urlString;
            }

            return urlString;
        }

        internal static string GetDittoAccountPortalFriendlyURL()
        {
            string urlString = DITTOACCOUNTPORTALURL;

            // A non-blank config value replaces the built-in default.
            if (string.IsNullOrWhiteSpace(ReflectorConfigSettings.DittoAccountPortalURL) == false)
            {
                urlString = ReflectorConfigSettings.DittoAccountPortalURL;
            }

            // Remove trailing / if it exists
            if (urlString.EndsWith("/") == true)
            {
                urlString = urlString.Substring(0, urlString.Length - 1);
            }

            return urlString;
        }

        private static string GetDittoAlertsURL()
        {
            string urlString = DITTOALERTSURL;

            if (string.IsNullOrWhiteSpace(ReflectorConfigSettings.DittoAlertsURL) == false)
            {
                urlString = ReflectorConfigSettings.DittoAlertsURL;
            }

            // Remove trailing / if it exists
            if (urlString.EndsWith("/") == true)
            {
                urlString = urlString.Substring(0, urlString.Length - 1);
            }

            // Add scheme if needed
            if (urlString.ToLower().StartsWith("http") == false)
            {
                urlString = "https://" + urlString;
            }

            return urlString;
        }

        private static string GetDittoAPIBearerToken()
        {
            // The built-in token is used unless the config supplies a non-blank one.
            string bearerToken = DITTOAPIBEARERTOKEN;

            if (string.IsNullOrWhiteSpace(ReflectorConfigSettings.DittoAPIBearerToken) == false)
            {
                bearerToken = ReflectorConfigSettings.DittoAPIBearerToken;
            }

            return bearerToken;
        }

        private static string GetDittoAPIServerURL()
        {
            // Resolved the same way as the alerts URL: override, trailing slash removed, scheme
            // added.
            string urlString = DITTOAPISERVERURL;

            if (string.IsNullOrWhiteSpace(ReflectorConfigSettings.DittoAPIServerURL) == false)
            {
                urlString = ReflectorConfigSettings.DittoAPIServerURL;
            }

            // Remove trailing / if it exists
            if (urlString.EndsWith("/") == true)
            {
                urlString = urlString.Substring(0, urlString.Length - 1);
            }

            // Add scheme if needed
            if (urlString.ToLower().StartsWith("http") == false)
            {
                urlString = "https://" + urlString;
            }

            return urlString;
        }

        private static string GetDittoConnectServerURL()
        {
            // The scheme is added on top of the friendly form, which has already had its trailing
            // slash removed.
            string urlString = GetDittoConnectServerFriendlyURL();

            if (urlString.ToLower().StartsWith("http") == false)
            {
                urlString = "https://" + urlString;
            }

            return urlString;
        }

        internal static string GetDittoConnectServerFriendlyURL()
        {
            string urlString = DITTOCONNECTSERVERURL;
            
            if (string.IsNullOrWhiteSpace(ReflectorConfigSettings.DittoConnectServerURL) == false)
            {
                urlString = ReflectorConfigSettings.DittoConnectServerURL;
            }

            // Remove trailing / if it exists
            if (urlString.EndsWith("/") == true)
            {
                urlString = urlString.Substring(0, urlString.Length - 1);
            }

            return urlString;
        }

        private static string GetDittoPairingCode()
        {
            return ServerWrapper.GetDittoPairingCode();
        }

        internal static void LogAlertDisplayStatus(string alertId, bool didAlertGetDisplayed, string intendedShowTimeInGMTEpoch, RFServerWrapper.WinDTAlertDisplayScreenState screenState, string notes, string identifier, string title, RFServerWrapper.WinDTAlertSeverity severity, string description, string instruction, string expirationTimeString)
        {
            // One timestamp is used both for the file name, formatted to the second as
            // yyyyMMddHHmmss, and for the header. Because the file is opened in append mode, two
            // alerts logged within the same second go into the same file.
            DateTime now = DateTime.Now;
            string logName = ("Ditto Receiver").Replace(" ", "") + "Alert_" + now.ToString("yyyyMMddHHmmss") + ".log";
            string logFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ditto Receiver", "Emergency Alerts");
            string logFilePath = Path.Combine(logFolderPath, logName);

            // If the folder cannot be created, the method logs the error and returns without
            // writing anything.
            if (Directory.Exists(logFolderPath) == false)
            {
                try
                {
                    Directory.CreateDirectory(logFolderPath);
                }
                catch (Exception e)
                {
                    Logger.E(TAG, "[ALERTS] Unable to create local alert logging directory: " + logFolderPath + ". Exception: " + e.Message);
                    return;
                }
            }

            // Exceptions from opening or writing the file are not caught here and reach the
            // caller.
            using (TextWriter tw = new StreamWriter(logFilePath, true))
            {
                tw.WriteLine("Log time: " + now.ToShortDateString() + " " + now.ToShortTimeString());

                string version = App.GetAppVersion();
                // Blank values are written as "[null]" so that every field line is always present
                // in the log.
                tw.WriteLine("App version: " + (string.IsNullOrWhiteSpace(version) == true ? "[null]" : version));

                string userName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                tw.WriteLine("User: " + (string.IsNullOrWhiteSpace(userName) == true ? "[null]" : userName));
                tw.WriteLine("-------------------------------------");

                tw.WriteLine("Alert ID: " + (string.IsNullOrWhiteSpace(alertId) == true ? "[null]" : alertId));
                tw.WriteLine("Alert Identifier: " + (string.IsNullOrWhiteSpace(identifier) == true ? "[null]" : identifier));
                tw.WriteLine("Did alert get displayed: " + didAlertGetDisplayed);
                tw.WriteLine("Time alert was intended to show: " + (string.IsNullOrWhiteSpace(intendedShowTimeInGMTEpoch) == true ? "[null]" : intendedShowTimeInGMTEpoch));
                // The enum type-name prefix is removed from the member name, so only the remaining
                // part of the name is written.
                tw.WriteLine("Screen(s) state: " + screenState.ToString().Replace("WinDTAlertDisplayScreenState", ""));
                tw.WriteLine("Notes: " + (string.IsNullOrWhiteSpace(notes) == true ? "[null]" : notes));

                tw.WriteLine("Alert content");
                tw.WriteLine("-------------------------------------");
                tw.WriteLine("Title: " + (string.IsNullOrWhiteSpace(title) == true ? "[null]" : title));
                tw.WriteLine("Severity: " + severity.ToString().Replace("WinDTAlertSeverity", ""));
                tw.WriteLine("Description: " + (string.IsNullOrWhiteSpace(description) == true ? "[null]" : description));
                tw.WriteLine("Instructions: " + (string.IsNullOrWhiteSpace(instruction) == true ? "[null]" : instruction));
                tw.WriteLine("Expiration: " + (string.IsNullOrWhiteSpace(expirationTimeString) == true ? "[null]" : expirationTimeString));
                tw.WriteLine("-------------------------------------");
            }
        }

        internal static void OpenAboutWindow()
        {
            // Forwards to the single window instance; MainWindowInstance must already exist.
            MainWindowInstance.ShowAboutWindow();
        }

        internal static bool OpenPortalURL()
        {
            string portalString = GetDittoAccountPortalURL();

            Logger.V(TAG, "[UX] [DT] Opening portal URL: " + portalString);

            try
            {
                // Starting a process with a URL opens it in the system's default handler. Any
                // failure is logged and reported as false instead of being thrown.
                Process.Start(portalString);
            }
            catch (Exception e)
            {
                Logger.E(TAG, "[UX] [DT] ERROR: Unable to open portal URL.  Exception: " + e.Message);
                return false;
            }

            return true;
        }

        internal static bool OpenRoomLinkingURL(string pairingCode)
        {
            string portalString = GetDittoAccountPortalURL();

            Logger.V(TAG, "[UX] [DT] [PAIR] [LINK] Opening linking URL: " + portalString);

            try
            {
                // Opens the plain portal address, the same one OpenPortalURL opens.
                Process.Start(portalString);
            }
            catch (Exception e)
            {
                Logger.E(TAG, "[UX] [DT] [PAIR] [LINK] ERROR: Unable to open linking URL.  Exception: " + e.Message);
                return false;
            }

            return true;
        }

        internal static bool OpenRoomPairingURL(string pairingCode)
        {
            string portalString = GetDittoAccountPortalURL();
            portalString += "/activate";

            Logger.V(TAG, "[UX] [DT] [PAIR] Opening pairing URL: " + portalString);

            try
            {
                Process.Start(portalString);
            }
            catch (Exception e)
            {
                Logger.E(TAG, "[UX] [DT] [PAIR] ERROR: Unable to open pairing URL.  Exception: " + e.Message);
                return false;
            }

            return true;
        }

        internal static bool PairWithCode(string pairingCode, string pairingToken)
        {
            // Passes straight through to the core and returns its result.
            return ServerWrapper.PairWithCodeAndToken(pairingCode, pairingToken);
        }

        internal static bool PairWithOrganizationDeploymentCode(string orgId, string deploymentCode, string room, string deviceName)
        {
            // Passes straight through to the core with all four values unchanged.
            return ServerWrapper.PairWithOrganizationDeploymentCode(orgId, deploymentCode, room, deviceName);
        }

        internal static void RefreshDittoNetworkProperties(bool overrideChangeComparison)
        {
            // The flag is handed to the core unchanged.
            ServerWrapper.RefreshDittoNetworkProperties(overrideChangeComparison);
        }

        internal static void RendererDestroy(int clientIndex)
        {
            // Invoke runs the destroy call on the UI dispatcher thread and blocks the calling
            // thread until it has finished.
            Application.Current.Dispatcher.Invoke(new Action(delegate { ServerWrapper.RendererDestroy(clientIndex); }));
        }

        #endregion
    }
}
