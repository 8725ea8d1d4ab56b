namespace P3.Pkts
{
    /// <summary>
    /// OK: framing, known type, checksum and size right. Nacked: well formed with a right
    /// checksum, but the wrong payload size for its type. Error: anything else.
    /// </summary>
    public enum ValidationState
    {
        OK,
        Nacked,
        Error
    }
}
