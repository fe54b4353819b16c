/*
 * An element that holds its content as a list of Block objects, such as Paragraph.
 */
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public class RichTextBox : FrameworkElement
    {
        public List<Block> Blocks = new List<Block>();
    }
}
