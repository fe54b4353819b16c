/*
 * A concrete button type that adds nothing to ButtonBase.
 */
namespace System.Windows.Controls
{
    public class Button : ButtonBase
    {
        public Button ()
        {
        }
    }
}
