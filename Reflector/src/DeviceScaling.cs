/*
 * Offers a fixed list of three display scalings, each wrapping one of the wrapper's layout scale
 * modes and deriving a display name, a keyboard shortcut and a numeric modifier from it. The list
 * is built on the first read of AllDeviceScalings and then handed back unchanged on later reads.
 * Because the constructor is private, other code cannot create further instances.
 */
using System.Collections.ObjectModel;
using SquirrelsWPFObjects;

namespace Reflector
{
    public class DeviceScaling : SquirrelsBaseClass
    {
        /// <summary>
        /// Set to true just before the list is built, so every later read returns the cached field
        /// instead of building a new list.
        /// </summary>
        private static bool AllDeviceScalingInitialized = false;
        private static ObservableCollection<DeviceScaling> _AllDeviceScalings;
        public static ObservableCollection<DeviceScaling> AllDeviceScalings
        {
            get
            {
                if (!AllDeviceScalingInitialized)
                {
                    _AllDeviceScalings = GetAllDeviceScalings();
                }
                return _AllDeviceScalings;
            }
        }
        private static ObservableCollection<DeviceScaling> GetAllDeviceScalings()
        {
            if (AllDeviceScalingInitialized)
            {
                return _AllDeviceScalings;
            }
            AllDeviceScalingInitialized = true;

            return new ObservableCollection<DeviceScaling>()
            {
                new DeviceScaling(RFServerWrapper.RFWinLayoutScaleMode.eFillScreen),
                new DeviceScaling(RFServerWrapper.RFWinLayoutScaleMode.eDefaultSize),
                new DeviceScaling(RFServerWrapper.RFWinLayoutScaleMode.eBestForRetina),
            };
        }

        public string KeyboardShortcut
        {
            get
            {
                // Any mode other than the two listed, including eFillScreen, falls back to Alt+1.
                switch (Scaling)
                {
                    case RFServerWrapper.RFWinLayoutScaleMode.eDefaultSize: return "Alt+2";
                    case RFServerWrapper.RFWinLayoutScaleMode.eBestForRetina: return "Alt+3";
                    default: return "Alt+1";
                }
            }
        }
        public string Name
        {
            get
            {
                // Names come from the resource file; as with the shortcut, unmatched modes fall
                // back to the fill-screen name.
                switch (Scaling)
                {
                    case RFServerWrapper.RFWinLayoutScaleMode.eDefaultSize: return Properties.Resources.DefaultSize;
                    case RFServerWrapper.RFWinLayoutScaleMode.eBestForRetina: return Properties.Resources.BestForRetina;
                    default: return Properties.Resources.FillScreen;
                }
            }
        }

        private RFServerWrapper.RFWinLayoutScaleMode _Scaling;
        public RFServerWrapper.RFWinLayoutScaleMode Scaling { get { return _Scaling; } }
        public double ScalingModifier
        {
            get
            {
                // Fill-screen has no fixed ratio, so -1 is returned as a marker instead of a
                // factor.
                if (Scaling == RFServerWrapper.RFWinLayoutScaleMode.eFillScreen)
                {
                    return -1;
                }
                // Other modes give the reciprocal of the enum's integer value; a value of 2 yields
                // 0.5, and a value of 0 would yield positive infinity.
                return 1.0 / (int)Scaling;
            }
        }

        private DeviceScaling(RFServerWrapper.RFWinLayoutScaleMode scaling)
        {
            _Scaling = scaling;
        }

        public override string ToString()
        {
            return "Name: " + Name;
        }

        /// <summary>
        /// The same numbers as the wrapper's scale modes, so the two cast to each other.
        /// </summary>
        public enum Scalings
        {
            StretchToFit = (int)RFServerWrapper.RFWinLayoutScaleMode.eFillScreen,
            ActualSize = (int)RFServerWrapper.RFWinLayoutScaleMode.eDefaultSize,
            HalfSize = (int)RFServerWrapper.RFWinLayoutScaleMode.eBestForRetina
        }
    }
}
