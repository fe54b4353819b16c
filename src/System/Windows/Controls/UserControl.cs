/*
 * A Control with one Content element, which FindName descends into. It stretches itself and
 * centres its content by default.
 */
namespace System.Windows.Controls
{
    public class UserControl : Control
    {
        public UIElement Content { get; set; }

        public UserControl()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
        }
    }
}
