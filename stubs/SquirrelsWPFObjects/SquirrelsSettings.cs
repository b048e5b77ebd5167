// Stand-in for SquirrelsWPFObjects.SquirrelsSettings of the maker's SquirrelsWPFObjects library (not served by any registry).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SquirrelsWPFObjects
{
    /// <summary>Key/value settings kept in ApplicationData\[AppName]\Settings.xml, and command-line input passed on by a second instance.</summary>
    public static class SquirrelsSettings
    {
        private const string SETTINGSFILENAME = "Settings.xml";
        private const string PASSEDARGSFILENAME = "PassedArgs.txt";
        private static readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public static string AppName { get; set; }

        public static bool SettingsLoaded { get; private set; }

        public static bool DidDeleteSettingsFile { get; private set; }

        public static string SettingsFilePath
        {
            get { return Path.Combine(SettingsFolder, SETTINGSFILENAME); }
        }

        private static string SettingsFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppName); }
        }

        /// <summary>Reads the settings file; an unreadable file is deleted and DidDeleteSettingsFile set.</summary>
        public static void LoadSettings()
        {
            lock (Values)
            {
                Values.Clear();
                DidDeleteSettingsFile = false;
                string path = SettingsFilePath;
                if (File.Exists(path))
                {
                    try
                    {
                        foreach (KeyValuePair<string, string> pair in ReadFile(path))
                        {
                            Values[pair.Key] = pair.Value;
                        }
                    }
                    catch (Exception)
                    {
                        Values.Clear();
                        File.Delete(path);
                        DidDeleteSettingsFile = true;
                    }
                }
                SettingsLoaded = true;
            }
        }

        /// <summary>The stored value converted to T (enums by name, others invariant), or defaultValue when missing or not convertible.</summary>
        public static T GetValue<T>(string key, T defaultValue)
        {
            string text;
            lock (Values)
            {
                if (!Values.TryGetValue(key, out text))
                {
                    return defaultValue;
                }
            }

            try
            {
                Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                if (type.IsEnum)
                {
                    return (T)Enum.Parse(type, text, true);
                }
                return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>Stores a value (null removes the key); written to the file by SaveSettings.</summary>
        public static void SetValue(string key, object value)
        {
            lock (Values)
            {
                if (value == null)
                {
                    Values.Remove(key);
                }
                else
                {
                    Values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
        }

        public static void SaveSettings()
        {
            lock (Values)
            {
                WriteFile(SettingsFilePath, Values);
            }
        }

        /// <summary>Returns and consumes the arguments a second instance passed on, or null.</summary>
        public static string[] RetrievePassedCommandLineArgs()
        {
            string path = Path.Combine(SettingsFolder, PASSEDARGSFILENAME);
            if (!File.Exists(path))
            {
                return null;
            }

            try
            {
                string[] args = File.ReadAllLines(path);
                File.Delete(path);
                return args;
            }
            catch (IOException)
            {
                return null;
            }
        }

        internal static void PassCommandLineArgs(string[] args)
        {
            Directory.CreateDirectory(SettingsFolder);
            string path = Path.Combine(SettingsFolder, PASSEDARGSFILENAME);
            string tempPath = path + "." + Guid.NewGuid().ToString("N");
            File.WriteAllLines(tempPath, args);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(tempPath, path);
        }

        internal static Dictionary<string, string> ReadFile(string path)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (XElement element in XDocument.Load(path).Root.Elements("Setting"))
            {
                values[(string)element.Attribute("Key")] = element.Value;
            }
            return values;
        }

        internal static void WriteFile(string path, Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            new XDocument(new XElement("Settings", values.Select(pair => new XElement("Setting", new XAttribute("Key", pair.Key), pair.Value)))).Save(path);
        }
    }
}
