namespace RFServerWrapper
{
    /// <summary>
    /// A device window given to the layout engine; bestRect is where the engine places it.
    /// </summary>
    public class RFWinLayoutDevice
    {
        public int context;
        public RFWinRect currentRect;
        public RFWinRect desiredRect;
        public RFWinRect bestRect;
        public int fixedTopSpace;
        public double emphasizeFactor;
        public double fixedScale;
        public RFWinLayoutScaleMode scaleMode;
        public RFWinLayoutScreen screen;
    }
}
