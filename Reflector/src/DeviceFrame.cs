using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RFServerWrapper;

namespace Reflector
{
    /// <summary>
    /// The artwork of a device type in one colour, drawn around a device window. Frames of cast
    /// device types also carry the client's screen ratio. Every frame comes from one shared list,
    /// so a frame equals only itself.
    /// </summary>
    public class DeviceFrame
    {
        /// <summary>
        /// The share of the artwork's width and of its height that the bezel takes on each side.
        /// </summary>
        private const double INSETFRACTION = 0.05;

        private static readonly Device.CastDeviceRatio[] CASTRATIOS = { Device.CastDeviceRatio.None, Device.CastDeviceRatio.CastDevice4by3, Device.CastDeviceRatio.CastDevice3by2, Device.CastDeviceRatio.CastDevice16by9, Device.CastDeviceRatio.CastDevice16by10, Device.CastDeviceRatio.CastDevice5by3 };

        private static List<DeviceFrame> _AllDeviceFrames;

        private ImageSource _FrameImageSource;

        private ImageSource _IconSource;

        private readonly Device.CastDeviceRatio Ratio;

        private DeviceFrame(Device.DeviceTypes deviceType, DeviceColors deviceColor, Device.CastDeviceRatio ratio)
        {
            DeviceType = deviceType;
            DeviceColor = deviceColor;
            Ratio = ratio;
        }

        /// <summary>
        /// The frames of the same category (and ratio) that can be chosen instead of this one.
        /// </summary>
        public List<DeviceFrame> AlternateDeviceFrames
        {
            get { return AllDeviceFrames.Where((DeviceFrame f) => f.DeviceCategory == DeviceCategory && f.Ratio == Ratio).ToList(); }
        }

        public Device.DeviceCategories DeviceCategory
        {
            get { return Device.GetDeviceCategoryByType(DeviceType); }
        }

        public DeviceColors DeviceColor { get; private set; }

        public Device.DeviceTypes DeviceType { get; private set; }

        public int DeviceTypeOrderingIndex
        {
            get { return (int)DeviceType; }
        }

        public ImageSource FrameImageSource
        {
            get { return _FrameImageSource ?? (_FrameImageSource = BitmapFrame.Create(GetFrameImageSourceUri())); }
        }

        public ImageSource IconSource
        {
            get { return _IconSource ?? (_IconSource = BitmapFrame.Create(GetImageUri("Icons/"))); }
        }

        public double InsetMarginsTotalHeight
        {
            get { return FrameImageSource.Height * INSETFRACTION * 2; }
        }

        public double InsetMarginsTotalWidth
        {
            get { return FrameImageSource.Width * INSETFRACTION * 2; }
        }

        /// <summary>
        /// The name the server knows the frame by: "type[ ratio]: colour", e.g. "Pixel 16:9: Black".
        /// </summary>
        public string Name
        {
            get
            {
                string ratio = Device.GetCastRatioString(Ratio);
                return Device.GetDeviceTypeName(DeviceType, false) + (ratio.Length > 0 ? " " + ratio : "") + ": " + GetDeviceColorName(DeviceColor);
            }
        }

        public Uri GetFrameImageSourceUri()
        {
            return GetImageUri("");
        }

        public override string ToString()
        {
            return "Name: " + Name;
        }

        private Uri GetImageUri(string folder)
        {
            return new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/Frames/" + folder + DeviceType + "-" + GetDeviceColorName(DeviceColor) + ".png", UriKind.Absolute);
        }

        #region Static Methods

        /// <summary>
        /// Every phone and tablet type in each colour; cast types once per ratio. Desktops, webcams
        /// and local displays have no frame.
        /// </summary>
        private static List<DeviceFrame> AllDeviceFrames
        {
            get
            {
                if (_AllDeviceFrames == null)
                {
                    _AllDeviceFrames = new List<DeviceFrame>();
                    foreach (Device.DeviceTypes deviceType in Enum.GetValues(typeof(Device.DeviceTypes)))
                    {
                        Device.DeviceCategories category = Device.GetDeviceCategoryByType(deviceType);
                        if (category == Device.DeviceCategories.Unknown || category == Device.DeviceCategories.Desktop || category == Device.DeviceCategories.Webcam || category == Device.DeviceCategories.LocalDisplay)
                        {
                            continue;
                        }
                        foreach (Device.CastDeviceRatio ratio in Device.IsCastDeviceType(deviceType) ? CASTRATIOS : new[] { Device.CastDeviceRatio.NonCastDevice })
                        {
                            _AllDeviceFrames.Add(new DeviceFrame(deviceType, DeviceColors.DeviceColorsBlack, ratio));
                            _AllDeviceFrames.Add(new DeviceFrame(deviceType, DeviceColors.DeviceColorsWhite, ratio));
                        }
                    }
                }
                return _AllDeviceFrames;
            }
        }

        /// <summary>
        /// The black frame of the client's default type, with the client's ratio; null for clients
        /// without frames.
        /// </summary>
        public static DeviceFrame GetDefaultDeviceFrame(RFWinClientDeviceType clientDeviceType)
        {
            Device.DeviceTypes deviceType = Device.GetDefaultDeviceTypeByCategory(Device.GetDeviceCategoryByClientConnectionDeviceType(clientDeviceType));
            return GetDeviceFrame(deviceType, DeviceColors.DeviceColorsBlack, Device.GetCastDeviceRatioByClientDeviceType(clientDeviceType));
        }

        public static DeviceFrame GetDefaultDeviceFrame(Device.DeviceTypes deviceType)
        {
            return GetDeviceFrame(deviceType, DeviceColors.DeviceColorsBlack, Device.IsCastDeviceType(deviceType) ? Device.CastDeviceRatio.None : Device.CastDeviceRatio.NonCastDevice);
        }

        public static string GetDeviceColorName(DeviceColors deviceColor)
        {
            switch (deviceColor)
            {
                case DeviceColors.DeviceColorsBlack: return "Black";
                case DeviceColors.DeviceColorsWhite: return "White";
            }
            return null;
        }

        public static DeviceFrame GetDeviceFrame(Device.DeviceTypes deviceType, DeviceColors deviceColor, Device.CastDeviceRatio ratio)
        {
            return AllDeviceFrames.FirstOrDefault((DeviceFrame f) => f.DeviceType == deviceType && f.DeviceColor == deviceColor && f.Ratio == ratio);
        }

        /// <summary>
        /// The frame with the given Name, or null.
        /// </summary>
        public static DeviceFrame GetDeviceFrameFromString(string name)
        {
            return AllDeviceFrames.FirstOrDefault((DeviceFrame f) => f.Name == name);
        }

        #endregion //Static Methods

        public enum DeviceColors
        {
            DeviceColorsNone,
            DeviceColorsBlack,
            DeviceColorsWhite
        }
    }
}
