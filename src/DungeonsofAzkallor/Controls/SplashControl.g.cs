using System;
using System.Windows;
using System.Windows.Controls;

namespace DungeonsofAzkallor.Controls
{
    /// <summary>
    /// The half of SplashControl that the XAML build would generate: one field per x:Name in SplashControl.xaml.
    /// </summary>
    public partial class SplashControl
    {
        internal Grid LayoutRoot;
        internal Grid OldTitle;
        internal TextBlock AdventureTitle3;
        internal TextBlock AdventureTitle4;
        internal TextBlock AdventureTitle4_Copy;
        internal TextBlock AdventureTitle2_Copy1;

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new Uri("/DungeonsofAzkallor;component/Controls/SplashControl.xaml", UriKind.Relative));
            LayoutRoot = (Grid)FindName("LayoutRoot");
            OldTitle = (Grid)FindName("OldTitle");
            AdventureTitle3 = (TextBlock)FindName("AdventureTitle3");
            AdventureTitle4 = (TextBlock)FindName("AdventureTitle4");
            AdventureTitle4_Copy = (TextBlock)FindName("AdventureTitle4_Copy");
            AdventureTitle2_Copy1 = (TextBlock)FindName("AdventureTitle2_Copy1");
        }
    }
}
