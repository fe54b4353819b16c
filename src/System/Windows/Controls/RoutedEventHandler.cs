/*
 * Delegate signature for routed event handlers: the sender and the routed event arguments.
 */
namespace System.Windows.Controls
{
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
}
