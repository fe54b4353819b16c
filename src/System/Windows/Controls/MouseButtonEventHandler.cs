/*
 * Delegate signature for mouse button handlers: the sender and the button event arguments.
 */
namespace System.Windows.Controls
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}
