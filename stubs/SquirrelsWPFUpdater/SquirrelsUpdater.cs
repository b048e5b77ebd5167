// Stand-in for the maker's update service, which cannot be had: it keeps its settings and always finds no update.
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace SquirrelsWPFUpdater
{
    public class SquirrelsUpdater
    {
        #region Properties
        public bool AppWillHandleClosing { get; set; }
        public bool ForceTLS12 { get; set; }
        public Dispatcher UiThreadDispatcher { get; set; }
        #endregion

        #region Variables
        private readonly string UpdateUrl;
        private readonly Assembly AppAssembly;
        private readonly bool ShowPrompts;
        private readonly string StatsUrl;
        private readonly ImageSource Icon;
        #endregion

        #region Events
        /// <summary>Raised before an update installs; with no update service it is never raised.</summary>
        public event RoutedEventHandler InstallingUpdate;
        #endregion

        #region Constructors
        public SquirrelsUpdater(string updateUrl, Assembly appAssembly, bool showPrompts, string statsUrl, ImageSource icon)
        {
            UpdateUrl = updateUrl;
            AppAssembly = appAssembly;
            ShowPrompts = showPrompts;
            StatsUrl = statsUrl;
            Icon = icon;
        }
        #endregion

        #region Methods
        /// <summary>Returns whether an update is available: never, as no update service is reachable.</summary>
        public bool CheckForUpdates(bool forceCheck = false)
        {
            return false;
        }

        /// <summary>Finds no update, so nothing is reported through UiThreadDispatcher.</summary>
        public void CheckForUpdatesAsync(bool forceCheck)
        {
            CheckForUpdates(forceCheck);
        }
        #endregion
    }
}
