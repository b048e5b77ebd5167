namespace Reflector
{
    /// <summary>
    /// A device window the layout has placed, faded in once it was hidden for the update.
    /// </summary>
    internal class DeviceWindowFader
    {
        internal ControlWindowLayout layout;
        internal DeviceWindow window;

        internal void FadeInWindow()
        {
            window.FadeIn();
        }
    }
}
