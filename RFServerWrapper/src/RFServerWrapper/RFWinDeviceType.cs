namespace RFServerWrapper
{
    /// <summary>
    /// RFWinClientDeviceType values as the raw int of RFWinClientConnection.DeviceType.
    /// </summary>
    public static class RFWinDeviceType
    {
        public const int RFWinDeviceTypeWindows = (int)RFWinClientDeviceType.Windows;
        public const int DeviceType_Emulator = (int)RFWinClientDeviceType.Emulator;
        public const int eRFWinDeviceTypeDittoLevel1 = (int)RFWinClientDeviceType.DittoLevel1;
    }
}
