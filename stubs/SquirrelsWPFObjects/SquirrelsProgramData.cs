// Stand-in for SquirrelsWPFObjects.SquirrelsProgramData of the maker's SquirrelsWPFObjects library (not served by any registry).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SquirrelsWPFObjects
{
    /// <summary>Machine-wide files in CommonApplicationData\[AppName]: the stored licence key, the silent-install key, the trial start and a key/value store.</summary>
    public static class SquirrelsProgramData
    {
        private const string STOREDKEYFILENAME = "StoredKey.txt";
        private const string SILENTINSTALLKEYFILENAME = "SilentInstallKey.txt";
        private const string TRIALSTARTFILENAME = "TrialStart.txt";
        private const string VALUESFILENAME = "Values.xml";
        private const string SECUREVALUESFILENAME = "SecureValues.xml";
        private static readonly object FileLock = new object();

        private static string FolderPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SquirrelsSettings.AppName); }
        }

        public static string GetStoredKey()
        {
            return ReadText(STOREDKEYFILENAME);
        }

        public static void StoreKey(string key)
        {
            WriteText(STOREDKEYFILENAME, key);
        }

        /// <summary>The key an offline installer left during a silent install, or null.</summary>
        public static string GetSilentInstallKey()
        {
            return ReadText(SILENTINSTALLKEYFILENAME);
        }

        /// <summary>Stores the trial start; null removes it.</summary>
        public static void StoreTrialStart(DateTime? trialStart)
        {
            WriteText(TRIALSTARTFILENAME, trialStart.HasValue ? trialStart.Value.ToString("o", CultureInfo.InvariantCulture) : null);
        }

        /// <summary>The stored trial start, or null when none is stored or it can't be read.</summary>
        public static DateTime? GetTrialStart()
        {
            DateTime trialStart;
            if (DateTime.TryParse(ReadText(TRIALSTARTFILENAME), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out trialStart))
            {
                return trialStart;
            }
            return null;
        }

        /// <summary>A stored value, or null; secure values are kept encrypted for this machine.</summary>
        public static string GetStoredValueForKey(string key, bool useSecure)
        {
            string value;
            lock (FileLock)
            {
                if (!ReadValues(useSecure).TryGetValue(key, out value))
                {
                    return null;
                }
            }

            if (!useSecure)
            {
                return value;
            }

            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.LocalMachine));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Stores a value (null removes the key).</summary>
        public static void StoreValueForKey(string key, string value, bool useSecure)
        {
            lock (FileLock)
            {
                Dictionary<string, string> values = ReadValues(useSecure);
                if (value == null)
                {
                    values.Remove(key);
                }
                else
                {
                    values[key] = useSecure ? Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.LocalMachine)) : value;
                }
                SquirrelsSettings.WriteFile(Path.Combine(FolderPath, useSecure ? SECUREVALUESFILENAME : VALUESFILENAME), values);
            }
        }

        private static Dictionary<string, string> ReadValues(bool useSecure)
        {
            string path = Path.Combine(FolderPath, useSecure ? SECUREVALUESFILENAME : VALUESFILENAME);
            try
            {
                return File.Exists(path) ? SquirrelsSettings.ReadFile(path) : new Dictionary<string, string>();
            }
            catch (Exception)
            {
                return new Dictionary<string, string>();
            }
        }

        private static string ReadText(string fileName)
        {
            string path = Path.Combine(FolderPath, fileName);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        private static void WriteText(string fileName, string text)
        {
            string path = Path.Combine(FolderPath, fileName);
            if (text == null)
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                return;
            }
            Directory.CreateDirectory(FolderPath);
            File.WriteAllText(path, text);
        }
    }
}
