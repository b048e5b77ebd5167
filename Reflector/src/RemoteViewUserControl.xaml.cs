using System.Windows.Controls;
using RFServerWrapper;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for RemoteViewUserControl.xaml. Shows one paired remote in
    /// PreferencesWindow.
    /// </summary>
    public partial class RemoteViewUserControl : UserControl
    {
        #region Constructors
        public RemoteViewUserControl(RFWinPairedRemote pairedRemote)
        {
            InitializeComponent();
            RemoteNameText.Text = pairedRemote.Name;
        }
        #endregion
    }
}
