namespace Reflector
{
    /// <summary>
    /// Where a live stream goes, as the recorder is told when recording starts.
    /// </summary>
    public class LiveStreamData
    {
        /// <summary>
        /// The protocol the stream is sent with; the live services take RTMP.
        /// </summary>
        public string EncodingType { get; set; } = "RTMP";

        public string StreamEndpoint { get; set; }

        public string StreamName { get; set; }

        public enum LiveStreamDestinationTypes
        {
            YouTube
        }
    }
}
