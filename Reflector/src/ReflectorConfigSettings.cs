/*
 * Exposes settings from ConfigurationManager.AppSettings as static, lazily cached properties. Each
 * getter checks its own Loaded flag. On the first read it fetches the key through a bool, double
 * or string helper, stores the result in its static field and sets the flag; every later read
 * returns the stored value, so config changes made after that are not seen. The flag, not the
 * value, marks a setting as loaded, so null or NaN results are cached as well. There is no
 * locking: two threads reading a setting for the first time can both run the fetch.
 */
using System.Configuration;
using SquirrelsWPFObjects;
namespace Reflector
{
    public class ReflectorConfigSettings : SquirrelsConfigSettings
    {
        /// <summary>
        /// Each key string matches its property name, but the two are separate texts, so renaming
        /// the property leaves the key unchanged. This one goes through the class's own double
        /// helper.
        /// </summary>
        public static double DebugTimerInterval
        {
            get
            {
                if (!ReflectorConfigSettings._DebugTimerIntervalLoaded)
                {
                    ReflectorConfigSettings._DebugTimerInterval = ReflectorConfigSettings.GetConfigValueAsDouble("DebugTimerInterval");
                    ReflectorConfigSettings._DebugTimerIntervalLoaded = true;
                }
                return ReflectorConfigSettings._DebugTimerInterval;
            }
        }

        /// <summary>
        /// Calls SquirrelsConfigSettings.GetConfigValueAsString directly with AppSettings, the same
        /// call the private string helper makes.
        /// </summary>
        public static string DittoAccountPortalURL
        {
            get
            {
                if (!ReflectorConfigSettings._DittoAccountPortalURLLoaded)
                {
                    ReflectorConfigSettings._DittoAccountPortalURL = SquirrelsConfigSettings.GetConfigValueAsString(ConfigurationManager.AppSettings, "DittoAccountPortalURL");
                    ReflectorConfigSettings._DittoAccountPortalURLLoaded = true;
                }
                return ReflectorConfigSettings._DittoAccountPortalURL;
            }
        }

        /// <summary>
        /// Only this property touches _DittoAlertsURL and its flag, so reading another URL setting
        /// does not load this key.
        /// </summary>
        public static string DittoAlertsURL
        {
            get
            {
                if (!ReflectorConfigSettings._DittoAlertsURLLoaded)
                {
                    ReflectorConfigSettings._DittoAlertsURL = SquirrelsConfigSettings.GetConfigValueAsString(ConfigurationManager.AppSettings, "DittoAlertsURL");
                    ReflectorConfigSettings._DittoAlertsURLLoaded = true;
                }
                return ReflectorConfigSettings._DittoAlertsURL;
            }
        }

        /// <summary>
        /// Loaded the same way as the other strings; the first result, null included, is kept for
        /// the rest of the process.
        /// </summary>
        public static string DittoAPIBearerToken
        {
            get
            {
                if (!ReflectorConfigSettings._DittoAPIBearerTokenLoaded)
                {
                    ReflectorConfigSettings._DittoAPIBearerToken = SquirrelsConfigSettings.GetConfigValueAsString(ConfigurationManager.AppSettings, "DittoAPIBearerToken");
                    ReflectorConfigSettings._DittoAPIBearerTokenLoaded = true;
                }
                return ReflectorConfigSettings._DittoAPIBearerToken;
            }
        }

        /// <summary>
        /// The static field holds null until this getter first runs, then holds the helper's
        /// result.
        /// </summary>
        public static string DittoAPIServerURL
        {
            get
            {
                if (!ReflectorConfigSettings._DittoAPIServerURLLoaded)
                {
                    ReflectorConfigSettings._DittoAPIServerURL = SquirrelsConfigSettings.GetConfigValueAsString(ConfigurationManager.AppSettings, "DittoAPIServerURL");
                    ReflectorConfigSettings._DittoAPIServerURLLoaded = true;
                }
                return ReflectorConfigSettings._DittoAPIServerURL;
            }
        }

        /// <summary>
        /// The field starts as null and is replaced exactly once, on the first read of this
        /// property.
        /// </summary>
        public static string DittoPINOverride
        {
            get
            {
                if (!ReflectorConfigSettings._DittoPINOverrideLoaded)
                {
                    ReflectorConfigSettings._DittoPINOverride = SquirrelsConfigSettings.GetConfigValueAsString(ConfigurationManager.AppSettings, "DittoPINOverride");
                    ReflectorConfigSettings._DittoPINOverrideLoaded = true;
                }
                return ReflectorConfigSettings._DittoPINOverride;
            }
        }

