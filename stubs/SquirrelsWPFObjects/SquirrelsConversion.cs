// Stand-in for SquirrelsWPFObjects.SquirrelsConversion of the maker's SquirrelsWPFObjects library (not served by any registry).
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SquirrelsWPFObjects
{
    public static class SquirrelsConversion
    {
        /// <summary>Decoded image (a frozen BitmapFrame), or null for no data.</summary>
        public static ImageSource ConvertByteArrayToImageSource(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            using (MemoryStream stream = new MemoryStream(bytes))
            {
                BitmapFrame frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                frame.Freeze();
                return frame;
            }
        }

        /// <summary>Invariant "yyyy-MM-dd HH:mm:ss", read back by SquirrelsWPFExtendedFunctionality.TryParseDateTime.</summary>
        public static string ConvertDateTimeToString(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public static string ConvertDateTimeToUnixTimeString(DateTime dateTime)
        {
            return new DateTimeOffset(dateTime.ToUniversalTime()).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Decodes HTML/XML character references (e.g. "&amp;amp;", "&amp;#39;"); with decodeUrlEscapes also "%XX" escapes.</summary>
        public static string ConvertSpecialChars(string text, bool decodeUrlEscapes = false)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            string result = WebUtility.HtmlDecode(text);
            return decodeUrlEscapes ? Uri.UnescapeDataString(result) : result;
        }

        /// <summary>A web address made readable for a log line ("[null]" when none).</summary>
        public static string ConvertSpecialCharsForWebAddressLogging(string webAddress)
        {
            return string.IsNullOrWhiteSpace(webAddress) ? "[null]" : Uri.UnescapeDataString(webAddress);
        }
    }
}
