/*
 * A user control for the editor. It takes key presses, left and right mouse buttons and mouse
 * movement through public handlers, and takes a per-frame UpdateVisuals call through
 * IUpdateVisuals. As shown, none of these handlers keeps state or reads its argument.
 */
namespace DarkQuestSilverlight.Controls
{
    public partial class EditorControl : System.Windows.Controls.UserControl, IUpdateVisuals
    {
        public EditorControl()
        {
        }

        public void OnAppKeyDown(System.Windows.Controls.Key key)
        {
        }

        public void OnAppKeyUp(System.Windows.Controls.Key key)
        {
        }

        public void OnLeftButtonDown(System.Windows.Controls.MouseButtonEventArgs e)
        {
        }

        public void OnLeftButtonUp(System.Windows.Controls.MouseButtonEventArgs e)
        {
        }

        public void OnMouseMove(System.Windows.Controls.MouseButtonEventArgs e)
        {
        }

        public void OnRightButtonDown(System.Windows.Controls.MouseButtonEventArgs e)
        {
        }

        public void OnRightButtonUp(System.Windows.Controls.MouseButtonEventArgs e)
        {
        }

        public void UpdateVisuals(float elapsed_time, float elapsed_time_start)
        {
        }
    }
}
