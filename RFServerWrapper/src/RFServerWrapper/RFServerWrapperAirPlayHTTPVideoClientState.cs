/*
 * Declares the video client state type; DeviceWindow treats Playing as playing and any other value
 * as not playing.
 */
namespace RFServerWrapper
{
    public enum RFServerWrapperAirPlayHTTPVideoClientState
    {
        Playing
    }
}