        public static string DittoConnectServerURL
        {
            get
            {
                if (!ReflectorConfigSettings._DittoConnectServerURLLoaded)
                {
                    ReflectorConfigSettings._DittoConnectServerURL = SquirrelsConfigSettings.GetConfigValueAsString(ConfigurationManager.AppSettings, "DittoConnectServerURL");
                    ReflectorConfigSettings._DittoConnectServerURLLoaded = true;
                }
                return ReflectorConfigSettings._DittoConnectServerURL;
            }
        }

        /// <summary>
        /// Second double setting; like DebugTimerInterval, its field is filled on first read with
        /// whatever the double helper returns, NaN included.
        /// </summary>
        public static double DittoScreenDimInterval
        {
            get
            {
                if (!ReflectorConfigSettings._DittoScreenDimIntervalLoaded)
                {
                    ReflectorConfigSettings._DittoScreenDimInterval = ReflectorConfigSettings.GetConfigValueAsDouble("DittoScreenDimInterval");
                    ReflectorConfigSettings._DittoScreenDimIntervalLoaded = true;
                }
                return ReflectorConfigSettings._DittoScreenDimInterval;
            }
        }

        /// <summary>
        /// Boolean settings go through the private bool helper, which passes false as the third
        /// argument to the base GetConfigValueAsBool.
        /// </summary>
        public static bool DisableAirPlay
        {
            get
            {
                if (!ReflectorConfigSettings._DisableAirPlayLoaded)
                {
                    ReflectorConfigSettings._DisableAirPlay = ReflectorConfigSettings.GetConfigValueAsBool("DisableAirPlay");
                    ReflectorConfigSettings._DisableAirPlayLoaded = true;
                }
                return ReflectorConfigSettings._DisableAirPlay;
            }
        }

        /// <summary>
        /// Each setting has its own flag pair, so reading this one loads only this key; the other
        /// Disable settings are fetched on their own first reads.
        /// </summary>
        public static bool DisableAlwaysOnTop
        {
            get
            {
                if (!ReflectorConfigSettings._DisableAlwaysOnTopLoaded)
                {
                    ReflectorConfigSettings._DisableAlwaysOnTop = ReflectorConfigSettings.GetConfigValueAsBool("DisableAlwaysOnTop");
                    ReflectorConfigSettings._DisableAlwaysOnTopLoaded = true;
                }
                return ReflectorConfigSettings._DisableAlwaysOnTop;
            }
        }

        public static bool DisableGoogleCast
        {
            get
            {
                if (!ReflectorConfigSettings._DisableGoogleCastLoaded)
                {
                    ReflectorConfigSettings._DisableGoogleCast = ReflectorConfigSettings.GetConfigValueAsBool("DisableGoogleCast");
                    ReflectorConfigSettings._DisableGoogleCastLoaded = true;
                }
                return ReflectorConfigSettings._DisableGoogleCast;
            }
        }

        public static bool DisableLaunchAtLogin
        {
            get
            {
                if (!ReflectorConfigSettings._DisableLaunchAtLoginLoaded)
                {
                    ReflectorConfigSettings._DisableLaunchAtLogin = ReflectorConfigSettings.GetConfigValueAsBool("DisableLaunchAtLogin");
                    ReflectorConfigSettings._DisableLaunchAtLoginLoaded = true;
                }
                return ReflectorConfigSettings._DisableLaunchAtLogin;
            }
        }

        public static bool DisableMiracast
        {
            get
            {
                if (!ReflectorConfigSettings._DisableMiracastLoaded)
                {
                    ReflectorConfigSettings._DisableMiracast = ReflectorConfigSettings.GetConfigValueAsBool("DisableMiracast");
                    ReflectorConfigSettings._DisableMiracastLoaded = true;
                }
                return ReflectorConfigSettings._DisableMiracast;
            }
        }

        /// <summary>
        /// EnableDebugTimer and DebugTimerInterval are cached independently; nothing here ties the
        /// interval to whether the timer is enabled.
        /// </summary>
        public static bool EnableDebugTimer
        {
            get
            {
                if (!ReflectorConfigSettings._EnableDebugTimerLoaded)
                {
                    ReflectorConfigSettings._EnableDebugTimer = ReflectorConfigSettings.GetConfigValueAsBool("EnableDebugTimer");
                    ReflectorConfigSettings._EnableDebugTimerLoaded = true;
                }
                return ReflectorConfigSettings._EnableDebugTimer;
            }
        }

