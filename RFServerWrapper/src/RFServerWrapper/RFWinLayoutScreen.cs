namespace RFServerWrapper
{
    /// <summary>
    /// A screen given to the layout engine.
    /// </summary>
    public class RFWinLayoutScreen
    {
        public RFWinRect rect;
    }
}
