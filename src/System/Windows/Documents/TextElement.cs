/*
 * Declares the abstract TextElement base and the abstract Inline. TextElement holds text pointers,
 * font settings, a foreground and a name; Inline adds decorations. FrameworkElement.FindName does
 * not search these names, since it only looks at UIElement names.
 */
using System.Windows.Controls;

namespace System.Windows.Documents
{
    public abstract class TextElement
    {
        protected TextElement ()
        {
        }

        public TextPointer ContentEnd { get; set; }
        public TextPointer ContentStart { get; set; }
        public TextPointer ElementEnd { get; set; }
        public TextPointer ElementStart { get; set; }
        public string FontFamily { get; set; }
        public float FontSize { get; set; }
        public FontStretch FontStretch { get; set; }
        public FontStyle FontStyle { get; set; }
        public FontWeight FontWeight { get; set; }
        public Brush Foreground { get; set; }
        public string Name { get; set; }
    }
}

namespace System.Windows.Documents
{
    public abstract class Inline : TextElement
    {
        protected Inline ()
        {
        }

        /// <summary>
        /// This list is separate from TextBlock.TextDecorations, and TextBlock's underline test
        /// does not read it.
        /// </summary>
        public System.Collections.Generic.List<object> TextDecorations { get; set; }
    }
}
