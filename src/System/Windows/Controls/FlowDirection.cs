namespace System.Windows.Controls
{
    /// <summary>
    /// Direction of text flow.
    /// </summary>
    public enum FlowDirection
    {
        LeftToRight,
        RightToLeft
    }
}
