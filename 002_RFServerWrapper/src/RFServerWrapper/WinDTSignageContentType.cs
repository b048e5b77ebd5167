namespace RFServerWrapper
{
    public enum WinDTSignageContentType
    {
    }
}
