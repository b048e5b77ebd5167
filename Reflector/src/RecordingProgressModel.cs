/*
 * Holds two counters, Total and Written, for a recording in progress. Each setter stores the value
 * and then calls NotifyPropertyChanged with the property's name on every assignment, even when the
 * value is unchanged, so bound controls re-read it.
 */
using SquirrelsWPFObjects;

namespace Reflector
{
    /// <summary>
    /// Progress of the recorder while it writes a recording, bound by RecordingProgressWindow.
    /// </summary>
    public class RecordingProgressModel : SquirrelsBaseClass
    {
        private ulong _Total;
        private ulong _Written;

        public ulong Total
        {
            get
            {
                return _Total;
            }
            set
            {
                _Total = value;
                NotifyPropertyChanged("Total");
            }
        }

        public ulong Written
        {
            get
            {
                return _Written;
            }
            set
            {
                _Written = value;
                NotifyPropertyChanged("Written");
            }
        }
    }
}
