/*
 * Value type that holds a texture rectangle as start X and Y plus end X and Y; the constructor
 * assigns them in that order.
 */
using System.Windows;
using System.Windows.Controls;

namespace DarkQuestSilverlight.Controls
{
    public struct TextureCoordinate
    {
        public float X;
        public float Y;
        public float EndX;
        public float EndY;

        public TextureCoordinate(float x, float y, float xEnd, float yEnd)
        {
            X = x;
            Y = y;
            EndX = xEnd;
            EndY = yEnd;
        }
    }
}
