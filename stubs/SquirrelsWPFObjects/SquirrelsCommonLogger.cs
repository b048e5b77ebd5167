// Stand-in for SquirrelsWPFObjects.SquirrelsCommonLogger of the maker's SquirrelsWPFObjects library (not served by any registry).
using Squirrels;

namespace SquirrelsWPFObjects
{
    /// <summary>Writes a line to the program's log.</summary>
    public static class SquirrelsCommonLogger
    {
        public static void WriteLine(string message)
        {
            Logger.P(message);
        }
    }
}
