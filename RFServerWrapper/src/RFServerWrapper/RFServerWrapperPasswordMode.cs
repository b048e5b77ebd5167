/*
 * Lists password modes, giving several names to each value so that either spelling selects the
 * same mode.
 */
namespace RFServerWrapper
{
    public enum RFServerWrapperPasswordMode
   {
    RFServerWrapperPasswordModeNone = 0,
    RFServerWrapperPasswordModeString = 1,
    RFServerWrapperPasswordModeOnscreen = 2,
    /// <summary>
    /// Aliases share a value, so these compare equal.
    /// </summary>
    RFServerWrapperPasswordModePassword = 1,
    RFServerWrapperPasswordModeSpecifyPassword = 1,
    RFServerWrapperPasswordModeOnscreenCode = 2,
    RFServerWrapperPasswordModeOneTimeOnscreenCode = 3,
    RFServerWrapperPasswordModeOnscreenOneTime = 3
   }

}
