/*
 * A Panel that adds only an Orientation setting.
 */
namespace System.Windows.Controls
{
    public class StackPanel : Panel
    {
        public Orientation Orientation { get; set; }
    }
}
