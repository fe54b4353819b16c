/*
 * Abstract base for buttons that holds click and command settings. Only this assembly can set the
 * focus and hover flags; IsPressed can also be set by subclasses.
 */
namespace System.Windows.Controls
{
    public abstract class ButtonBase : ContentControl
    {
        protected ButtonBase ()
        {
        }

        public ClickMode ClickMode { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }
        public bool IsFocused { get; internal set; }
        public bool IsMouseOver { get; internal set; }
        public bool IsPressed { get; protected internal set; }
    }
}
