using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using System.Windows.Media.Imaging;
using SquirrelsWPFObjects;
using SquirrelsWPFControls;
using SquirrelsWPFUpdater;
using Reflector.Properties;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Caps how many error dialogs can be open at once. ShowDialog runs a nested message loop,
        /// so a further exception can re-enter GracefullyHandleException while a dialog is still
        /// showing. The fourth nested one is dropped without a log or dialog.
        /// </summary>
        private const int MAXOPENEXCEPTIONMESSAGECOUNT = 3;
        private static System.Windows.Media.ImageSource CachedIcon = null;
        private static int OpenExceptionMessageCount = 0;
        private static bool UpdaterInitialized = false;
        private static SquirrelsUpdater UpdaterInstance;

        internal const string UNKNOWNDEVICEID = "UNKNOWNDEVICE";
        private const string HELPURL = "http://www.vendor.example/reflector/teacher/support/source/in-app";
        internal const string APPNAME = "Reflector Teacher";
        internal const string APPSHORTNAME = "ReflectorTeacher";
        internal const string BRANDINGCOLOR = "#188CF9";
        internal const string REGSUBDIR = @"Software\Squirrels\Reflector Teacher";

        internal static bool AllowToOpen = true;
        internal static bool UseClassicRenderer = false;
        
        internal static SolidColorBrush BrandingBrush = null;

        public App()
        {
            bool showDebugMenu = false;
            string showDebugMenuString = System.Configuration.ConfigurationManager.AppSettings.Get("ShowDebugMenuOptions");
            // A missing or unparseable setting leaves the debug menu off.
            if (!SquirrelsWPFExtendedFunctionality.TryParseBool(showDebugMenuString, out showDebugMenu))
            {
                showDebugMenu = false;
            }

            if (showDebugMenu)
            {
                SquirrelsSettings.AppName = App.APPNAME;
                // In debug mode the culture comes from config. An invalid culture name throws, and
                // the catch leaves Resources.Culture as it was.
                if (!string.IsNullOrEmpty(ReflectorConfigSettings.LocationCode))
                {
                    try
                    {
                        Reflector.Properties.Resources.Culture = new System.Globalization.CultureInfo(ReflectorConfigSettings.LocationCode);
                    }
                    catch (Exception) { }
                }
            }
            else
            {
                if (ReflectorRegistrySettings.UseLocalization)
                {
                    Reflector.Properties.Resources.Culture = System.Globalization.CultureInfo.CurrentCulture;
                }
                else
                {
                    Reflector.Properties.Resources.Culture = new System.Globalization.CultureInfo("en-US");
                }
            }

            // This must come after the culture is chosen, or the default OK text is read in the
            // wrong language.
            MessageWindow.OkButtonDefaultText = Reflector.Properties.Resources.Ok;

            // "#188CF9" becomes an opaque colour with R=24, G=140, B=249 (alpha 255).
            BrandingBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(App.BRANDINGCOLOR));
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            SquirrelsWPFObjects.SquirrelsSettings.AppName = App.APPNAME;
            SquirrelsWindowsEnvironment.AppCurrent = System.Windows.Application.Current;
            // This needs a GuidAttribute on the executing assembly. Without one, GetValue(0)
            // throws during startup.
            SquirrelsWindowsEnvironment.AppGuid = ((GuidAttribute)Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).GetValue(0)).Value.ToString();
            SquirrelsWindowsEnvironment.AppName = App.APPNAME;
            SquirrelsWindowsEnvironment.AppVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            SquirrelsWindowsEnvironment.LogStartup = ReflectorConfigSettings.LogStartup;
            // The same GUID appears in both bare and braced form. Each spelling is a separate
            // entry.
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("7FDECF70-A30E-4736-9819-586B35F28652", "Reflector 2", "Reflector2"));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("{7FDECF70-A30E-4736-9819-586B35F28652}", "Reflector 2", "Reflector2"));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("{E79BB2CD-7644-4543-A180-117F91C2441D}", "Reflector 2", "Reflector2"));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("72C37D03-61B4-4927-9405-BD71CBFDAF45", "Reflector 3", "Reflector3"));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("1C9E4918-E000-43BD-8839-70FAB2CAE306", APPNAME, APPSHORTNAME));
            SquirrelsWindowsEnvironment.AltApps.Add(new InstalledApp("27877461-1C7F-4B41-A844-21DDC4183B3D", "ClassHub Teacher", "ClassHubTeacher"));

            // This runs only after LogStartup and the other environment values above have been
            // set.
            SquirrelsWindowsEnvironment.ClearStartupLog();
            
            // The return value is ignored. Callers read App.AllowToOpen instead, and MainWindow is
            // still created through StartupUri.
            CheckForOtherOpenInstances();
        }

        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            SquirrelsCommonLogger.WriteLine("[UX] [App] Detected application session ending.  Closing.");
            Reflector.MainWindow.CloseBecauseOfAppSessionEnding();
        }

        private static void UpdaterInstance_InstallingUpdate(object sender, RoutedEventArgs e)
        {
            Reflector.MainWindow.CloseBecauseOfUpdating();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = e.ExceptionObject as Exception;

            // If ExceptionObject is not an Exception, the inner exception is null and only this
            // wrapper is logged.
            Exception exceptionToLog = new Exception("UNHANDLED EXCEPTION FROM CURRENT DOMAIN", exception);

            GracefullyHandleException(exceptionToLog);

            App thisApp = (App)System.Windows.Application.Current;
            System.Windows.Application.Current.Shutdown();
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Exception exception = e.Exception;
            if (exception == null)
            {
                exception = new Exception("UNHANDLED EXCEPTION FROM DISPATCHER", null);
            }

            GracefullyHandleException(exception);

            // Marking the exception handled stops WPF's default crash, so the dialog can be shown
            // before the explicit Shutdown.
            e.Handled = true;

            System.Windows.Application.Current.Shutdown();
        }

        private void GracefullyHandleException(Exception exception)
        {
            if (exception == null)
            {
                return;
            }

            if (OpenExceptionMessageCount >= MAXOPENEXCEPTIONMESSAGECOUNT)
            {
                return;
            }
            
            DateTime errorTime = DateTime.Now;
            // "hh" is a 12-hour clock, so 01:05:09 and 13:05:09 both give "010509". Because the
            // writer opens in append mode, a repeated name adds to the existing file.
            string errorLogFileName = "ReflectorTeacherError_" + errorTime.ToString("yyyyMMddhhmmss") + ".log";
            string errorLogFolder = SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory(ReflectorRegistrySettings.UseRoamingFolder);
            string errorLogFullPath = System.IO.Path.Combine(errorLogFolder, errorLogFileName);
            
            using (TextWriter tw = new StreamWriter(errorLogFullPath, true))
            {
                tw.WriteLine("The error time: " + errorTime.ToShortDateString() + " " + errorTime.ToShortTimeString());

                while (exception != null)
                {
                    tw.WriteLine("Exception: " + exception.ToString());
                    exception = exception.InnerException;
                }
            }

            string thisMessage = "Reflector Teacher has encountered an error and must now close. A log has been created at " + errorLogFullPath;
            MessageWindow mw = new MessageWindow(thisMessage);

            App thisApp = (App)System.Windows.Application.Current;
            // This is an exact type match, so a subclass of MainWindow is not used as owner.
            if (thisApp.MainWindow != null && thisApp.MainWindow.GetType() == typeof(MainWindow))
            {
                MainWindow mainWindow = (MainWindow)thisApp.MainWindow;
                if (mainWindow != null)
                {
                    // The dialog is owned only by a visible main window. In every other case it is
                    // centred on the screen.
                    if (mainWindow.IsVisible)
                    {
                        mw.Owner = mainWindow;
                    }
                    else if (mainWindow.OwnedWindows != null && mainWindow.OwnedWindows.Count > 0)
                    {
                        foreach (Object thisOwnedWindow in mainWindow.OwnedWindows)
                        {
                            Window typedOwnedWindow = (Window)thisOwnedWindow;
                        }
                    }
                }
            }

            if (mw.Owner == null)
            {
                mw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                Window owner = mw.Owner;
                if (!owner.IsVisible)
                {
                    owner.Show();
                }
                if (!owner.IsActive)
                {
                    owner.Activate();
                }
            }

            // The count goes up before ShowDialog and down only after it returns normally. If
            // ShowDialog throws, that slot stays used.
            ++OpenExceptionMessageCount;

            try
            {
                mw.Topmost = true;
                mw.ShowDialog();
                --OpenExceptionMessageCount;
            }
            catch { }
        }

        private bool CheckForOtherOpenInstances()
        {
            bool result = false;
            // The shared check returns true when another copy is running. The method then returns
            // true, and AllowToOpen is false.
            result = !SquirrelsWindowsEnvironment.CheckForOtherOpenInstances();

            App.AllowToOpen = result;

            return !result;
        }

        internal static bool CheckForUpdates()
        {
            // The updater is built once and kept in statics, so the InstallingUpdate handler is
            // attached only once.
            if (!UpdaterInitialized)
            {
                string updateUrl = null;
                string updateCheckUrl = null;

                // The feed is chosen by operating-system bitness, not by process bitness.
                if (SquirrelsWindowsEnvironment.Is64BitOs)
                {
                    updateUrl = "https://updates.vendor.example/ReflectorTeacher/Windows/ReflectorTeacher-64.xml";
                    updateCheckUrl = "https://updates.vendor.example/ReflectorTeacher/Windows/updateCheck64";
                }
                else
                {
                    updateUrl = "https://updates.vendor.example/ReflectorTeacher/Windows/ReflectorTeacher-32.xml";
                    updateCheckUrl = "https://updates.vendor.example/ReflectorTeacher/Windows/updateCheck32";
                }

                var thisAssembly = System.Reflection.Assembly.GetEntryAssembly();

                UpdaterInstance = new SquirrelsUpdater(updateUrl, thisAssembly, true, updateCheckUrl, GetIcon());
                // The updater leaves closing to the app. The InstallingUpdate handler closes the
                // main window.
                UpdaterInstance.AppWillHandleClosing = true;

                UpdaterInstance.InstallingUpdate += UpdaterInstance_InstallingUpdate;

                UpdaterInitialized = true;
            }

            bool result = false;
            try
            {
                result = UpdaterInstance.CheckForUpdates();
            }
            catch (Exception ex)
            {
                Squirrels.Logger.P("[UX] [Update] Unable to check for update. Exception: " + ex.Message);
                result = false;
            }

            return result;
        }

        internal static string GetHelpUrl()
        {
            return HELPURL;
        }

        internal static System.Windows.Media.ImageSource GetIcon()
        {
            if (CachedIcon == null)
            {
                // The icon is loaded on first use and reused after that, including by the updater.
                CachedIcon = GetProductVariantImageSource("Icon.ico");
            }
            return CachedIcon;
        }

        internal static ImageSource GetProductVariantImageSource(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }

            return BitmapFrame.Create(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/Product-Variants/Reflector Teacher/" + path, UriKind.RelativeOrAbsolute));
        }
    }
}
