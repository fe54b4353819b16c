using System.Windows.Controls;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// A page of MainPage.MasterGrid: it receives the forwarded keys, mouse buttons and the
    /// per-frame update while it is visible.
    /// </summary>
    public interface IUpdateVisuals
    {
        void OnAppKeyDown(Key key);
        void OnAppKeyUp(Key key);
        void OnLeftButtonDown(MouseButtonEventArgs e);
        void OnLeftButtonUp(MouseButtonEventArgs e);
        void OnMouseMove(MouseButtonEventArgs e);
        void OnRightButtonDown(MouseButtonEventArgs e);
        void OnRightButtonUp(MouseButtonEventArgs e);
        void UpdateVisuals(float timeElapsed, float timeElapsedStart);
    }
}
