using System.Windows;
using System.Windows.Interop;

namespace Reflector
{
    /// <summary>
    /// One screen's frame in pixels, the temporary window placed on it, and the frame's origin
    /// (xy) and size (wh) turned into WPF units through that window.
    /// </summary>
    internal class HwndFrameConverter
    {
        internal System.Drawing.Rectangle frame;
        internal HwndSourceParameters hwndParams;
        internal ControlWindowLayout layout;
        internal HwndSource source;
        internal Point wh;
        internal Point xy;
    }
}
