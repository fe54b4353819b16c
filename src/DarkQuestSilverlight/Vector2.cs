/*
 * Holds a float pair and offers parsing from text, invariant-culture text output, distance,
 * addition and scaling.
 */
using System;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// Point or offset with float X and Y, in cells or in pixels depending on its use.
    /// </summary>
    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        /// <summary>
        /// Accepts "3,4", "3 4" or "3, 4", like GridCell. Null gives (0,0).
        /// </summary>
        public Vector2(string fromString)
        {
            // Both fields start at 0, so a null string gives (0,0).
            X = Y = 0;
            if (fromString != null)
            {
                // Splitting on commas and spaces and dropping empty entries makes "3, 4" give two
                // parts. Text with fewer than two numbers makes the indexing below throw, and any
                // numbers after the second are ignored.
                var pairValues = fromString.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                X = AppHelpers.ParseCultureFloat(pairValues[0]);
                Y = AppHelpers.ParseCultureFloat(pairValues[1]);
            }
        }

        public override string ToString()
        {
            // Invariant culture always writes a dot for decimals, e.g. (1.5, 2) gives "1.5,2".
            return X.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + Y.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static float Distance(Vector2 value1, Vector2 value2)
        {
            float x = value1.X - value2.X;
            float y = value1.Y - value2.Y;
            // For example, the distance from (0,0) to (3,4) is sqrt(9+16) = 5.
            return (float)Math.Sqrt(x * x + y * y);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2 operator *(Vector2 a, float scale)
        {
            return new Vector2(a.X * scale, a.Y * scale);
        }
    }
}
