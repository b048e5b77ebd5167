/*
 * Sets up the WPF application and handles its fatal errors. The constructor picks the resource
 * culture from a config flag or the registry, then builds the branding brush and points FFME at
 * the FFmpeg binaries. Unhandled exceptions from the AppDomain and from the dispatcher both go to
 * GracefullyHandleException, which appends the exception chain to a timestamped log and shows a
 * topmost modal message, before the application shuts down. The class also exposes the help link
 * and a lazily cached icon, and records through AllowToOpen whether another instance check passed.
 */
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
using Unosquare.FFME;
using Reflector.Properties;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Caps how many error dialogs may be open at once; further errors past this count are
        /// neither logged nor shown.
        /// </summary>
        private const int MAXOPENEXCEPTIONMESSAGECOUNT = 3;
        /// <summary>
        /// Filled on the first GetIcon call and reused afterwards.
        /// </summary>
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

        /// <summary>
        /// Written by CheckForOtherOpenInstances as the negation of the environment helper's
        /// result.
        /// </summary>
        internal static bool AllowToOpen = true;
        internal static bool UseClassicRenderer = false;
        
        internal static SolidColorBrush BrandingBrush = null;

        public App()
        {
            bool showDebugMenu = false;
            string showDebugMenuString = System.Configuration.ConfigurationManager.AppSettings.Get("ShowDebugMenuOptions");
            // A missing or unparsable setting falls back to false, so the debug path only runs
            // when the value parses as true.
            if (!SquirrelsWPFExtendedFunctionality.TryParseBool(showDebugMenuString, out showDebugMenu))
            {
                showDebugMenu = false;
            }

            // With the debug flag set, the culture comes from the config LocationCode. An invalid
            // culture name throws, and that is swallowed, leaving Resources.Culture unchanged.
            if (showDebugMenu)
            {
                SquirrelsSettings.AppName = App.APPNAME;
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
                // Without the debug flag, the registry decides between the OS culture and a fixed
                // en-US culture.
                if (ReflectorRegistrySettings.UseLocalization)
                {
                    Reflector.Properties.Resources.Culture = System.Globalization.CultureInfo.CurrentCulture;
                }
                else
                {
                    Reflector.Properties.Resources.Culture = new System.Globalization.CultureInfo("en-US");
                }
            }

            // Runs after the culture is chosen, so the default OK button text is read in the
            // selected language.
            MessageWindow.OkButtonDefaultText = Reflector.Properties.Resources.Ok;

            // ConvertFromString returns object, so the cast is needed; the hex string yields an
            // opaque color with red 0x18, green 0x8C and blue 0xF9.
            BrandingBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(App.BRANDINGCOLOR));
            // FFME loads the FFmpeg libraries from this folder, so they must sit beside the
            // executable.
            Library.FFmpegDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        private static void UpdaterInstance_InstallingUpdate(object sender, RoutedEventArgs e)
        {
            // Closes the main window when the updater raises its installing-update event.
            Reflector.MainWindow.CloseBecauseOfUpdating();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = e.ExceptionObject as Exception;

            // Wrapping marks the log with where the failure came from; the original exception is
            // logged as the inner one.
            Exception exceptionToLog = new Exception("UNHANDLED EXCEPTION FROM CURRENT DOMAIN", exception);

            // This handler runs on the thread that threw, so the error window and the shutdown
            // are run on the UI thread.
            Dispatcher.Invoke(() => GracefullyHandleException(exceptionToLog));

            App thisApp = (App)System.Windows.Application.Current;
            Dispatcher.Invoke(() => System.Windows.Application.Current.Shutdown());
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Exception exception = e.Exception;
            if (exception == null)
            {
                // Ensures the log and dialog still appear when the dispatcher supplies no
                // exception object.
                exception = new Exception("UNHANDLED EXCEPTION FROM DISPATCHER", null);
            }

            GracefullyHandleException(exception);

            // Marking the exception handled stops WPF's default crash handling, so the shutdown on
            // the next line is the one that closes the app.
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
            // "HH" is a 24-hour clock, so 01:05:09 and 13:05:09 stay apart. Because the
            // writer opens in append mode, a repeated name adds to the existing file.
            string errorLogFileName = APPSHORTNAME + "Error_" + errorTime.ToString("yyyyMMddHHmmss") + ".log";
            string errorLogFolder = SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory(ReflectorRegistrySettings.UseRoamingFolder);
            string errorLogFullPath = System.IO.Path.Combine(errorLogFolder, errorLogFileName);
            
            // The true argument opens the file in append mode and creates it if it does not exist.
            using (TextWriter tw = new StreamWriter(errorLogFullPath, true))
            {
                tw.WriteLine("The error time: " + errorTime.ToShortDateString() + " " + errorTime.ToShortTimeString());

                // Exception.ToString already includes inner exceptions, so each inner exception is
                // written both nested and again on its own line.
                while (exception != null)
                {
                    tw.WriteLine("Exception: " + exception.ToString());
                    exception = exception.InnerException;
                }
            }

            string thisMessage = APPNAME + " has encountered an error and must now close. A log has been created at " + errorLogFullPath;
            MessageWindow mw = new MessageWindow(thisMessage);

            App thisApp = (App)System.Windows.Application.Current;
            // This is an exact type match, so a subclass of MainWindow would not become the owner.
            if (thisApp.MainWindow != null && thisApp.MainWindow.GetType() == typeof(MainWindow))
            {
                MainWindow mainWindow = (MainWindow)thisApp.MainWindow;
                if (mainWindow != null)
                {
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

            // With no owner, the dialog is centered on screen; otherwise the owner is shown and
            // activated so that the modal appears over a visible window.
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

            // Counts this dialog as open before it blocks, so errors raised while it is showing
            // see the raised count.
            ++OpenExceptionMessageCount;

            try
            {
                mw.Topmost = true;
                mw.ShowDialog();
                // This decrement is skipped if ShowDialog throws, because the catch block does
                // nothing.
                --OpenExceptionMessageCount;
            }
            catch { }
        }

        private bool CheckForOtherOpenInstances()
        {
            bool result = false;
            // AllowToOpen receives the negated helper result, and the method returns the helper's
            // own value, so the two always disagree.
            result = !SquirrelsWindowsEnvironment.CheckForOtherOpenInstances();

            App.AllowToOpen = result;

            return !result;
        }

        internal static string GetHelpUrl()
        {
            return HELPURL;
        }

        internal static System.Windows.Media.ImageSource GetIcon()
        {
            // Loads the icon only on the first call; later calls return the same cached instance.
            if (CachedIcon == null)
            {
                CachedIcon = GetProductVariantImageSource("Icon.ico");
            }
            return CachedIcon;
        }
    }
}
