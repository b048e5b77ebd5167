/*
 * Gives the alert category its own type in the alert callback; with no named members, values reach
 * it only by casting.
 */
namespace RFServerWrapper
{
    public enum WinDTAlertCategory
    {
    }
}
