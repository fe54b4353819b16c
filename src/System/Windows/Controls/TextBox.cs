/*
 * A Control that holds its text as a plain public field.
 */
namespace System.Windows.Controls
{
    public class TextBox : Control
    {
        public string Text;
    }
}
