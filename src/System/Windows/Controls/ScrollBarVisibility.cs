namespace System.Windows.Controls
{
    /// <summary>
    /// Visibility of a scroll bar.
    /// </summary>
    public enum ScrollBarVisibility
    {
        Disabled,
        Auto,
        Hidden,
        Visible
    }
}
