/*
 * A container whose Children list is what FindName walks, in order. It stretches both ways unless
 * changed.
 */
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children = new List<UIElement>();
        public Brush Background { get; set; }

        public Panel()
        {
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
        }
    }
}
