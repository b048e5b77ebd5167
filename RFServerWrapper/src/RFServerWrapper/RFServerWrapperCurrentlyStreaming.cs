namespace RFServerWrapper
{
    /// <summary>
    /// What a client streams (RFWinClientConnection.CurrentlyStreaming); audio has three names.
    /// </summary>
    public enum RFServerWrapperCurrentlyStreaming
    {
        Nothing = 0,
        Streaming = 1,
        Video = 2,
        Music = 3,
        RFServerWrapperCurrentlyStreamingAudio = 3,
        kRFServerWrapperCurrentlyStreamingAudioOnly = 3
    }
}
