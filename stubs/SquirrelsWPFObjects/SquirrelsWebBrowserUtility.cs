// Stand-in for SquirrelsWPFObjects.SquirrelsWebBrowserUtility of the maker's SquirrelsWPFObjects library (not served by any registry).
namespace SquirrelsWPFObjects
{
    public static class SquirrelsWebBrowserUtility
    {
        /// <summary>Browser-emulation modes of the embedded web view (FEATURE_BROWSER_EMULATION registry values).</summary>
        public enum WebViewBrowserVersions
        {
            Ie11FallbackMode = 11000,
            IE11 = 11001
        }
    }
}
