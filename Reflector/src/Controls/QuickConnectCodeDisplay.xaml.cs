/*
 * A user control that shows a bindable code string and, on a mouse press over its grid, asks the
 * main window to open the quick-connect window. Setting Code raises a change notification so
 * bindings refresh, and logs the update.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Reflector;
using SquirrelsWPFControls;
using Squirrels;

namespace Reflector.Controls
{
    /// <summary>
    /// Interaction logic for QuickConnectCodeDisplay.xaml
    /// </summary>
    public partial class QuickConnectCodeDisplay : SquirrelsUserControlBase
    {
        #region Constants
        private const string TAG = "QCCDisplay";
        #endregion

        #region Properties
        public string Code
        {
            get
            {
                return _Code;
            }
            set
            {
                _Code = value;
                NotifyPropertyChanged("Code");
                Logger.I(TAG, "[QCCCtrl] Updating QCC");
            }
        }

        #endregion

        #region Variables
        private string _Code;
        #endregion

        #region Constructors
        public QuickConnectCodeDisplay()
        {
            InitializeComponent();
            // Makes the XAML bindings resolve against this control itself, so they read the Code
            // property declared above.
            this.DataContext = this;
        }
        #endregion

        #region Event Methods
        /// <summary>
        /// PreviewMouseDown tunnels from the root down, so a press anywhere inside the grid reaches
        /// this handler before a child element could mark it handled.
        /// </summary>
        private void QuickConnectGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked Quick Connect");
            Reflector.MainWindow.MainWindowInstance.ShowQuickConnectWindow();
        }
        #endregion
    }
}
