/*
 * Base control carrying font, colour, border and tab settings. Nothing in it lays out or draws,
 * and Focus always returns false without changing focus.
 */
using System.Windows;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public Brush Background { get; set; }
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        protected object DefaultStyleKey { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontStretch FontStretch { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontWeight FontWeight { get; set; }
        public Brush Foreground { get; set; }
        public HorizontalAlignment HorizontalContentAlignment { get; set; }
        /// <summary>
        /// IsEnabled starts false, because no constructor in the chain sets it.
        /// UIElement.IsDisabled is a separate flag.
        /// </summary>
        public bool IsEnabled { get; set; }
        public bool IsTabStop { get; set; }
        public Thickness Padding { get; set; }
        public int TabIndex { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }

        public bool Focus()
        {
            return false;
        }
    }
}
