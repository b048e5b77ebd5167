namespace RFServerWrapper
{
    /// <summary>
    /// A network interface the engine can broadcast on.
    /// </summary>
    public class RFWinNetworkInterface
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsIncluded { get; set; }
        public bool IsPriority { get; set; }
    }
}
