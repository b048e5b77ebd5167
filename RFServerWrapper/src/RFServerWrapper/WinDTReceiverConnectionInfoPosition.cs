/*
 * Lists where the signage connection information can be placed: an unknown position valued zero,
 * then the four screen corners.
 */
namespace RFServerWrapper
{
    public enum WinDTReceiverConnectionInfoPosition
    {
        WinDTReceiverSignageConnectionInfoPositionUnknown = 0,
        WinDTReceiverSignageConnectionInfoPositionBottomLeft,
        WinDTReceiverSignageConnectionInfoPositionTopLeft,
        WinDTReceiverSignageConnectionInfoPositionTopRight,
        WinDTReceiverSignageConnectionInfoPositionBottomRight
    }
}
