using System;

namespace RFServerWrapper
{
    /// <summary>
    /// A camera the engine can capture from.
    /// </summary>
    public class RFWinWebcamDevice
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Bus { get; set; }
        public bool IsSelected { get; set; }
        public DateTime LastUpdated { get; set; }
    }
}
