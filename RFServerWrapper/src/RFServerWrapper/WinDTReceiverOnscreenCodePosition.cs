/*
 * Lists where the onscreen code can be drawn; Default comes first, so it is the zero value.
 */
namespace RFServerWrapper
{
    public enum WinDTReceiverOnscreenCodePosition
    {
        OnscreenCodeDefault,
        OnscreenCodeBottomLeft,
        OnscreenCodeTopLeft,
        OnscreenCodeTopRight,
        OnscreenCodeBottomRight,
        OnscreenCodeMiddleCenter
    }
}
