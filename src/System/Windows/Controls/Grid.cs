/*
 * A Panel that stretches both ways by default; it adds no row or column layout.
 */
namespace System.Windows.Controls
{
    public class Grid : Panel
    {
        public Grid()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
        }
    }
}
