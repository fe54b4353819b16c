/*
 * A layout element that wraps one Child and holds background, border and padding data. FindName
 * descends into Child, and the constructor makes the element stretch in both directions.
 */
namespace System.Windows.Controls
{
    public class Border : FrameworkElement
    {
        public Border()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
        }

        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public UIElement Child { get; set; }
        public CornerRadius CornerRadius { get; set; }
        public Thickness Padding { get; set; }
    }
}
