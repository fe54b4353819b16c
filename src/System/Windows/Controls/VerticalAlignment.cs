namespace System.Windows.Controls
{
    /// <summary>
    /// Vertical placement of an element in its parent.
    /// </summary>
    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }
}
