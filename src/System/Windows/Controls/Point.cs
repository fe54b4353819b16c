/*
 * A pair of float coordinates, as returned by MouseEventArgs.GetPosition.
 */
namespace System.Windows.Controls
{
    public struct Point
    {
        public float X;
        public float Y;
        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }
    }
}
