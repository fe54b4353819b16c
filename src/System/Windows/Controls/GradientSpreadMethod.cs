namespace System.Windows.Controls
{
    /// <summary>
    /// How a gradient fills outside its range.
    /// </summary>
    public enum GradientSpreadMethod
    {
        Pad,
        Reflect,
        Repeat
    }
}
