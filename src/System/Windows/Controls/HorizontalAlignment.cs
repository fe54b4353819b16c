namespace System.Windows.Controls
{
    /// <summary>
    /// Horizontal placement of an element in its parent.
    /// </summary>
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }
}
