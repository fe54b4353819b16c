namespace System.Windows.Controls
{
    /// <summary>
    /// Stacking direction of a StackPanel.
    /// </summary>
    public enum Orientation
    {
        Vertical,
        Horizontal
    }
}
