/*
 * Shadow parameters as an Effect. TextBlock treats any non-null Effect as shadowed without reading
 * these values.
 */
using System.Windows.Controls;

namespace System.Windows.Media.Effects 
{
    public sealed class DropShadowEffect : Effect 
    {
        public DropShadowEffect()
        {
        }

        public double BlurRadius { get; set; }
        public Color Color { get; set; }
        public double Direction { get; set; }
        public double Opacity { get; set; }
        public double ShadowDepth { get; set; }
    }
}
