/*
 * Maps two RFWinClientDeviceType values to constants under another type name, so callers can use
 * either name and get the same enum value.
 */
namespace RFServerWrapper
{
    /// <summary>
    /// Other names for RFWinClientDeviceType values.
    /// </summary>
    public static class RFServerWrapperClientConnectionDeviceType
    {
        public const RFWinClientDeviceType IPhoneAudioRemoteControl = RFWinClientDeviceType.IPhoneAudioRemoteControl;
        public const RFWinClientDeviceType WindowsDesktop = RFWinClientDeviceType.WindowsDesktop;
    }
}
