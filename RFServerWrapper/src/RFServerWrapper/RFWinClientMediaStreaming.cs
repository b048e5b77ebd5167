namespace RFServerWrapper
{
    /// <summary>
    /// The same client streaming value as RFServerWrapperCurrentlyStreaming (mirroring is Streaming).
    /// </summary>
    public enum RFWinClientMediaStreaming
    {
        eRFWinClientMediaStreamingMirroring = 1,
        eRFWinClientMediaStreamingBusyMirroring = 4
    }
}
