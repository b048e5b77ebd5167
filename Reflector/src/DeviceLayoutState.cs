using Forms = System.Windows.Forms;

namespace Reflector
{
    /// <summary>
    /// A device window's position, size and screen as read before the layout engine runs.
    /// </summary>
    internal class DeviceLayoutState
    {
        internal Forms.Screen dScreen;
        internal double height;
        internal ControlWindowLayout layout;
        internal double left;
        internal double top;
        internal double width;
        internal DeviceWindow window;
    }
}
