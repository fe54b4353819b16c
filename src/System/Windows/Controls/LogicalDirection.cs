namespace System.Windows.Controls
{
    /// <summary>
    /// Direction within text content.
    /// </summary>
    public enum LogicalDirection
    {
        Backward,
        Forward
    }
}
