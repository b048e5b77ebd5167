namespace RFServerWrapper
{
    /// <summary>
    /// DeviceScaling divides by the number: 1 is actual size, 2 half size; fill screen is Stretch.
    /// </summary>
    public enum RFWinLayoutScaleMode
    {
        eFillScreen = 0,
        Stretch = 0,
        eDefaultSize = 1,
        eBestForRetina = 2
    }
}
