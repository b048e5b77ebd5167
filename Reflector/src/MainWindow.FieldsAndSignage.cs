/*
 * Receives receiver notifications through MainWindow's IRFServerWrapperCallback methods and turns
 * them into application state. The advanced-setting callbacks map each incoming value onto
 * ReflectorSettings or ReflectorRegistrySettings. They write only when the value differs, and the
 * ReflectorSettings ones also raise a matching ValueChanged flag. The connection-info and signage
 * callbacks cache what they receive in the internal Ditto fields. Then, inside
 * UiThreadDispatcher.Invoke, they adjust system sleep and ask the Ditto main window and the
 * mirroring connection-info windows to refresh. The signage-change and precache callbacks return
 * at once while IsReflectorClosing is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using Reflector.Controls;
using Squirrels;
using SquirrelsWPFControls;
using SquirrelsWPFObjects;
using RFServerWrapper;
using System.Windows.Forms;
using Reflector;

namespace Reflector
{
    public partial class MainWindow : Window, IRFServerWrapperCallback
    {
        #region Global Variables
        /// <summary>
        /// Being static, each command is one object shared by every MainWindow, and it can be
        /// referenced without an instance.
        /// </summary>
        public static RoutedCommand FullScreenCommand = new RoutedCommand();
        public static RoutedCommand ShowHideCommand = new RoutedCommand();
        #endregion

        #region Internal Variables
        /// <summary>
        /// These fields cache the latest connection-info and signage state sent by the callbacks
        /// below. RFServerWrapperDittoShowConnectionInfoChanged sets its two fields inside the
        /// dispatched action. RFServerWrapperDittoSignageChangedWithFile sets its fields on the
        /// calling thread before dispatching.
        /// </summary>
        internal WinDTReceiverConnectionInfoPosition DittoConnectionInfoPosition;
        internal WinDTReceiverOnscreenCodePosition DittoOnscreenCodePosition;
        internal bool DittoShowConnectionInfo = false;
        internal bool DittoSignageEnabled = false;
        internal string DittoSignageId = null;
        internal int DittoSignageLoopCount = 0;
        internal string DittoSignagePath = null;
        internal bool DittoSignagePlaySound = false;
        internal bool DittoSignagePlayUntilEnd = false;
        internal WinDTSignageContentType DittoSignageType;
        #endregion

        #region Private Variables
        private static bool _IsReflectorClosing = false;
        private delegate void UpdateDeviceWindowLayoutAsyncDelegate(bool forceArrange);
        private bool AreAlertsEnabled = false;
        private System.Windows.Threading.DispatcherTimer CloseHangTimer = null;
        private WinDTReceiverStatus CurrentStatus;
        private DittoMainWindow DittoMainWindowInstance = null;
        private DittoPairingWindow DittoPairingWindowInstance = null;
        private bool InProcessOfFirstTimePairing = false;
        private bool IsDittoAbleToMirror = false;
        private bool IsDittoPaired = false;
        private bool IsFullScreenOpen = false;
        #endregion

        #region Internal Constants
        private const string TAG = "MainWindow";
        // Built-in service defaults; a non-blank config value replaces each one.
        internal const string DITTOACCOUNTPORTALURL = "portal.service.example";
        internal const string DITTOALERTSURL = "alerts.service.example";
        internal const string DITTOAPIBEARERTOKEN = "";
        internal const string DITTOAPISERVERURL = "api.service.example";
        internal const string DITTOCONNECTSERVERURL = "connect.service.example";
        // Keys of the values kept in the program data store.
        internal const string DITTOAPIDEVICEIDKEY = "DittoAPIDeviceID";
        internal const string DITTOAPITOKENPRIVATEKEY = "DittoAPITokenPrivate";
        internal const string DITTOAPITOKENPUBLICKEY = "DittoAPITokenPublic";
        internal const string DITTOOVERRIDEREGDEPLOYCODE = "DittoOverrideRegDeployCode";
        internal const string DITTOOVERRIDEREGPAIRINGCODE = "DittoOverrideRegPairingCode";
        internal const string DITTOPAIRINGCODEKEY = "DittoPairingCode";
        public enum RecordMode
        {
            Record,
            Broadcast
        }
        #endregion

        #region Internal Static Variables
        internal static bool IsAlertShowing = false;
        internal static bool IsRecording = false;
        internal static bool IsUpdatingLayout = false;
        internal static bool IsVoiceOverOn = false;
        internal static bool IsWebcamOn = false;
        internal static RFWinWebcamDevice SelectedWebcamDevice = null;
        #endregion

        #region Static Variables
        internal static bool UpdateDeviceWindowLayoutForceArrange = false;
        /// <summary>
        /// This is a registry subkey path with no hive prefix, plus the value name read under it,
        /// so the code that opens it chooses the hive.
        /// </summary>
        private static string MiracastPlayToReceiverKey = "Software\\Microsoft\\PlayToReceiver";
        private static string MiracastPlayToReceiverAutoEnabledValue = "AutoEnabled";
        #endregion

        #region Events - BEGIN

        #region SERVER status Events

        /// <summary>
        /// The incoming text is matched case-insensitively through ToUpper. A null or whitespace
        /// value is treated as INFO. For example, "debug" maps to LogLevel.DEBUG, while "INFO" or
        /// an unrecognised word such as "trace" maps to LogLevel.PRODUCTION.
        /// </summary>
        public void RFServerWrapperDittoSettingsAdvancedLoggingLevelChanged(string settingsAdvancedLoggingLevel)
        {
            Squirrels.Logger.V(TAG, "[UX] [DT] [SETTINGS] Possible Logging Level setting change: " + (string.IsNullOrWhiteSpace(settingsAdvancedLoggingLevel) ? "[null]" : settingsAdvancedLoggingLevel));
            if (string.IsNullOrWhiteSpace(settingsAdvancedLoggingLevel))
                settingsAdvancedLoggingLevel = "INFO";
            LogLevel newLoggingLevel = ReflectorSettings.LoggingLevel;
            switch (settingsAdvancedLoggingLevel.ToUpper())
            {
                case "ERROR":
                    newLoggingLevel = LogLevel.ERROR;
                    break;
                case "WARNING":
                    newLoggingLevel = LogLevel.WARNING;
                    break;
                case "PRODUCTION":
                    newLoggingLevel = LogLevel.PRODUCTION;
                    break;
                case "DEBUG":
                    newLoggingLevel = LogLevel.DEBUG;
                    break;
                case "VERBOSE":
                    newLoggingLevel = LogLevel.VERBOSE;
                    break;
                // No INFO member is used here, so INFO lands on PRODUCTION together with every
                // unmatched value.
                case "INFO":
                default:
                    newLoggingLevel = LogLevel.PRODUCTION;
                    break;
            }
            // When the level is unchanged, nothing is written and LoggingLevelValueChanged stays
            // as it was. This method only ever sets the flag to true and never clears it.
            if (ReflectorSettings.LoggingLevel != newLoggingLevel)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] Logging Level setting changed: " + newLoggingLevel.ToString());
                ReflectorSettings.LoggingLevel = newLoggingLevel;
                ReflectorSettings.LoggingLevelValueChanged = true;
            }
        }

        /// <summary>
        /// The settings store the inverse flag, so an enabled value of true becomes DisableAirPlay
        /// = false. Repeating the same value is a no-op.
        /// </summary>
        public void RFServerWrapperDittoSettingsAdvancedAirPlayEnabledChanged(bool settingsAdvancedAirplayEnabled)
        {
            bool newDisableAirPlay = !settingsAdvancedAirplayEnabled;
            if (ReflectorSettings.DisableAirPlay != newDisableAirPlay)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] AirPlay Enabled setting changed: " + settingsAdvancedAirplayEnabled.ToString());
                ReflectorSettings.DisableAirPlay = newDisableAirPlay;
                ReflectorSettings.DisableAirPlayValueChanged = true;
            }
        }

        /// <summary>
        /// This follows the same inversion and change-only write as the AirPlay handler, here for
        /// DisableChromecast and its flag.
        /// </summary>
        public void RFServerWrapperDittoSettingsAdvancedCastEnabledChanged(bool settingsAdvancedCastEnabled)
        {
            bool newDisableChromecast = !settingsAdvancedCastEnabled;
            if (ReflectorSettings.DisableChromecast != newDisableChromecast)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] Cast Enabled setting changed: " + settingsAdvancedCastEnabled.ToString());
                ReflectorSettings.DisableChromecast = newDisableChromecast;
                ReflectorSettings.DisableChromecastValueChanged = true;
            }
        }

        /// <summary>
        /// This is the same pattern again, with enabled = false giving DisableMiracast = true and
        /// raising DisableMiracastValueChanged.
        /// </summary>
        public void RFServerWrapperDittoSettingsAdvancedMiracastEnabledChanged(bool settingsAdvancedMiracastEnabled)
        {
            bool newDisableMiracast = !settingsAdvancedMiracastEnabled;
            if (ReflectorSettings.DisableMiracast != newDisableMiracast)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] Miracast Enabled setting changed: " + settingsAdvancedMiracastEnabled.ToString());
                ReflectorSettings.DisableMiracast = newDisableMiracast;
                ReflectorSettings.DisableMiracastValueChanged = true;
            }
        }

        /// <summary>
        /// This is the same pattern, applied to DisableSsp and DisableSspValueChanged.
        /// </summary>
        public void RFServerWrapperDittoSettingsAdvancedSSPEnabledChanged(bool settingsAdvancedSSPEnabled)
        {
            bool newDisableSsp = !settingsAdvancedSSPEnabled;
            if (ReflectorSettings.DisableSsp != newDisableSsp)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] SSP Enabled setting changed: " + settingsAdvancedSSPEnabled.ToString());
                ReflectorSettings.DisableSsp = newDisableSsp;
                ReflectorSettings.DisableSspValueChanged = true;
            }
        }

        /// <summary>
        /// Unlike the Disable* handlers, this writes straight to ReflectorRegistrySettings and
        /// raises no ValueChanged flag.
        /// </summary>
        public void RFServerWrapperDittoSettingsAdvancedLaunchAtLoginChanged(bool settingsAdvancedLaunchAtLogin)
        {
            if (ReflectorRegistrySettings.LaunchAtLogin != settingsAdvancedLaunchAtLogin)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] Launch At Login setting changed: " + settingsAdvancedLaunchAtLogin.ToString());
                ReflectorRegistrySettings.LaunchAtLogin = settingsAdvancedLaunchAtLogin;
            }
        }

        /// <summary>
        /// Like the launch-at-login handler, this writes straight to ReflectorRegistrySettings and
        /// raises no ValueChanged flag.
        /// </summary>
        public void RFServerWrapperDittoSettingsAdvancedUseClassicRendererChanged(bool settingsAdvancedUseClassicRenderer)
        {
            if (ReflectorRegistrySettings.UseClassicRenderer != settingsAdvancedUseClassicRenderer)
            {
                Squirrels.Logger.I(TAG, "[UX] [DT] [SETTINGS] Use Classic Renderer setting changed: " + settingsAdvancedUseClassicRenderer.ToString());
                ReflectorRegistrySettings.UseClassicRenderer = settingsAdvancedUseClassicRenderer;
            }
        }
        #endregion

        #region SERVER context/device status Events

        public void RFServerWrapperDittoShowConnectionInfoChanged(bool showConnectionInfo, WinDTReceiverConnectionInfoPosition connectionInfoPosition)
        {
            // Replace strips the enum's type name from its text, in case ToString includes it, so
            // the log shows only the member.
            Squirrels.Logger.I(TAG, "[UX] [DT] [CONNINFOBAR] Connection info bar changed: " + showConnectionInfo.ToString() +  ", " + connectionInfoPosition.ToString().Replace("WinDTReceiverConnectionInfoPosition", ""));
            // Both fields are assigned inside the same dispatched action, before the two refresh
            // calls, so those refreshes can see the new values.
            UiThreadDispatcher.Invoke((Action)(() =>
            {
                DittoShowConnectionInfo = showConnectionInfo;
                DittoConnectionInfoPosition = connectionInfoPosition;

                // When no Ditto main window exists, its refresh is skipped, but the mirroring
                // connection-info windows are still refreshed.
                if (DittoMainWindowInstance != null)
                    DittoMainWindowInstance.RefreshShowConnectionInfo();
                RefreshDittoMirroringConnectionInfoWindows();
            }));
        }
        #endregion

        #region SERVER signage/cache Events

        /// <summary>
        /// A cache miss only writes a warning to the log, and a cache stall below does nothing at
        /// all.
        /// </summary>
        public void RFServerWrapperDittoSignageCacheMiss(string id)
        {
            Squirrels.Logger.W(TAG, "[UX] [DT] [SIGNAGE] Signage cache miss not implemented");
        }

        public void RFServerWrapperDittoSignageCacheStall(string id)
        {
        }

        /// <summary>
        /// Each progress report calls SetSignageIsDownloading with true and the given percent. This
        /// callback never passes false.
        /// </summary>
        public void RFServerWrapperDittoSiginageDownloadProgress(float percent)
        {
            UiThreadDispatcher.Invoke((Action)(() =>
            {
                if (DittoMainWindowInstance != null)
                    DittoMainWindowInstance.SetSignageIsDownloading(true, percent);
            }));
        }

        /// <summary>
        /// One notification carries the full signage state, and all of it is stored before the UI
        /// work runs. The position is written to DittoConnectionInfoPosition, the same field the
        /// connection-info callback uses, so whichever callback arrives last decides the position.
        /// </summary>
        public void RFServerWrapperDittoSignageChangedWithFile(bool signageEnabled, WinDTReceiverConnectionInfoPosition position, string id, string path, WinDTSignageContentType type, bool playSound, int loopCount, bool playUntilEnd)
        {
            // During shutdown the notification is dropped entirely. Neither the fields nor the
            // sleep state change.
            if (MainWindow.IsReflectorClosing)
                return;
            Squirrels.Logger.I(TAG, "[UX] [DT] [SIGNAGE] Signage changed with file: " + signageEnabled.ToString() + ", " + position.ToString().Replace("WinDTReceiverConnectionInfoPosition", "") + ", " + (string.IsNullOrWhiteSpace(id) ? "[null]" : id) + ", " + (string.IsNullOrWhiteSpace(path) ? "[null]" : path) + ", " + type.ToString().Replace("WinDTSignageContentType", "") + ", " + playSound.ToString() + ", " + loopCount.ToString() + ", " + playUntilEnd.ToString());
            DittoConnectionInfoPosition = position;
            DittoSignageEnabled = signageEnabled;
            DittoSignageId = id;
            DittoSignagePath = path;
            DittoSignageType = type;
            DittoSignagePlaySound = playSound;
            DittoSignageLoopCount = loopCount;
            DittoSignagePlayUntilEnd = playUntilEnd;
            
            UiThreadDispatcher.Invoke((Action)(() =>
            {
                // This block runs only when the DisableScreensaver setting is off. Then enabled
                // signage blocks system sleep and disabled signage allows it again. When the
                // setting is on, sleep is left untouched here.
                if (!ReflectorSettings.DisableScreensaver)
                {
                    if (DittoSignageEnabled)
                        SquirrelsWindowsSystemFunctions.DisableSleep();
                    else
                        SquirrelsWindowsSystemFunctions.EnableSleep();
                }
                if (DittoMainWindowInstance != null)
                    DittoMainWindowInstance.RefreshSignageAsync();
                RefreshDittoMirroringConnectionInfoWindows();
            }));
        }

        /// <summary>
        /// The request is passed to the Ditto main window on the dispatcher. If that window does
        /// not exist, the request is dropped.
        /// </summary>
        public void RFServerWrapperDittoSignagePrecacheFile(string id, string path, WinDTSignageContentType type)
        {
            if (MainWindow.IsReflectorClosing)
                return;
            Squirrels.Logger.I(TAG, "[UX] [DT] [SIGNAGE] [PRECACHE] Signage precache with file: " + (string.IsNullOrWhiteSpace(id) ? "[null]" : id) + ", " + (string.IsNullOrWhiteSpace(path) ? "[null]" : path) + ", " + type.ToString().Replace("WinDTSignageContentType", ""));
            UiThreadDispatcher.Invoke((Action)(() =>
            {
                if (DittoMainWindowInstance != null)
                    DittoMainWindowInstance.PrecacheSignage(id, path, type);
            }));
        }

        #endregion
        #endregion
    }
}
