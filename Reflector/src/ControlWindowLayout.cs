using Forms = System.Windows.Forms;

namespace Reflector
{
    /// <summary>
    /// The control window's screen and size, as the device window layout measured them.
    /// </summary>
    internal class ControlWindowLayout
    {
        internal double controlWindowHeight;
        internal Forms.Screen controlWindowScreen;
        internal double controlWindowWidth;
    }
}
