/*
 * A Control that holds its items as objects, plus a selected position.
 */
using System.Collections.Generic;

namespace System.Windows.Controls
{
    public class ListBox : Control
    {
        public int SelectedIndex;
        public List<object> Items = new List<object>();
    }
}
