/*
 * Sets up the WPF application process and its update checks. On startup it hooks the
 * unhandled-exception handler and copies the app's identity (name, GUID from the assembly's
 * GuidAttribute, assembly version, startup-log flag) and the shared variant info into static
 * environment holders. It then registers alternate installed apps, clears the startup log and runs
 * the instance check. Both update methods share one updater kept in UpdaterInstance and
 * UpdaterInitialized: whichever runs first builds it, and later calls of either method reuse it.
 * Helpers format the file version and build pack URIs to variant images.
 */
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
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Hooked before any other startup step, so an exception thrown by the assignments
            // below already reaches CurrentDomain_UnhandledException.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Device.APPVARIANTINFO = App.AppVariantInformation;
            SquirrelsWPFObjects.SquirrelsSettings.AppName = App.APPNAME;
            SquirrelsWindowsEnvironment.AppCurrent = Application.Current;
            // Requires the executing assembly to carry a GuidAttribute: with none, the attribute
            // array is empty and GetValue(0) throws. The GUID text is stored exactly as the
            // attribute holds it.
            SquirrelsWindowsEnvironment.AppGuid = ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value.ToString();
            SquirrelsWindowsEnvironment.AppName = App.APPNAME;
            // This is the assembly version, which can differ from the file version that
            // GetAppVersion reports.
            SquirrelsWindowsEnvironment.AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            SquirrelsWindowsEnvironment.LogStartup = ReflectorConfigSettings.LogStartup;
            // The same identifier is added both without and with braces, so each spelling appears
            // in the list; each entry carries a GUID string and two names.
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("7FDECF70-A30E-4736-9819-586B35F28652", "Reflector 2", "Reflector2"));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("{7FDECF70-A30E-4736-9819-586B35F28652}", "Reflector 2", "Reflector2"));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("{E79BB2CD-7644-4543-A180-117F91C2441D}", "Reflector 2", "Reflector2"));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("72C37D03-61B4-4927-9405-BD71CBFDAF45", "Reflector 3", "Reflector3"));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("1C9E4918-E000-43BD-8839-70FAB2CAE306", "Reflector Teacher", "ReflectorTeacher"));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("27877461-1C7F-4B41-A844-21DDC4183B3D", "ClassHub Teacher", "ClassHubTeacher"));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("C29701B3-83DF-41F8-81B0-C3839F576727", "Ditto Receiver", "DittoReceiver"));
            SquirrelsWindowsEnvironment.ClearStartupLog();
            // Runs last, after AppName, AppGuid and AltApps are set, because the instance check
            // relies on these values.
            // The return value is ignored. Callers read App.AllowToOpen instead, and MainWindow is
            // still created through StartupUri.
            this.CheckForOtherOpenInstances();
        }

        /// <summary>
        /// Only logs and asks the main window to close; e.Cancel is left unchanged, so the session
        /// end is not blocked here.
        /// </summary>
        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            SquirrelsCommonLogger.WriteLine("[UX] [App] Detected application session ending.  Closing.");
            Reflector.MainWindow.CloseBecauseOfAppSessionEnding();
        }

        /// <summary>
        /// Checks synchronously, forwards forceCheck and returns the updater's answer. An exception
        /// from the check is logged and turned into false, so false means either no update or a
        /// failed check. Building the updater sits outside the try block: an exception there
        /// reaches the caller, and since UpdaterInitialized is set last, the next call builds it
        /// again.
        /// </summary>
        internal static bool CheckForUpdates(bool forceCheck = false)
        {
            bool updateAvailable;
            // The updater is built once and kept in statics, so the InstallingUpdate handler is
            // attached only once.
            // The 32- or 64-bit feed is picked from the OS bitness, not the process bitness.
            if (!App.UpdaterInitialized)
            {
                string updateUrl;
                string updateStatsUrl;
                if (SquirrelsWindowsEnvironment.Is64BitOs)
                {
                    updateUrl = App.UPDATEURL64;
                    updateStatsUrl = App.UPDATESTATSURL64;
                }
                else
                {
                    updateUrl = App.UPDATEURL32;
                    updateStatsUrl = App.UPDATESTATSURL32;
                }
                App.UpdaterInstance = new SquirrelsUpdater(updateUrl, Assembly.GetEntryAssembly(), true, updateStatsUrl, App.GetIcon());
                App.UpdaterInstance.ForceTLS12 = true;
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
        /// Starts a check without waiting and returns nothing. The lazy setup matches
        /// CheckForUpdates and shares its statics. Only exceptions thrown while assigning the
        /// dispatcher or starting the check are caught and logged here.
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
                    updateStatsUrl = App.UPDATESTATSURL64;
                }
                else
                {
                    updateUrl = App.UPDATEURL32;
                    updateStatsUrl = App.UPDATESTATSURL32;
                }
                App.UpdaterInstance = new SquirrelsUpdater(updateUrl, Assembly.GetEntryAssembly(), true, updateStatsUrl, App.GetIcon());
                App.UpdaterInstance.ForceTLS12 = true;
                App.UpdaterInstance.AppWillHandleClosing = true;
                App.UpdaterInstance.InstallingUpdate += App.UpdaterInstance_InstallingUpdate;
                App.UpdaterInitialized = true;
            }
            try
            {
                // Reassigned on every call, so the updater uses the dispatcher from the latest
                // caller.
                App.UpdaterInstance.UiThreadDispatcher = uiThreadDispatcher;
                App.UpdaterInstance.CheckForUpdatesAsync(forceCheck);
            }
            catch (Exception ex)
            {
                Logger.I(App.TAG, "[UX] [Update] Unable to check for update asynchronously. Exception: " + ex.Message);
            }
        }

        internal static string GetAppVersion()
        {
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string versionText = " " + versionInfo.FileMajorPart.ToString() + "." + versionInfo.FileMinorPart.ToString() + "." + versionInfo.FileBuildPart.ToString();
            return versionText + " (" + versionInfo.FileVersion + ")";
        }

        /// <summary>
        /// Null, empty or whitespace-only paths give null. Otherwise the pack URI points at
        /// component/Resources/Product-Variants/&lt;APPNAME&gt;/&lt;path&gt; inside the assembly
        /// named by GetName().Name; a path of logo.png ends the URI with /&lt;APPNAME&gt;/logo.png.
        /// </summary>
        internal static ImageSource GetProductVariantImageSource(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            return BitmapFrame.Create(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/" + "Resources/Product-Variants/" + App.APPNAME + "/" + path, UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Feed and stats addresses form 32- and 64-bit pairs; both update methods take the two
        /// members of one pair together.
        /// </summary>
        private const string UPDATEURL32 = "https://updates.vendor.example/ReflectorTeacher/Windows/ReflectorTeacher-32.xml";

        private const string UPDATEURL64 = "https://updates.vendor.example/ReflectorTeacher/Windows/ReflectorTeacher-64.xml";

        private const string UPDATESTATSURL32 = "https://updates.vendor.example/ReflectorTeacher/Windows/updateCheck32";

        private const string UPDATESTATSURL64 = "https://updates.vendor.example/ReflectorTeacher/Windows/updateCheck64";

        /// <summary>
        /// Tag passed to Logger.I by the update methods.
        /// </summary>
        private static string TAG = "App";

        internal static AppVariantInfo AppVariantInformation = new AppVariantInfo();

    }
}
