/*
 * Delegate signature for mouse wheel handlers: the sender and the wheel event arguments.
 */
namespace System.Windows.Controls
{
    public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);
}
