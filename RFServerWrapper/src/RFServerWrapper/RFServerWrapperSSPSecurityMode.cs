/*
 * Gives the SSP security mode its own type for the callback signature; with no named members,
 * values reach it only by casting.
 */
namespace RFServerWrapper
{
    public enum RFServerWrapperSSPSecurityMode
    {
    }
}
