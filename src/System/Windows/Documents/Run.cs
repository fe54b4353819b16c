/*
 * An inline that carries a text string; TextBlock wraps each non-empty Run's Text in list order.
 */
using System.Windows.Controls;

namespace System.Windows.Documents
{
    public sealed class Run : Inline
    {
        public Run()
        {
        }

        public FlowDirection FlowDirection { get; set; }
        public string Text { get; set; }
    }
}
