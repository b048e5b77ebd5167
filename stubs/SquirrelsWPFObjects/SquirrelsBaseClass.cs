// Stand-in for SquirrelsWPFObjects.SquirrelsBaseClass of the maker's SquirrelsWPFObjects library (not served by any registry).
using System.ComponentModel;

namespace SquirrelsWPFObjects
{
    /// <summary>Base for bindable objects.</summary>
    public class SquirrelsBaseClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
