using RFServerWrapper;

namespace Reflector
{
    /// <summary>
    /// How device windows are displayed.
    /// </summary>
    internal static class DeviceDisplay
    {
        /// <summary>
        /// What happens when a client connects, named as the remote-update code reads it; the values
        /// are those of ReflectorSettings.OnConnection.
        /// </summary>
        internal static class OnClientConnection
        {
            internal const RFServerWrapperDeviceStartupVisibility ShowPrompt = RFServerWrapperDeviceStartupVisibility.PromptToAllow;
        }
    }
}
