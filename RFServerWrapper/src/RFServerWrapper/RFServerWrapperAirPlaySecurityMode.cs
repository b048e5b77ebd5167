/*
 * Declares the security modes, where Off is 0 and three names alias the single password value 1.
 */
namespace RFServerWrapper
{
    public enum RFServerWrapperAirPlaySecurityMode
    {
        RFServerWrapperAirPlaySecurityMode_Off = 0,
        RFServerWrapperAirPlaySecurityMode_Password = 1,
        Password = 1,
        WithPassword = 1
    }
}
