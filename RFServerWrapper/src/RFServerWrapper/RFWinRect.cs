namespace RFServerWrapper
{
    /// <summary>
    /// A rectangle of the layout engine, in WPF units.
    /// </summary>
    public struct RFWinRect
    {
        public double x;
        public double y;
        public double width;
        public double height;
    }
}
