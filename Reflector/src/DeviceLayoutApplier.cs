namespace Reflector
{
    /// <summary>
    /// The position and size the layout engine chose for one device window, to be written to it.
    /// </summary>
    internal class DeviceLayoutApplier
    {
        internal DeviceWindowFader fade;
        internal double height;
        internal ControlWindowLayout layout;
        internal double left;
        internal double top;
        internal double width;
    }
}
