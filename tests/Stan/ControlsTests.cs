/*
 * xUnit checks of two Stan controls. One is a masked text box that rejects non-numeric text when a
 * handler restores the old text. The other is a message box form placed by slot over its parent
 * form.
 */
using System.Drawing;
using System.Windows.Forms;
using Building.Util;
using global::Stan.Controls;
using Xunit;

namespace Tests.Stan
{
    public class ControlsTests
    {
        [Fact]
        public void MaskBoxRefusesWhatIsNotANumber()
        {
            var box = new TBox4Mask();
            // The box is not shown undoing input itself; this handler calls SetOldText on invalid
            // text. So "12a" and "-5" fall back to "12", while empty text counts as valid.
            box.TextChanged += (s, e) => { if (!box.isValid()) box.SetOldText(); };
            box.Text = "12";
            Assert.True(box.isValid());
            box.Text = "12a";
            Assert.Equal("12", box.Text);
            box.Text = "-5";
            Assert.Equal("12", box.Text);
            box.Text = "";
            Assert.True(box.isValid());
        }

        [Fact]
        public void MessageBoxFormIsShownInItsSlot()
        {
            var parent = new Form { Location = new Point(100, 50), Size = new Size(800, 600) };
            var box = new MessageBoxForm("Кадр потерян", "obdaTix", parent, 2);
            box.Show();
            // With the parent at (100, 50), slot 2 gives a top of twice the form height plus 100.
            Assert.Equal(box.Height * 2 + 100, box.Top);
            box.SetLocation(0);
            // Slot 0 centres the form across the 800-wide parent, with left = 100 + (800 - width)
            // / 2 and top = 100.
            Assert.Equal(new Point(100 + (800 - box.Width) / 2, 100), box.Location);
            box.Close();
        }
    }
}
