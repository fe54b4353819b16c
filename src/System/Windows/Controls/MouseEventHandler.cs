/*
 * Delegate signature for mouse event handlers: the sender and the mouse event arguments.
 */
namespace System.Windows.Controls
{
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
}
