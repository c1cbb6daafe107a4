using System;
using System.Windows.Forms;

namespace Building.Util
{
    /// <summary>
    /// A TextBox that can go back to its last value, used for unsigned number input.
    /// </summary>
    public class TBox4Mask : System.Windows.Forms.TextBox
    {
        private string _oldText = string.Empty;
        private int _oldCaretPosition;

        /// <summary>
        /// Puts back the remembered text and moves the caret back by one, to undo a character just
        /// typed.
        /// </summary>
        public void SetOldText()
        {
            _oldCaretPosition = this.SelectionStart;
            // Setting Text raises OnTextChanged, which records this same text as the old value.
            this.Text = _oldText;

            if (_oldCaretPosition > 0)
            {
                this.SelectionStart = _oldCaretPosition - 1;
            }
        }
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // TextChanged is raised before the text is recorded, so a handler that rejects the
            // change and calls SetOldText still finds the previous text here.
            _oldText = this.Text;
        }

        public bool isValid()
        {
            uint tmp;
            // Empty text counts as valid. Otherwise the text must parse as a UInt32, so negative
            // numbers and values above 4294967295 fail.
            if ((this.Text.Length == 0) || (UInt32.TryParse(this.Text, out tmp))) return true;
            return false;
        }
    }
}
