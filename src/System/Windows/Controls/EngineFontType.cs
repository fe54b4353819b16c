namespace System.Windows.Controls
{
    /// <summary>
    /// Which engine font family a TextBlock draws with; Normal picks the font from the shadow, italic and underline flags.
    /// </summary>
    public enum EngineFontType
    {
        Normal,
        TextEffect
    }
}
