namespace System.Windows.Controls
{
    /// <summary>
    /// Vertical alignment of a tile brush.
    /// </summary>
    public enum AlignmentY
    {
        Top,
        Center,
        Bottom
    }
}
