namespace System.Windows.Controls
{
    /// <summary>
    /// Horizontal alignment of text.
    /// </summary>
    public enum TextAlignment
    {
        Left,
        Center,
        Right,
        Justify
    }
}