        /// <summary>
        /// Same bool pattern; after the first read, editing the config does not change what this
        /// returns.
        /// </summary>
        public static bool EnableFullDittoAPILogging
        {
            get
            {
                if (!ReflectorConfigSettings._EnableFullDittoAPILoggingLoaded)
                {
                    ReflectorConfigSettings._EnableFullDittoAPILogging = ReflectorConfigSettings.GetConfigValueAsBool("EnableFullDittoAPILogging");
                    ReflectorConfigSettings._EnableFullDittoAPILoggingLoaded = true;
                }
                return ReflectorConfigSettings._EnableFullDittoAPILogging;
            }
        }

        public static bool EnableDecodedFrameLogging
        {
            get
            {
                if (!ReflectorConfigSettings._EnableDecodedFrameLoggingLoaded)
                {
                    ReflectorConfigSettings._EnableDecodedFrameLogging = ReflectorConfigSettings.GetConfigValueAsBool("EnableDecodedFrameLogging");
                    ReflectorConfigSettings._EnableDecodedFrameLoggingLoaded = true;
                }
                return ReflectorConfigSettings._EnableDecodedFrameLogging;
            }
        }

        /// <summary>
        /// The only string setting routed through the private string helper; the other string
        /// properties call the base helper directly with the same arguments.
        /// </summary>
        public static string LocationCode
        {
            get
            {
                if (!ReflectorConfigSettings._LocationCodeLoaded)
                {
                    ReflectorConfigSettings._LocationCode = ReflectorConfigSettings.GetConfigValueAsString("LocationCode");
                    ReflectorConfigSettings._LocationCodeLoaded = true;
                }
                return ReflectorConfigSettings._LocationCode;
            }
        }

        /// <summary>
        /// App startup reads this to set SquirrelsWindowsEnvironment.LogStartup, so the cached
        /// value is fixed from that point on.
        /// </summary>
        public static bool LogStartup
        {
            get
            {
                if (!ReflectorConfigSettings._LogStartupLoaded)
                {
                    ReflectorConfigSettings._LogStartup = ReflectorConfigSettings.GetConfigValueAsBool("LogStartup");
                    ReflectorConfigSettings._LogStartupLoaded = true;
                }
                return ReflectorConfigSettings._LogStartup;
            }
        }

        /// <summary>
        /// Debug display flags are cached per key like the rest; ShowDebugButtons and
        /// ShowDebugMenuOptions load separately.
        /// </summary>
        public static bool ShowDebugButtons
        {
            get
            {
                if (!ReflectorConfigSettings._ShowDebugButtonsLoaded)
                {
                    ReflectorConfigSettings._ShowDebugButtons = ReflectorConfigSettings.GetConfigValueAsBool("ShowDebugButtons");
                    ReflectorConfigSettings._ShowDebugButtonsLoaded = true;
                }
                return ReflectorConfigSettings._ShowDebugButtons;
            }
        }

        public static bool ShowDebugMenuOptions
        {
            get
            {
                if (!ReflectorConfigSettings._ShowDebugMenuOptionsLoaded)
                {
                    ReflectorConfigSettings._ShowDebugMenuOptions = ReflectorConfigSettings.GetConfigValueAsBool("ShowDebugMenuOptions");
                    ReflectorConfigSettings._ShowDebugMenuOptionsLoaded = true;
                }
                return ReflectorConfigSettings._ShowDebugMenuOptions;
            }
        }

        /// <summary>
        /// Each of the two Show*Background/Border settings keeps its own flag and value field, like
        /// every other setting here.
        /// </summary>
        public static bool ShowDeviceWindowBackground
        {
            get
            {
                if (!ReflectorConfigSettings._ShowDeviceWindowBackgroundLoaded)
                {
                    ReflectorConfigSettings._ShowDeviceWindowBackground = ReflectorConfigSettings.GetConfigValueAsBool("ShowDeviceWindowBackground");
                    ReflectorConfigSettings._ShowDeviceWindowBackgroundLoaded = true;
                }
                return ReflectorConfigSettings._ShowDeviceWindowBackground;
            }
        }

