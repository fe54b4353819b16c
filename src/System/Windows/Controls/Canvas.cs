/*
 * A Panel whose static helpers read and write an element's Left and Top directly, so
 * Canvas.SetLeft(e, 10) and e.Left = 10 have the same effect.
 */
namespace System.Windows.Controls
{
    public class Canvas : Panel
    {
        public static void SetLeft(UIElement element, float value)
        {
            element.Left = value;
        }

        public static void SetTop(UIElement element, float value)
        {
            element.Top = value;
        }

        public static float GetLeft(UIElement element)
        {
            return element.Left;
        }

        public static float GetTop(UIElement element)
        {
            return element.Top;
        }
    }
}
