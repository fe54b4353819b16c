/*
 * Declares Shape, which stretches both ways and carries Fill and Stretch, and Rectangle, which
 * adds corner radii and a Stroke brush.
 */
using System.Windows;
using System.Windows.Controls;

namespace System.Windows.Shapes
{
    public class Rectangle : Shape
    {
        /// <summary>
        /// Stroke is a field rather than a property, unlike Fill.
        /// </summary>
        public Brush Stroke;

        public Rectangle()
        {
        }

        public float RadiusX { get; set; }
        public float RadiusY { get; set; }
    }

    public class Shape : FrameworkElement
    {
        public Shape()
        {
            VerticalAlignment = VerticalAlignment.Stretch;
            HorizontalAlignment = HorizontalAlignment.Stretch;
        }

        public Brush Fill { get; set; }
        public Stretch Stretch { get; set; }
    }
}
