namespace Common.Helpers
{
    /// <summary>
    /// Turn applied to a camera stream's picture; NoRotation is NoRotate.
    /// </summary>
    public enum RotationMode
    {
        NoRotate,
        NoRotation = NoRotate
    }
}
