// Stand-in for the FFME media player library (not served by NuGet here): only its FFmpeg folder setting.
namespace Unosquare.FFME
{
    public static class Library
    {
        /// <summary>The folder the FFmpeg libraries are loaded from.</summary>
        public static string FFmpegDirectory { get; set; }
    }
}
