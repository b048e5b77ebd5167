/*
 * Gives two RFWinClientDeviceType values second names as constants, so code using either name gets
 * the same enum value.
 */
namespace RFServerWrapper
{
    /// <summary>
    /// Other names for RFWinClientDeviceType values.
    /// </summary>
    public static class RFWinClientDeviceTypes
    {
        public const RFWinClientDeviceType RFWinClientDeviceTypeHTC_M7 = RFWinClientDeviceType.HTC_M7;
        public const RFWinClientDeviceType RFWinClientDeviceTypeInputDevice = RFWinClientDeviceType.InputDevice;
    }
}