        public static bool ShowFullscreenBackgroundWindowBorder
        {
            get
            {
                if (!ReflectorConfigSettings._ShowFullscreenBackgroundWindowBorderLoaded)
                {
                    ReflectorConfigSettings._ShowFullscreenBackgroundWindowBorder = ReflectorConfigSettings.GetConfigValueAsBool("ShowFullscreenBackgroundWindowBorder");
                    ReflectorConfigSettings._ShowFullscreenBackgroundWindowBorderLoaded = true;
                }
                return ReflectorConfigSettings._ShowFullscreenBackgroundWindowBorder;
            }
        }

        /// <summary>
        /// All three helpers read ConfigurationManager.AppSettings; only this one adds an extra
        /// argument, false, to the base call.
        /// </summary>
        private static bool GetConfigValueAsBool(string key)
        {
            return SquirrelsConfigSettings.GetConfigValueAsBool(ConfigurationManager.AppSettings, key, false);
        }

        /// <summary>
        /// Takes no extra argument, unlike the bool helper; the NaN field initializers are not a
        /// fallback for a missing key.
        /// </summary>
        private static double GetConfigValueAsDouble(string key)
        {
            return SquirrelsConfigSettings.GetConfigValueAsDouble(ConfigurationManager.AppSettings, key);
        }

        /// <summary>
        /// Used only by LocationCode.
        /// </summary>
        private static string GetConfigValueAsString(string key)
        {
            return SquirrelsConfigSettings.GetConfigValueAsString(ConfigurationManager.AppSettings, key);
        }

        /// <summary>
        /// Each setting pairs a Loaded flag with a value field; the flag starts false, is set only
        /// by the matching getter and is never reset.
        /// </summary>
        private static bool _DebugTimerIntervalLoaded = false;

        /// <summary>
        /// This NaN is never returned: the getter overwrites the field before its first return.
        /// </summary>
        private static double _DebugTimerInterval = double.NaN;

        private static bool _DittoAccountPortalURLLoaded = false;

        private static string _DittoAccountPortalURL = null;

        private static bool _DittoAlertsURLLoaded = false;

        private static string _DittoAlertsURL = null;

        private static bool _DittoAPIBearerTokenLoaded = false;

        private static string _DittoAPIBearerToken = null;

        private static bool _DittoAPIServerURLLoaded = false;

        private static string _DittoAPIServerURL = null;

        private static bool _DittoPINOverrideLoaded = false;

        private static string _DittoPINOverride = null;

        private static bool _DittoConnectServerURLLoaded = false;

        private static string _DittoConnectServerURL = null;

        private static bool _DittoScreenDimIntervalLoaded = false;

        private static double _DittoScreenDimInterval = double.NaN;

        private static bool _DisableAirPlayLoaded = false;

        private static bool _DisableAirPlay = false;

        private static bool _DisableAlwaysOnTopLoaded = false;

        private static bool _DisableAlwaysOnTop = false;

        private static bool _DisableGoogleCastLoaded = false;

        private static bool _DisableGoogleCast = false;

        private static bool _DisableLaunchAtLoginLoaded = false;

        private static bool _DisableLaunchAtLogin = false;

        private static bool _DisableMiracastLoaded = false;

        private static bool _DisableMiracast = false;

        private static bool _EnableDebugTimerLoaded = false;

        private static bool _EnableDebugTimer = false;

        private static bool _EnableFullDittoAPILoggingLoaded = false;

        private static bool _EnableFullDittoAPILogging = false;

        private static bool _EnableDecodedFrameLoggingLoaded = false;

        private static bool _EnableDecodedFrameLogging = false;

        private static bool _LocationCodeLoaded = false;

        /// <summary>
        /// The "en-US" initializer is not a fallback: LocationCode overwrites the field on its
        /// first read before returning, so the property only ever returns the helper's result.
        /// </summary>
        private static string _LocationCode = "en-US";

        private static bool _LogStartupLoaded = false;

        private static bool _LogStartup = false;

        private static bool _ShowDebugButtonsLoaded = false;

        private static bool _ShowDebugButtons = false;

        private static bool _ShowDebugMenuOptionsLoaded = false;

        private static bool _ShowDebugMenuOptions = false;

        private static bool _ShowDeviceWindowBackgroundLoaded = false;

        private static bool _ShowDeviceWindowBackground = false;

        private static bool _ShowFullscreenBackgroundWindowBorderLoaded = false;

        /// <summary>
        /// Like every other value field here, this initializer is replaced before the property
        /// first returns.
        /// </summary>
        private static bool _ShowFullscreenBackgroundWindowBorder = false;
    }
}
