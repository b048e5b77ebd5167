/*
 * Prompts the user to accept or deny a remote device's pairing request, and hands the outcome to
 * the shared MainWindow instance. The constructor stores the device name and id. Both button
 * handlers pass them back so MainWindow can match the reply to the request. Deny always reports
 * the denial and closes the window. Pair closes it only after MainWindow accepts the typed code.
 */
using System.Windows;
using Squirrels;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for RemotePairingWindow.xaml. A remote app asks to pair; the user types
    /// the code the remote shows, or denies it.
    /// </summary>
    public partial class RemotePairingWindow : Window
    {
        #region Variables
        private string Device;
        private int DeviceId;
        #endregion
        #region Constructors
        public RemotePairingWindow(string device, int deviceId)
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
            this.Title = App.APPNAME;
            Device = device;
            DeviceId = deviceId;
            PairingMessageText.Text = device + " wants to pair with " + App.APPNAME + ". Enter the code shown on " + device + ".";
        }
        #endregion
        #region Event Handlers
        private void DenyButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] User denied pairing with remote " + Device);
            MainWindow.MainWindowInstance.DenyRemotePairing(DeviceId);
            this.Close();
        }
        private void PairButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.P("[UX] User entered pairing code for remote " + Device);
            // A rejected code keeps the window open and shows the error text so the user can try
            // again. The text box content is passed exactly as typed, with no trimming or length
            // check here.
            if (MainWindow.MainWindowInstance.VerifyRemoteDevicePairing(Device, PairingCodeTextBox.Text, DeviceId) == false)
            {
                ErrorMessageText.Text = "Enter the 4-character code shown on " + Device + ".";
                ErrorMessageText.Visibility = Visibility.Visible;
                return;
            }
            this.Close();
        }
        #endregion
    }
}
