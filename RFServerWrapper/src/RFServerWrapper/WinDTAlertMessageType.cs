/*
 * Gives the alert message type its own type in the alert callback; with no named members, values
 * reach it only by casting.
 */
namespace RFServerWrapper
{
    public enum WinDTAlertMessageType
    {
    }
}
