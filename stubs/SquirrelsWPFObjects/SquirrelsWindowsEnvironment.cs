// Stand-in for SquirrelsWPFObjects.SquirrelsWindowsEnvironment of the maker's SquirrelsWPFObjects library (not served by any registry).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using Squirrels;

namespace SquirrelsWPFObjects
{
    /// <summary>Facts about the machine, its screens and taskbar, the command line and other running instances.</summary>
    public static class SquirrelsWindowsEnvironment
    {
        public enum TaskbarPosition
        {
            Unknown,
            Left,
            Top,
            Right,
            Bottom
        }

        /// <summary>Windows versions as major * 100 + minor.</summary>
        public enum WindowsVersions
        {
            Windows7 = 601,
            Seven = Windows7,
            Windows8_1 = 603,
            Windows10 = 1000
        }

        private const string STARTUPLOGFILENAME = "Startup.log";
        private static string _AppName;
        private static Mutex InstanceMutex;
        private static OperatingSystem _OsVersion;
        // Kept as object so this class loads where WPF is missing (tests under Mono).
        private static object _AppCurrent;

        public static Application AppCurrent
        {
            get { return (Application)_AppCurrent; }
            set { _AppCurrent = value; }
        }

        public static string AppGuid { get; set; }

        /// <summary>Names the output folder; the log file moves there.</summary>
        public static string AppName
        {
            get { return _AppName; }
            set
            {
                _AppName = value;
                Logger.LogFilePath = Path.Combine(GetDefaultOutputFileDirectory(false), value + ".log");
            }
        }

        public static string AppVersion { get; set; }

        /// <summary>Other apps whose running copy stops this one from opening.</summary>
        public static List<InstalledApp> AltApps { get; } = new List<InstalledApp>();

        /// <summary>When set, the startup steps are written to Startup.log in the output folder.</summary>
        public static bool LogStartup { get; set; }

        public static string CurrentDirectory
        {
            get { return Environment.CurrentDirectory; }
        }

        public static bool Is64BitOs
        {
            get { return Environment.Is64BitOperatingSystem; }
        }

        public static bool Is64BitProcess
        {
            get { return Environment.Is64BitProcess; }
        }

        /// <summary>The real Windows version (Environment.OSVersion is capped by the manifest).</summary>
        public static OperatingSystem OsVersion
        {
            get
            {
                if (_OsVersion == null)
                {
                    OsVersionInfo info = new OsVersionInfo();
                    info.Size = Marshal.SizeOf(typeof(OsVersionInfo));
                    _OsVersion = (RtlGetVersion(ref info) == 0) ? new OperatingSystem(PlatformID.Win32NT, new Version(info.Major, info.Minor, info.Build, 0)) : Environment.OSVersion;
                }
                return _OsVersion;
            }
        }

