/*
 * Fixes image at 0 and video at 1, so casts from an int keep their meaning even if members move.
 */
namespace RFServerWrapper
{
    public enum WinDTSignageContentType
    {
        WinDTSignageContentType_Image = 0,
        WinDTSignageContentType_Video = 1
    }
}
