using System;

namespace RFServerWrapper
{
    /// <summary>
    /// An audio input the engine can record a voice-over from.
    /// </summary>
    public class RFWinAudioInputDevice
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Bus { get; set; }
        public bool IsSelected { get; set; }
        public DateTime LastUpdated { get; set; }
    }
}
