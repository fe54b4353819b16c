namespace System.Windows
{
    /// <summary>
    /// Whether an element is shown and laid out.
    /// </summary>
    public enum Visibility
    {
        Visible,
        Collapsed
    }
}
