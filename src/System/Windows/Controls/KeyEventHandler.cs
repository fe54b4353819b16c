/*
 * Delegate signature for key event handlers: the sender and the key event arguments.
 */
namespace System.Windows.Controls
{
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
}
