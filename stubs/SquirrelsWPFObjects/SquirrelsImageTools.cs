// Stand-in for SquirrelsWPFObjects.SquirrelsImageTools of the maker's SquirrelsWPFObjects library (not served by any registry).
using System;
using System.Net;
using System.Windows.Media;

namespace SquirrelsWPFObjects
{
    public static class SquirrelsImageTools
    {
        /// <summary>Downloads and decodes an image; null when it cannot be loaded.</summary>
        public static ImageSource GetImageFromUrl(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    return SquirrelsConversion.ConvertByteArrayToImageSource(client.DownloadData(url));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
