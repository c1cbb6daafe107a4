/*
 * A TextBox subclass that adds no behaviour; its constructor is empty.
 */
using System.Windows.Controls;

namespace obdaTix.UIs
{
    public class NumericTextBox : TextBox
    {
        public NumericTextBox()
        {
        }
    }
}