        public static string OsVersionDescription
        {
            get { return ReadRegistryString(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName"); }
        }

        public static string CpuType
        {
            get { return ReadRegistryString(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\CentralProcessor\0", "ProcessorNameString").Trim(); }
        }

        public static string CpuSpeed
        {
            get
            {
                object mhz = Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\CentralProcessor\0", "~MHz", null);
                return (mhz == null) ? string.Empty : mhz + " MHz";
            }
        }

        public static int NumberOfProcessorCores
        {
            get { return Environment.ProcessorCount; }
        }

        public static string Memory
        {
            get
            {
                long kilobytes;
                return GetPhysicallyInstalledSystemMemory(out kilobytes) ? (kilobytes / 1024) + " MB" : string.Empty;
            }
        }

        public static string SystemManufacturer
        {
            get { return ReadRegistryString(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemManufacturer"); }
        }

        public static string SystemModel
        {
            get { return ReadRegistryString(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemProductName"); }
        }

        /// <summary>True when Windows is at least the given version (and, at that version, at least build minimumBuild).</summary>
        public static bool CheckOsVersionMeetsMinimum(WindowsVersions version, int minimumBuild = 0)
        {
            Version os = OsVersion.Version;
            Version current = new Version(os.Major, os.Minor);
            Version minimum = new Version((int)version / 100, (int)version % 100);
            return current > minimum || (current == minimum && os.Build >= minimumBuild);
        }

        /// <summary>A stable id of this machine (its Windows machine GUID), or null.</summary>
        public static string GetDeviceId()
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                return (key == null) ? null : key.GetValue("MachineGuid") as string;
            }
        }

        /// <summary>The folder for log and error files: (Local)ApplicationData\[AppName], created when missing.</summary>
        public static string GetDefaultOutputFileDirectory(bool useRoamingFolder)
        {
            string folder = Path.Combine(Environment.GetFolderPath(useRoamingFolder ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.LocalApplicationData), AppName);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Starts a new startup log for this run.</summary>
        public static void ClearStartupLog()
        {
            string path = Path.Combine(GetDefaultOutputFileDirectory(false), STARTUPLOGFILENAME);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            WriteStartupLog(AppName + " " + AppVersion + " starting");
        }

        /// <summary>
        /// True when this app already runs (named mutex; the command line is then passed on to it,
        /// see SquirrelsSettings.RetrievePassedCommandLineArgs) or one of AltApps runs.
        /// </summary>
        public static bool CheckForOtherOpenInstances()
        {
            bool createdNew;
            InstanceMutex = new Mutex(true, @"Local\" + (string.IsNullOrEmpty(AppGuid) ? AppName : AppGuid), out createdNew);
            if (!createdNew)
            {
                WriteStartupLog("Another instance is running; passing the command line to it");
                SquirrelsSettings.PassCommandLineArgs(Environment.GetCommandLineArgs());
                return true;
            }

            int ownProcessId = Process.GetCurrentProcess().Id;
            foreach (InstalledApp app in AltApps)
            {
                foreach (Process process in Process.GetProcessesByName(app.ShortName))
                {
                    if (process.Id != ownProcessId)
                    {
                        WriteStartupLog(app.Name + " is running");
                        return true;
                    }
                }
            }

            WriteStartupLog("No other instance is running");
            return false;
        }

        /// <summary>
        /// Reads "/NAME=VALUE", "/NAME = VALUE" and, after the separator (as in a URI), "NAME=VALUE&amp;..." pairs.
        /// Names are upper-cased; other arguments (such as the program path) are skipped.
        /// </summary>
        public static Dictionary<string, string> ParseCommandlineArguments(string[] args, string separator)
        {
            List<string> tokens = new List<string>();
            foreach (string arg in args ?? new string[0])
            {
                int separatorIndex = string.IsNullOrEmpty(separator) ? -1 : arg.IndexOf(separator, StringComparison.Ordinal);
                if (separatorIndex >= 0)
                {
                    foreach (string pair in arg.Substring(separatorIndex + separator.Length).Split('&'))
                    {
                        tokens.Add(Uri.UnescapeDataString(pair));
                    }
                }
                else
                {
                    tokens.Add(arg);
                }
            }

            Dictionary<string, string> result = new Dictionary<string, string>();
            for (int i = 0; i < tokens.Count; i++)
            {
                string token = tokens[i].Trim();
                int equalsIndex = token.IndexOf('=');
                string name = (equalsIndex >= 0) ? token.Substring(0, equalsIndex) : token;
                string value = (equalsIndex >= 0) ? token.Substring(equalsIndex + 1) : null;
                if (equalsIndex < 0 && (token.StartsWith("/") || token.StartsWith("-")) && i + 1 < tokens.Count && tokens[i + 1].Trim().StartsWith("="))
                {
                    value = tokens[++i].Trim().Substring(1);
                    if (value.Length == 0 && i + 1 < tokens.Count)
                    {
                        value = tokens[++i];
                    }
                }
                name = name.Trim().TrimStart('/', '-');
                if (value != null && name.Length > 0)
                {
                    result[name.ToUpperInvariant()] = value.Trim();
                }
            }

            WriteStartupLog("Command-line arguments found: " + string.Join(", ", result.Keys));
            return result;
        }

        /// <summary>Bounds of all screens together, the primary screen's taskbar and the screen count (pixels).</summary>
        public static void CheckDisplaySizes(ref double maxScreenTop, ref double maxScreenBottom, ref double maxScreenLeft, ref double maxScreenRight, ref TaskbarPosition taskbarPosition, ref double taskbarSize, ref int numberOfDisplays)
        {
            Rectangle virtualScreen = System.Windows.Forms.SystemInformation.VirtualScreen;
            maxScreenTop = virtualScreen.Top;
            maxScreenBottom = virtualScreen.Bottom;
            maxScreenLeft = virtualScreen.Left;
            maxScreenRight = virtualScreen.Right;
            numberOfDisplays = System.Windows.Forms.Screen.AllScreens.Length;

            Rectangle bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            Rectangle workingArea = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            taskbarPosition = TaskbarPosition.Unknown;
            taskbarSize = 0;
            if (workingArea.Top > bounds.Top)
            {
                taskbarPosition = TaskbarPosition.Top;
                taskbarSize = workingArea.Top - bounds.Top;
            }
            else if (workingArea.Bottom < bounds.Bottom)
            {
                taskbarPosition = TaskbarPosition.Bottom;
                taskbarSize = bounds.Bottom - workingArea.Bottom;
            }
            else if (workingArea.Left > bounds.Left)
            {
                taskbarPosition = TaskbarPosition.Left;
                taskbarSize = workingArea.Left - bounds.Left;
            }
            else if (workingArea.Right < bounds.Right)
            {
                taskbarPosition = TaskbarPosition.Right;
                taskbarSize = bounds.Right - workingArea.Right;
            }
        }

        /// <summary>Whether the taskbar window is hidden; null when there is none.</summary>
        public static bool? GetIsTaskbarHidden()
        {
            IntPtr taskbar = FindWindow("Shell_TrayWnd", null);
            if (taskbar == IntPtr.Zero)
            {
                return null;
            }
            return !IsWindowVisible(taskbar);
        }

        /// <summary>Shows or hides the taskbars of all screens.</summary>
        public static void ShowTaskbar(bool show)
        {
            int command = show ? SW_SHOW : SW_HIDE;
            IntPtr taskbar = FindWindow("Shell_TrayWnd", null);
            if (taskbar != IntPtr.Zero)
            {
                ShowWindow(taskbar, command);
            }

            IntPtr secondaryTaskbar = IntPtr.Zero;
            while ((secondaryTaskbar = FindWindowEx(IntPtr.Zero, secondaryTaskbar, "Shell_SecondaryTrayWnd", null)) != IntPtr.Zero)
            {
                ShowWindow(secondaryTaskbar, command);
            }
        }

        private static string ReadRegistryString(string keyName, string valueName)
        {
            return (Registry.GetValue(keyName, valueName, null) as string) ?? string.Empty;
        }

        private static void WriteStartupLog(string line)
        {
            if (LogStartup)
            {
                File.AppendAllText(Path.Combine(GetDefaultOutputFileDirectory(false), STARTUPLOGFILENAME), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + line + Environment.NewLine);
            }
        }

        #region Native

        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OsVersionInfo
        {
            public int Size;
            public int Major;
            public int Minor;
            public int Build;
            public int PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string ServicePack;
        }

        [DllImport("ntdll.dll")]
        private static extern int RtlGetVersion(ref OsVersionInfo versionInfo);

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetPhysicallyInstalledSystemMemory(out long totalMemoryInKilobytes);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr parent, IntPtr childAfter, string className, string windowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindowVisible(IntPtr window);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ShowWindow(IntPtr window, int command);

        #endregion
    }
}
