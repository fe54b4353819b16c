namespace System.Windows.Controls
{
    /// <summary>
    /// When a button raises its click.
    /// </summary>
    public enum ClickMode
    {
        Release,
        Press,
        Hover
    }
}
