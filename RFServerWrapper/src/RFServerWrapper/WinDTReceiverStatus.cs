/*
 * Declares the receiver's pairing, linking and error statuses; values are implicit, so each one's
 * int is its position in the list.
 */
namespace RFServerWrapper
{
    /// <summary>
    /// MainWindow relies on the order: the pairing and linking stages come at or below LinkingError.
    /// </summary>
    public enum WinDTReceiverStatus
    {
        WinDTReceiverStatus_NullError,
        WinDTReceiverStatus_ReadyToPair,
        WinDTReceiverStatus_Loading,
        WinDTReceiverStatus_Pairing,
        WinDTReceiverStatus_Paired,
        WinDTReceiverStatus_PairingError,
        /// <summary>
        /// NullError is 0 and LinkingError is 6, so a check for "at or below LinkingError" covers
        /// values 0 through 6; a new member inserted above this line would join that range.
        /// </summary>
        WinDTReceiverStatus_LinkingError,
        WinDTReceiverStatus_VerifiedAndLinkedButNotTested,
        WinDTReceiverStatus_VerifiedAndLinkedAndTested,
        WinDTReceiverStatus_PairingCodeExpiredError,
        WinDTReceiverStatus_LinkingCodeExpiredError,
        WinDTReceiverStatus_DeletedError,
        WinDTReceiverStatus_AccountExpiredError,
        WinDTReceiverStatus_NetworkError,
        WinDTReceiverStatus_ServerError,
        WinDTReceiverStatus_SomethingWentWrongGeneratingPairingCode,
        WinDTReceiverStatus_Error
    }
}
