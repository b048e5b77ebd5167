using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Squirrels;
using SquirrelsWPFControls;
using SquirrelsWPFObjects;
using SquirrelsWPFUpdater;
using Unosquare.FFME;
namespace Reflector
{
    public partial class App : Application
    {
        /// <summary>
        /// Chooses the resource culture before any window loads, so every localized string comes
        /// out in one language. The debug config key overrides the registry localization flag.
        /// </summary>
        public App()
        {
            bool showDebugOptions = false;
            // A missing or unparsable ShowDebugMenuOptions value counts as false rather than
            // stopping startup.
            if (!SquirrelsWPFExtendedFunctionality.TryParseBool(ConfigurationManager.AppSettings.Get("ShowDebugMenuOptions"), out showDebugOptions))
            {
                showDebugOptions = false;
            }
            if (showDebugOptions)
            {
                SquirrelsSettings.AppName = App.APPNAME;
                // An invalid LocationCode makes the CultureInfo constructor throw. The empty catch
                // keeps the culture it had, so a bad config value cannot stop the app from
                // starting.
                if (!string.IsNullOrEmpty(ReflectorConfigSettings.LocationCode))
                {
                    try
                    {
                        Reflector.Properties.Resources.Culture = new CultureInfo(ReflectorConfigSettings.LocationCode);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (ReflectorRegistrySettings.UseLocalization)
            {
                Reflector.Properties.Resources.Culture = CultureInfo.CurrentCulture;
            }
            else
            {
                Reflector.Properties.Resources.Culture = new CultureInfo("en-US");
            }
            // This runs after the culture is set, so the shared OK button text comes out in the
            // chosen language.
            MessageWindow.OkButtonDefaultText = Reflector.Properties.Resources.Ok;
            BrandingBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(App.BRANDINGCOLOR));
            // FFME loads the FFmpeg libraries from this folder, so they must be shipped beside the
            // executable.
            Library.FFmpegDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SquirrelsSettings.AppName = "Ditto Receiver";
            SquirrelsWindowsEnvironment.AppCurrent = Application.Current;
            // This throws if the assembly has no GuidAttribute, because GetValue(0) on an empty
            // array is out of range.
            SquirrelsWindowsEnvironment.AppGuid = ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value.ToString();
            SquirrelsWindowsEnvironment.AppName = "Ditto Receiver";
            SquirrelsWindowsEnvironment.AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            SquirrelsWindowsEnvironment.LogStartup = ReflectorConfigSettings.LogStartup;
            // Both the bare and the braced form of the same GUID are listed, so either spelling
            // matches an installed copy.
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("7FDECF70-A30E-4736-9819-586B35F28652", "Reflector 2", "Reflector2"));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("{7FDECF70-A30E-4736-9819-586B35F28652}", "Reflector 2", "Reflector2"));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("{E79BB2CD-7644-4543-A180-117F91C2441D}", "Reflector 2", "Reflector2"));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("72C37D03-61B4-4927-9405-BD71CBFDAF45", "Reflector 3", "Reflector3"));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("1C9E4918-E000-43BD-8839-70FAB2CAE306", "Reflector Teacher", "ReflectorTeacher"));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("27877461-1C7F-4B41-A844-21DDC4183B3D", "ClassHub Teacher", "ClassHubTeacher"));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("C29701B3-83DF-41F8-81B0-C3839F576727", App.APPNAME, App.APPSHORTNAME));
            SquirrelsWindowsEnvironment.ClearStartupLog();
            // Runs last, after AppName, AppGuid and AltApps are set, because the instance check
            // relies on these values.
            this.CheckForOtherOpenInstances();
        }

        /// <summary>
        /// Windows logoff or shutdown goes through the main window's close path, so its cleanup
        /// still runs.
        /// </summary>
        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            SquirrelsCommonLogger.WriteLine("[UX] [App] Detected application session ending.  Closing.");
            Reflector.MainWindow.CloseBecauseOfAppSessionEnding();
        }

        private static void UpdaterInstance_InstallingUpdate(object sender, RoutedEventArgs e)
        {
            Reflector.MainWindow.CloseBecauseOfUpdating();
        }

        internal static bool AllowToOpen { get; set; } = true;

        /// <summary>
        /// The real exception object is dropped and only a fixed message is logged.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            object exceptionObject = e.ExceptionObject;
            Exception ex = new Exception("UNHANDLED EXCEPTION FROM CURRENT DOMAIN");
            this.GracefullyHandleException(ex);
            ((App)Application.Current).Shutdown();
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Exception ex = e.Exception;
            if (ex == null)
            {
                ex = new Exception("UNHANDLED EXCEPTION FROM DISPATCHER");
            }
            this.GracefullyHandleException(ex);
            // Marking the exception handled stops the default crash dialog. The app then shuts
            // down on its own terms once the user has seen the log path.
            e.Handled = true;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Writes every exception in the InnerException chain to a timestamped log, then shows a
        /// modal error window. It does nothing for null input, or when 3 error windows are already
        /// open.
        /// </summary>
        private void GracefullyHandleException(Exception exception)
        {
            if (exception == null)
            {
                return;
            }
            // Limits nested error dialogs. Each ShowDialog runs its own message loop, so further
            // dispatcher exceptions can re-enter here while a dialog is still open.
            if (App.OpenExceptionMessageCount >= 3)
            {
                return;
            }
            DateTime now = DateTime.Now;
            // "hh" is the 12-hour clock, so crashes twelve hours apart can get the same name.
            // Opening the file in append mode keeps both entries in that one file.
            string path = "DittoReceiverError_" + now.ToString("yyyyMMddhhmmss") + ".log";
            string text = Path.Combine(SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory(ReflectorRegistrySettings.UseRoamingFolder), path);
            using (TextWriter textWriter = new StreamWriter(text, true))
            {
                textWriter.WriteLine("The error time: " + now.ToShortDateString() + " " + now.ToShortTimeString());
                while (exception != null)
                {
                    textWriter.WriteLine("Exception: " + exception.ToString());
                    exception = exception.InnerException;
                }
            }
            MessageWindow messageWindow = new MessageWindow("Ditto Receiver has encountered an error and must now close. A log has been created at " + text);
            App app = (App)Application.Current;
            MainWindow mainWindow = app.MainWindow as MainWindow;
            if (mainWindow != null)
            {
                if (mainWindow.IsVisible)
                {
                    messageWindow.Owner = mainWindow;
                }
                else if (mainWindow.OwnedWindows != null && mainWindow.OwnedWindows.Count > 0)
                {
                    foreach (object obj in mainWindow.OwnedWindows)
                    {
                        Window window = (Window)obj;
                    }
                }
            }
            // Without a visible owner the dialog is centred on the screen. With an owner, the
            // owner is shown and activated so the dialog does not sit behind hidden windows.
            if (messageWindow.Owner == null)
            {
                messageWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                Window owner = messageWindow.Owner;
                if (!owner.IsVisible)
                {
                    owner.Show();
                }
                if (!owner.IsActive)
                {
                    owner.Activate();
                }
            }
            // The count goes back down only when ShowDialog returns normally. If it throws, the
            // slot stays used, so 3 failed dialogs turn off all further dialogs.
            App.OpenExceptionMessageCount++;
            try
            {
                messageWindow.Topmost = true;
                messageWindow.ShowDialog();
                App.OpenExceptionMessageCount--;
            }
            catch
            {
            }
        }

        private bool CheckForOtherOpenInstances()
        {
            // AllowToOpen is true only when no other instance was found. The return value is the
            // opposite: true means another copy is already running.
            App.AllowToOpen = !SquirrelsWindowsEnvironment.CheckForOtherOpenInstances();
            return !App.AllowToOpen;
        }

        /// <summary>
        /// Builds the updater the first time it is used, then checks for an update and waits for
        /// the result. Any failure is logged and reported as no update.
        /// </summary>
        internal static bool CheckForUpdates(bool forceCheck)
        {
            bool updateAvailable;
            // The 32- or 64-bit feed is picked from the OS bitness, not the process bitness.
            if (!App.UpdaterInitialized)
            {
                string updateUrl;
                string updateStatsUrl;
                if (SquirrelsWindowsEnvironment.Is64BitOs)
                {
                    updateUrl = App.UPDATEURL64;
                    updateStatsUrl = "https://updates.mirrorvendor.example/DittoReceiver/Windows/StatsReport/";
                }
                else
                {
                    updateUrl = App.UPDATEURL32;
                    updateStatsUrl = "https://updates.mirrorvendor.example/DittoReceiver/Windows/StatsReport/";
                }
                App.UpdaterInstance = new SquirrelsUpdater(updateUrl, Assembly.GetEntryAssembly(), true, updateStatsUrl, App.GetIcon());
                App.UpdaterInstance.ForceTLS12 = true;
                // The updater leaves app shutdown to InstallingUpdate, which closes the main
                // window.
                App.UpdaterInstance.AppWillHandleClosing = true;
                App.UpdaterInstance.InstallingUpdate += App.UpdaterInstance_InstallingUpdate;
                App.UpdaterInitialized = true;
            }
            updateAvailable = false;
            try
            {
                updateAvailable = App.UpdaterInstance.CheckForUpdates(forceCheck);
            }
            catch (Exception ex)
            {
                Logger.I(App.TAG, "[UX] [Update] Unable to check for update. Exception: " + ex.Message);
                updateAvailable = false;
            }
            return updateAvailable;
        }

        /// <summary>
        /// Shares the same lazy updater instance as CheckForUpdates. Whichever of the two runs
        /// first decides how the updater is set up.
        /// </summary>
        internal static void CheckForUpdatesAsync(Dispatcher uiThreadDispatcher, bool forceCheck)
        {
            if (!App.UpdaterInitialized)
            {
                string updateUrl;
                string updateStatsUrl;
                if (SquirrelsWindowsEnvironment.Is64BitOs)
                {
                    updateUrl = App.UPDATEURL64;
                    updateStatsUrl = "https://updates.mirrorvendor.example/DittoReceiver/Windows/StatsReport/";
                }
                else
                {
                    updateUrl = App.UPDATEURL32;
                    updateStatsUrl = "https://updates.mirrorvendor.example/DittoReceiver/Windows/StatsReport/";
                }
                App.UpdaterInstance = new SquirrelsUpdater(updateUrl, Assembly.GetEntryAssembly(), true, updateStatsUrl, App.GetIcon());
                App.UpdaterInstance.AppWillHandleClosing = true;
                App.UpdaterInstance.InstallingUpdate += App.UpdaterInstance_InstallingUpdate;
                App.UpdaterInitialized = true;
            }
            try
            {
                // The dispatcher is set again on every call, so the latest caller's UI thread gets
                // the updater's callbacks.
                App.UpdaterInstance.UiThreadDispatcher = uiThreadDispatcher;
                App.UpdaterInstance.CheckForUpdatesAsync(forceCheck);
            }
            catch (Exception ex)
            {
                Logger.I("App", "[UX] [Update] Unable to check for update asynchronously. Exception: " + ex.Message);
            }
        }

        internal static string GetAppVersion()
        {
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string newLine = " " + versionInfo.FileMajorPart.ToString() + "." + versionInfo.FileMinorPart.ToString() + "." + versionInfo.FileBuildPart.ToString();
            return newLine + " (" + versionInfo.FileVersion + ")";
        }

        internal static string GetHelpUrl()
        {
            return App.HELPURL;
        }

        internal static ImageSource GetIcon()
        {
            // The icon is decoded only once and then shared, including with the updater dialog.
            if (App.CachedIcon == null)
            {
                App.CachedIcon = App.GetProductVariantImageSource("Icon.ico");
            }
            return App.CachedIcon;
        }

        internal static ImageSource GetProductVariantImageSource(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            // Returns null for a blank name. A name that is not an embedded resource makes
            // BitmapFrame.Create throw.
            return BitmapFrame.Create(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/" + "Resources/Product-Variants/Ditto Receiver/" + path, UriKind.RelativeOrAbsolute));
        }

        private const int MAXOPENEXCEPTIONMESSAGECOUNT = 3;

        internal const string UNKNOWNDEVICEID = "UNKNOWNDEVICE";

        private const string HELPURL = "http://help.mirrorvendor.example/support/home";

        internal const string APPNAME = "Ditto Receiver";

        internal const string APPSHORTNAME = "DittoReceiver";

        internal const string BRANDINGCOLOR = "#FFFFFF";

        internal const string REGSUBDIR = "Software\\Squirrels\\Ditto Receiver";

        private const string UPDATEURL32 = "https://updates.mirrorvendor.example/DittoReceiver/Win32/";

        private const string UPDATEURL64 = "https://updates.mirrorvendor.example/DittoReceiver/Win64/";

        private const string UPDATESTATSURL32 = "https://updates.mirrorvendor.example/DittoReceiver/Windows/StatsReport/";

        private const string UPDATESTATSURL64 = "https://updates.mirrorvendor.example/DittoReceiver/Windows/StatsReport/";

        private static SquirrelsUpdater UpdaterInstance;

        internal static SolidColorBrush BrandingBrush;

        private static string TAG = "App";

        private static ImageSource CachedIcon = null;

        private static int OpenExceptionMessageCount = 0;

        private static bool UpdaterInitialized = false;

        internal static AppVariantInfo AppVariantInformation = new AppVariantInfo();

        internal static bool UseClassicRenderer = false;
    }
}
