/*
 * Wraps a native network interface object for data binding. Id and Name are read through the
 * wrapped object and are null when it is null. IsEnabled and IsPreferred are separate local
 * values, seeded from IsIncluded and IsPriority in the constructor. Setting them raises change
 * notifications without writing back to the native object.
 */
using RFServerWrapper;
using SquirrelsWPFObjects;
namespace Reflector
{
    public class RFNetworkInterface : SquirrelsBaseClass
    {
        public string Id
        {
            get
            {
                RFWinNetworkInterface nativeInterface = this.NativeInterface;
                if (nativeInterface == null)
                {
                    return null;
                }
                return nativeInterface.Id;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return this._IsEnabled;
            }
            set
            {
                this._IsEnabled = value;
                base.NotifyPropertyChanged("IsEnabled");
            }
        }

        public bool IsPreferred
        {
            get
            {
                return this._IsPreferred;
            }
            set
            {
                this._IsPreferred = value;
                base.NotifyPropertyChanged("IsPreferred");
            }
        }

        public string Name
        {
            get
            {
                RFWinNetworkInterface nativeInterface = this.NativeInterface;
                if (nativeInterface == null)
                {
                    return null;
                }
                return nativeInterface.Name;
            }
        }

        public RFWinNetworkInterface NativeInterface
        {
            get
            {
                return this._NativeInterface;
            }
            set
            {
                this._NativeInterface = value;
                base.NotifyPropertyChanged("NativeInterface");
                // Id and Name are computed from the native object and have no setters, so their
                // notifications are raised here; without them, bound views would keep the old
                // values.
                base.NotifyPropertyChanged("Id");
                base.NotifyPropertyChanged("Name");
            }
        }

        /// <summary>
        /// nativeInterface must not be null: the setter accepts null, but the next line then throws
        /// when reading IsIncluded.
        /// </summary>
        public RFNetworkInterface(RFWinNetworkInterface nativeInterface)
        {
            this.NativeInterface = nativeInterface;
            this.IsEnabled = nativeInterface.IsIncluded;
            this.IsPreferred = nativeInterface.IsPriority;
        }

        /// <summary>
        /// This default is overwritten by the constructor, so it is never what a new instance
        /// holds.
        /// </summary>
        private bool _IsEnabled = true;

        private bool _IsPreferred;

        private RFWinNetworkInterface _NativeInterface;
    }
}
