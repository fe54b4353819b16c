using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DungeonsofAzkallor.Controls
{
    public partial class SplashControl : UserControl
    {
        /// <summary>
        /// Loads SplashControl.xaml into the control.
        /// </summary>
        public SplashControl()
        {
            InitializeComponent();
        }
    }
}
