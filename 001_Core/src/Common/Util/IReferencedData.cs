namespace Common.Util
{
    /// <summary>
    /// Data that can be handed on as a copy sharing the same buffers.
    /// </summary>
    public interface IReferencedData
    {
        IReferencedData CreateReferencedCopy();
    }
}
