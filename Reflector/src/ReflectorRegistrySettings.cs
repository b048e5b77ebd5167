/*
 * Reads and writes the program's settings in the Windows registry. Every read goes through
 * ReadValue, which opens the key read-only and returns null when the key or value is absent.
 * GetValue layers the machine-wide hive over the user's, and GetBool and GetString convert its
 * result. Every write goes through SetValue, which only touches HKEY_CURRENT_USER, so a value
 * supplied machine-wide can be read but never changed from here. LicenseKey, the Run entry and the
 * browser emulation value bypass GetValue and read a single hive.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Squirrels;
using SquirrelsWPFObjects;
namespace Reflector
{
    /// <summary>
    /// Values in the registry under App.REGSUBDIR. A value set for the whole machine (HKLM) wins over
    /// the user's (HKCU); writes go to the user's key.
    /// </summary>
    public static class ReflectorRegistrySettings
    {
        /// <summary>
        /// The per-user startup list; the value named App.APPNAME holds the quoted executable path.
        /// </summary>
        private const string RUNSUBDIR = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// Values under this key are named after an executable's file name and hold a DWORD number.
        /// </summary>
        private const string BROWSEREMULATIONSUBDIR = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

        public static bool BLNeedsValidated
        {
            get { return ReflectorRegistrySettings.GetBool("BLNeedsValidated"); }
            // Booleans are written as DWORD 1 or 0, and GetBool treats any nonzero number as true.
            set { ReflectorRegistrySettings.SetValue(App.REGSUBDIR, "BLNeedsValidated", value ? 1 : 0); }
        }

        /// <summary>
        /// No setter: the program reads this value but never writes it.
        /// </summary>
        public static bool DisableAutoUpdates
        {
            get { return ReflectorRegistrySettings.GetBool("DisableAutoUpdates"); }
        }

        public static string DittoDeploymentCode
        {
            get { return ReflectorRegistrySettings.GetString("DittoDeploymentCode"); }
        }

        public static string DittoOrganizationId
        {
            get { return ReflectorRegistrySettings.GetString("DittoOrganizationId"); }
        }

        public static string DittoPairingCode
        {
            get { return ReflectorRegistrySettings.GetString("DittoPairingCode"); }
        }

        public static string DittoPairingToken
        {
            get { return ReflectorRegistrySettings.GetString("DittoPairingToken"); }
        }

        /// <summary>
        /// The Windows "Run" entry that starts the program at login; one in HKLM counts as well.
        /// </summary>
        public static bool LaunchAtLogin
        {
            get
            {
                // Reading checks HKLM and then HKCU, but the setter edits only HKCU. With a
                // machine-wide entry present, setting false removes the user entry and the getter
                // still returns true.
                return ReflectorRegistrySettings.LaunchAtLoginSetInLocalMachine || ReflectorRegistrySettings.ReadValue(Registry.CurrentUser, RUNSUBDIR, App.APPNAME) != null;
            }
            set
            {
                // Quoting the path keeps a path that contains spaces as one command. False passes
                // null, which SetValue turns into deleting the entry.
                ReflectorRegistrySettings.SetValue(RUNSUBDIR, App.APPNAME, value ? "\"" + Process.GetCurrentProcess().MainModule.FileName + "\"" : null);
            }
        }

        public static bool LaunchAtLoginSetInLocalMachine
        {
            get { return ReflectorRegistrySettings.ReadValue(Registry.LocalMachine, RUNSUBDIR, App.APPNAME) != null; }
        }

        /// <summary>
        /// The user's key; null when none is stored.
        /// </summary>
        public static string LicenseKey
        {
            // Reads HKCU only, unlike the values read through GetString;
            // GetMassDeploymentLicenseKey reads the machine-wide key. The cast throws if the
            // stored value is not a string.
            get { return (string)ReflectorRegistrySettings.ReadValue(Registry.CurrentUser, App.REGSUBDIR, "LicenseKey"); }
            set { ReflectorRegistrySettings.SetValue(App.REGSUBDIR, "LicenseKey", value); }
        }

        public static bool OpenMenuAtStartup
        {
            get { return ReflectorRegistrySettings.GetBool("OpenMenuAtStartup"); }
        }

        public static bool PhonedHome
        {
            get { return ReflectorRegistrySettings.GetBool("PhonedHome"); }
            set { ReflectorRegistrySettings.SetValue(App.REGSUBDIR, "PhonedHome", value ? 1 : 0); }
        }

        public static bool ShowQuickConnectAtStartup
        {
            get { return ReflectorRegistrySettings.GetBool("ShowQuickConnectAtStartup"); }
        }

        public static bool UseClassicRenderer
        {
            get { return ReflectorRegistrySettings.GetBool("UseClassicRenderer"); }
            set { ReflectorRegistrySettings.SetValue(App.REGSUBDIR, "UseClassicRenderer", value ? 1 : 0); }
        }

        public static bool UseClassicRendererSetInLocalMachine
        {
            // Tests presence only, so an HKLM value of 0 still counts as set, although GetBool
            // would read it as false.
            get { return ReflectorRegistrySettings.ReadValue(Registry.LocalMachine, App.REGSUBDIR, "UseClassicRenderer") != null; }
        }

        public static bool UseLocalization
        {
            get { return ReflectorRegistrySettings.GetBool("UseLocalization"); }
            set { ReflectorRegistrySettings.SetValue(App.REGSUBDIR, "UseLocalization", value ? 1 : 0); }
        }

        public static bool UseLocalizationSetInLocalMachine
        {
            get { return ReflectorRegistrySettings.ReadValue(Registry.LocalMachine, App.REGSUBDIR, "UseLocalization") != null; }
        }

        public static bool UseRoamingFolder
        {
            get { return ReflectorRegistrySettings.GetBool("UseRoamingFolder"); }
        }

        /// <summary>
        /// The embedded web view's browser emulation for this program's executable; 0 when none is set.
        /// </summary>
        public static SquirrelsWebBrowserUtility.WebViewBrowserVersions WebViewBrowserVersion
        {
            get
            {
                object value = ReflectorRegistrySettings.ReadValue(Registry.CurrentUser, BROWSEREMULATIONSUBDIR, ReflectorRegistrySettings.ExecutableName);
                // A missing value becomes 0 through ?? before conversion. A stored number with no
                // matching enum member is still cast and returned as that number.
                return (SquirrelsWebBrowserUtility.WebViewBrowserVersions)Convert.ToInt32(value ?? 0);
            }
        }

        /// <summary>
        /// Removes the user's licence key, so the licence no longer checks as valid.
        /// </summary>
        public static void ForceExpireLicense()
        {
            ReflectorRegistrySettings.LicenseKey = null;
        }

        /// <summary>
        /// A key deployed for every user of the machine (HKLM), or null.
        /// </summary>
        public static string GetMassDeploymentLicenseKey()
        {
            return (string)ReflectorRegistrySettings.ReadValue(Registry.LocalMachine, App.REGSUBDIR, "LicenseKey");
        }

        public static void LogSettings()
        {
            // The licence key itself is never logged, only whether one is stored.
            Logger.P("[UX] [Startup] [SETTINGS] [Registry] LicenseKey: " + (string.IsNullOrEmpty(ReflectorRegistrySettings.LicenseKey) ? "[none]" : "[set]") + ", BLNeedsValidated: " + ReflectorRegistrySettings.BLNeedsValidated + ", PhonedHome: " + ReflectorRegistrySettings.PhonedHome);
            Logger.P("[UX] [Startup] [SETTINGS] [Registry] LaunchAtLogin: " + ReflectorRegistrySettings.LaunchAtLogin + ", UseClassicRenderer: " + ReflectorRegistrySettings.UseClassicRenderer + ", UseLocalization: " + ReflectorRegistrySettings.UseLocalization + ", UseRoamingFolder: " + ReflectorRegistrySettings.UseRoamingFolder);
            Logger.P("[UX] [Startup] [SETTINGS] [Registry] DisableAutoUpdates: " + ReflectorRegistrySettings.DisableAutoUpdates + ", OpenMenuAtStartup: " + ReflectorRegistrySettings.OpenMenuAtStartup + ", ShowQuickConnectAtStartup: " + ReflectorRegistrySettings.ShowQuickConnectAtStartup + ", WebViewBrowserVersion: " + ReflectorRegistrySettings.WebViewBrowserVersion);
        }

        public static void StoreWebViewBrowserVersion(SquirrelsWebBrowserUtility.WebViewBrowserVersions version)
        {
            // Written to HKCU as a DWORD, because the enum is cast to int first.
            ReflectorRegistrySettings.SetValue(BROWSEREMULATIONSUBDIR, ReflectorRegistrySettings.ExecutableName, (int)version);
        }

        private static string ExecutableName
        {
            // The file name without its folder, e.g. C:\Apps\Tool.exe gives Tool.exe; the
            // emulation key is indexed by this name.
            get { return Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName); }
        }

        /// <summary>
        /// Numbers (DWORD) other than 0 are true; a missing value is false.
        /// </summary>
        private static bool GetBool(string name)
        {
            // Example: HKLM holds 0 and HKCU holds 1. GetValue returns the HKLM 0 because ?? only
            // skips null, so the result is false. A string value is parsed by Convert.ToInt32,
            // which throws FormatException if the string is not numeric.
            return Convert.ToInt32(ReflectorRegistrySettings.GetValue(name) ?? 0) != 0;
        }

        private static string GetString(string name)
        {
            // Returns null when neither hive has the value. A non-string value such as a DWORD
            // makes the cast throw InvalidCastException.
            return (string)ReflectorRegistrySettings.GetValue(name);
        }

        private static object GetValue(string name)
        {
            // HKLM is read first and wins whenever the value exists there, whatever it holds.
            return ReflectorRegistrySettings.ReadValue(Registry.LocalMachine, App.REGSUBDIR, name) ?? ReflectorRegistrySettings.ReadValue(Registry.CurrentUser, App.REGSUBDIR, name);
        }

        private static object ReadValue(RegistryKey root, string subKey, string name)
        {
            // OpenSubKey opens read-only and returns null for a missing key; the using block
            // closes the handle once the value has been read.
            using (RegistryKey key = root.OpenSubKey(subKey))
            {
                return (key == null) ? null : key.GetValue(name);
            }
        }

        /// <summary>
        /// Writes to the user's key; null deletes the value.
        /// </summary>
        private static void SetValue(string subKey, string name, object value)
        {
            // CreateSubKey opens the key for writing, creating it and any missing parents first.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
            {
                if (value == null)
                {
                    // The false argument makes deleting an absent value a no-op rather than an
                    // exception.
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value);
                }
            }
        }
    }
}
