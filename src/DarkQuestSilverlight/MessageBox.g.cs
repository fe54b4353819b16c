using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace DarkQuestSilverlight
{
    /// <summary>
    /// The half of MessageBox that the XAML build would generate: one field per x:Name in MessageBox.xaml.
    /// </summary>
    public partial class MessageBox
    {
        internal Grid LayoutRoot;
        internal StackPanel MenuPanel;
        internal TextBlock TitleText;
        internal TextBlock InfoText;
        internal StackPanel ButtonsPanel;
        internal TextBlock Button1;
        internal TextBlock Button2;

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/DarkQuestSilverlight;component/MessageBox.xaml", UriKind.Relative));
            LayoutRoot = (Grid)FindName("LayoutRoot");
            MenuPanel = (StackPanel)FindName("MenuPanel");
            TitleText = (TextBlock)FindName("TitleText");
            InfoText = (TextBlock)FindName("InfoText");
            ButtonsPanel = (StackPanel)FindName("ButtonsPanel");
            Button1 = (TextBlock)FindName("Button1");
            Button2 = (TextBlock)FindName("Button2");
        }
    }
}
