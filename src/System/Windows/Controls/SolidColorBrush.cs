/*
 * A brush of one Color; TextBlock defaults its Foreground to an opaque black one.
 */
namespace System.Windows.Controls
{
    public sealed class SolidColorBrush : Brush
    {
        public Color Color;
        public SolidColorBrush ()
        {
        }

        public SolidColorBrush (Color color)
        {
            Color = color;
        }
    }
}
