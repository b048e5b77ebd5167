namespace RFServerWrapper
{
    /// <summary>
    /// A device connected to the receiver engine, as the engine reports it.
    /// </summary>
    public class RFWinClientConnection
    {
        public int Index { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public int DeviceType { get; set; }
        public int OldDeviceType { get; set; }
        public string DeviceFrameString { get; set; }
        public int CurrentlyStreaming { get; set; }
        public int ClientDeviceStartupVisibility { get; set; }
        public bool IsVisible { get; set; }
        public bool IsEmphasized { get; set; }
        public bool WantsToBeRecording { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int InitialWidth { get; set; }
        public int InitialHeight { get; set; }
        public int InitialOrientation { get; set; }
        public int Orientation { get; set; }
        public int ForcedOrientation { get; set; }
        public int Rotation { get; set; }
        public int ForcedRotation { get; set; }
        public int ScaleMode { get; set; }
        public bool MirroringHasPixelBuffer { get; set; }
        public bool VideoHasPixelBuffer { get; set; }

        /// <summary>
        /// Asks the engine for the client's id again; the stand-in engine has no client to ask.
        /// </summary>
        public void UpdateClientId()
        {
        }

        /// <summary>
        /// Asks the engine for the client's device type again; the stand-in engine has no client to ask.
        /// </summary>
        public void UpdateClientDeviceType()
        {
        }
    }
}
