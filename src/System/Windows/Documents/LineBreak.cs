/*
 * An inline marker that TextBlock turns into a carriage return and line feed.
 */
namespace System.Windows.Documents
{
    public sealed class LineBreak : Inline
    {
        public LineBreak()
        {
        }
    }
}
