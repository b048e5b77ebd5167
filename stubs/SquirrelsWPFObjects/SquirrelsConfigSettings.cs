// Stand-in for SquirrelsWPFObjects.SquirrelsConfigSettings of the maker's SquirrelsWPFObjects library (not served by any registry).
using System.Collections.Specialized;
using System.Globalization;

namespace SquirrelsWPFObjects
{
    /// <summary>Typed reads of app.config values.</summary>
    public class SquirrelsConfigSettings
    {
        public static string GetConfigValueAsString(NameValueCollection settings, string key)
        {
            return (settings == null) ? null : settings[key];
        }

        public static bool GetConfigValueAsBool(NameValueCollection settings, string key, bool defaultValue)
        {
            bool value;
            return SquirrelsWPFExtendedFunctionality.TryParseBool(GetConfigValueAsString(settings, key), out value) ? value : defaultValue;
        }

        /// <summary>The value as a number, or NaN when missing or not a number.</summary>
        public static double GetConfigValueAsDouble(NameValueCollection settings, string key)
        {
            double value;
            return double.TryParse(GetConfigValueAsString(settings, key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : double.NaN;
        }
    }
}
