/*
 * Declares the alert display screen state, with Full as its only named value (0).
 */
namespace RFServerWrapper
{
    public enum WinDTAlertDisplayScreenState
    {
        WinDTAlertDisplayScreenState_Full
    }
}
