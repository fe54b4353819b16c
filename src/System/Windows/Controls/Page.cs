/*
 * A UserControl subtype with no added members.
 */
namespace System.Windows.Controls
{
    public class Page : UserControl
    {

    }
}
