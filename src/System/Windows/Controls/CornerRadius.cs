/*
 * Per-corner radii: either one value for all four corners, or four values given clockwise from
 * top-left.
 */
namespace System.Windows.Controls
{
    public struct CornerRadius
    {
        public float BottomLeft;
        public float BottomRight;
        public float TopLeft;
        public float TopRight;

        public CornerRadius (float uniformRadius)
        {
            BottomLeft = uniformRadius;
            BottomRight = uniformRadius;
            TopLeft = uniformRadius;
            TopRight = uniformRadius;
        }

        /// <summary>
        /// The argument order (topLeft, topRight, bottomRight, bottomLeft) differs from the field
        /// order. Callers must pass corners clockwise, not in the order the fields are declared.
        /// </summary>
        public CornerRadius(
            float topLeft,
            float topRight,
            float bottomRight,
            float bottomLeft)
        {
            BottomLeft = bottomLeft;
            BottomRight = bottomRight;
            TopLeft = topLeft;
            TopRight = topRight;
        }
    }
}
