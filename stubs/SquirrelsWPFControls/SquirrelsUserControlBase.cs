// Stand-in for the maker's SquirrelsWPFControls library: a user control that reports property changes.
using System.ComponentModel;
using System.Windows.Controls;

namespace SquirrelsWPFControls
{
    public class SquirrelsUserControlBase : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
