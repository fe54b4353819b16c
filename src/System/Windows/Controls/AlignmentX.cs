namespace System.Windows.Controls
{
    /// <summary>
    /// Horizontal alignment of a tile brush.
    /// </summary>
    public enum AlignmentX
    {
        Left,
        Center,
        Right
    }
}
