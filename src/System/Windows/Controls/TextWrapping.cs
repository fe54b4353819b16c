namespace System.Windows.Controls
{
    /// <summary>
    /// Whether text wraps at the element edge.
    /// </summary>
    public enum TextWrapping
    {
        NoWrap,
        Wrap
    }
}
