namespace Common.Util
{
    /// <summary>
    /// How G.726 codewords are packed into bytes.
    /// </summary>
    public enum GBitOrder
    {
        LittleEndian,
        BigEndian
    }
}
