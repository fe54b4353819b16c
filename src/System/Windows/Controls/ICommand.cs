namespace System.Windows.Controls
{
    /// <summary>
    /// Command a button may hold; nothing here executes it.
    /// </summary>
    public interface ICommand
    {
    }
}
