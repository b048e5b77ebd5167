namespace RFServerWrapper
{
    /// <summary>
    /// A forced orientation of 0 means none; 1 and 2 are the landscape ones (see Device).
    /// </summary>
    public enum RFServerWrapperDeviceOrientation
    {
        NotSet = 0,
        LandscapeLeft = 1,
        LandscapeRight = 2,
        Portrait = 3
    }
}
