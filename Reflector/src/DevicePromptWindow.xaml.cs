using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Squirrels;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for DevicePromptWindow.xaml. One window lists every device waiting on
    /// approval and closes once none is left.
    /// </summary>
    public partial class DevicePromptWindow : Window
    {
        #region Variables
        private ObservableCollection<Device> Devices = new ObservableCollection<Device>();
        #endregion
        #region Constructors
        public DevicePromptWindow(Device device)
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
            this.Title = App.APPNAME;
            DevicesItemsControl.ItemsSource = Devices;
            AddDevice(device);
        }
        #endregion
        #region Event Handlers
        private void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            SetPromptChoice((Device)((Button)sender).Tag, Device.PromptResults.Disconnected);
        }
        private void HideButton_Click(object sender, RoutedEventArgs e)
        {
            SetPromptChoice((Device)((Button)sender).Tag, Device.PromptResults.ApprovedAndHidden);
        }
        private void ShowButton_Click(object sender, RoutedEventArgs e)
        {
            SetPromptChoice((Device)((Button)sender).Tag, Device.PromptResults.ApprovedAndShown);
        }
        #endregion
        #region Methods
        /// <summary>
        /// A device that asks again replaces its earlier entry.
        /// </summary>
        internal void AddDevice(Device device)
        {
            Device listedDevice = Devices.FirstOrDefault(d => d.ClientIndex == device.ClientIndex);
            if (listedDevice != null)
            {
                Devices.Remove(listedDevice);
            }
            Devices.Add(device);
        }
        internal void RemoveDevice(int clientIndex)
        {
            Device listedDevice = Devices.FirstOrDefault(d => d.ClientIndex == clientIndex);
            if (listedDevice == null)
            {
                return;
            }
            Devices.Remove(listedDevice);
            if (Devices.Count == 0)
            {
                this.Close();
            }
        }
        /// <summary>
        /// Answers the prompt for one device, from this window or from a remote. The device
        /// leaves the list before MainWindow acts on the answer.
        /// </summary>
        internal void SetPromptChoice(Device device, Device.PromptResults promptResult)
        {
            Logger.P("[UX] [APRVPRMT] Device " + device.Name + " prompt answered: " + promptResult);
            device.PromptResult = promptResult;
            device.IsPromptResultRemembered = RememberChoiceCheckBox.IsChecked == true;
            if (device.IsPromptResultRemembered)
            {
                ReflectorSettings.AddRememberedDevice(device);
            }
            RemoveDevice(device.ClientIndex);
            MainWindow.UpdateDeviceFromPromptWindow(device);
        }
        #endregion
    }
}
