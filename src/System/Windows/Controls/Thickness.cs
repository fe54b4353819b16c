/*
 * Edge sizes for margins, padding and borders. It has a uniform constructor, a
 * left-top-right-bottom constructor, and scaling by a factor.
 */
namespace System.Windows.Controls
{
    public struct Thickness
    {
        public float Bottom;
        public float Left;
        public float Right;
        public float Top;

        public Thickness (float uniformLength)
        {
            Bottom = uniformLength;
            Left = uniformLength;
            Right = uniformLength;
            Top = uniformLength;
        }

        public Thickness (float left, float top, float right, float bottom)
        {
            Bottom = bottom;
            Left = left;
            Right = right;
            Top = top;
        }

        /// <summary>
        /// The struct arrives as a copy, so the caller's value never changes: new Thickness(2) *
        /// 1.5f gives 3 on every side and leaves the original at 2.
        /// </summary>
        public static Thickness operator *(Thickness thickness, float factor)
        {
            thickness.Bottom *= factor;
            thickness.Left *= factor;
            thickness.Right *= factor;
            thickness.Top *= factor;
            return thickness;
        }
    }
}
