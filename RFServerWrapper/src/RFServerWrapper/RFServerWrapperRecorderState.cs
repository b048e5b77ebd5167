/*
 * Declares the recorder states that are passed as the previous and next values of the state-change
 * callback.
 */
namespace RFServerWrapper
{
    public enum RFServerWrapperRecorderState
    {
        Closed,
        Processing
    }
}
