namespace RFServerWrapper
{
    /// <summary>
    /// A remote control paired with the engine (an entry of GetPairedRemotesList).
    /// </summary>
    public class RFWinPairedRemote
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
