/*
 * Defines a user control class whose constructor body contains no statements.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DungeonsofAzkallor.Controls
{
    public partial class TestControl : UserControl
    {
        public TestControl()
        {
        }
    }
}
