/*
 * A colour whose channels are stored as floats on a 0–255 scale. It is built from bytes or from a
 * hex string, and converts to a Unity colour by dividing each channel by 255.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace System.Windows.Controls
{
    public struct Color
    {
        public float R;
        public float G;
        public float B;
        public float A;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color()
                       {
                           A = a,
                           R = r,
                           G = g,
                           B = b,
                       };
        }

        public static Color FromHexString(string hexString)
        {
            if (hexString.StartsWith ("#"))
            {
                hexString = hexString.Remove(0, 1);
            }

            // Parsing happens before the length check. Non-hex text therefore throws a
            // FormatException, and a long enough string can overflow uint before the
            // InvalidOperationException branch is reached.
            uint colorValue = uint.Parse (
                hexString,
                NumberStyles.HexNumber,
                CultureInfo.InvariantCulture);

            // Alpha starts at 255, so six-digit input comes out opaque: "#FF8000" gives R 255, G
            // 128, B 0, A 255. Each byte cast keeps only the low eight bits of its shifted value.
            var color = Color.FromArgb (255, 255, 255, 255);

            if (hexString.Length == 8)
            {
                color.A = (byte) (colorValue >> 24);
                color.R = (byte) (colorValue >> 16);
                color.G = (byte) (colorValue >> 8);
                color.B = (byte) colorValue;
            } else if (hexString.Length == 6)
            {
                color.R = (byte) (colorValue >> 16);
                color.G = (byte) (colorValue >> 8);
                color.B = (byte) colorValue;
            } else
            {
                throw new InvalidOperationException (
                    "Invald hex representation of an ARGB or RGB color value.");
            }
            return color;
        }

        public static UnityEngine.Color ToUnityColor(Color color)
        {
            return new UnityEngine.Color(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
        }
    }
}
