namespace System.Windows.Controls
{
    /// <summary>
    /// How a bitmap image is created.
    /// </summary>
    public enum BitmapCreateOptions
    {
        None
    }
}
