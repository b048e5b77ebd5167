// Stand-in for the maker's SquirrelsWPFControls library: names shown in the controls' texts.
using SquirrelsWPFObjects;

namespace SquirrelsWPFControls
{
    public static class SquirrelsWPFSettings
    {
        public const string RegisteredSymbol = "\u00AE";

        /// <summary>The name the app gave SquirrelsSettings.AppName at start-up.</summary>
        public static string ApplicationName
        {
            get
            {
                return SquirrelsSettings.AppName;
            }
        }
    }
}
