/*
 * Drives MessageBoxEx.Show with a Windows Forms timer that finds the open dialog, records its
 * button captions and clicks the button the case names. It checks both the returned result and
 * that the custom captions were used.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace App.Tests
{
    public class MessageBoxExTests
    {
        [Theory]
        [InlineData(true, DialogResult.Yes)]
        [InlineData(false, DialogResult.No)]
        public void ClickingACaptionedButtonReturnsItsResult(bool clickYes, DialogResult expected)
        {
            MessageBoxEx.YesText = "Install now";
            MessageBoxEx.NoText = "Later";
            string[] captions = null;
            // A Windows Forms timer ticks on the message loop that ShowDialog runs, so it can
            // reach the dialog while Show is blocked.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault();
                // Ticks that come before the dialog opens do nothing, and the next tick 200 ms
                // later tries again.
                if (form == null)
                {
                    return;
                }
                timer.Stop();
                Button[] buttons = Descendants(form).OfType<Button>().ToArray();
                captions = buttons.Select(button => button.Text).ToArray();
                buttons.First(button => button.Text == (clickYes ? "Install now" : "Later")).PerformClick();
            };
            timer.Start();

            DialogResult result = MessageBoxEx.Show("A newer version is ready.", "Update", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

            timer.Dispose();
            Assert.Equal(expected, result);
            Assert.Contains("Install now", captions);
            Assert.Contains("Later", captions);
        }

        /// <summary>
        /// Recursive, because the buttons sit in a FlowLayoutPanel inside a TableLayoutPanel inside
        /// the form.
        /// </summary>
        private static Control[] Descendants(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(Descendants(child))).ToArray();
        }
    }
}
