/*
 * Builds a Windows Forms Yes/No dialog in code so that its buttons can show the captions held in
 * YesText and NoText. Show lays out an optional system icon and the text in a two-column table,
 * with both buttons in a row beneath them, and turns any way of closing the dialog other than Yes
 * into No.
 */
using System.Drawing;
using System.Windows.Forms;

namespace App
{
    /// <summary>
    /// A message box whose Yes and No buttons take the captions in YesText and NoText.
    /// </summary>
    public static class MessageBoxEx
    {
        /// <summary>
        /// These are static and shared by every later call to Show, so a change stays in force for
        /// the rest of the process, including across tests.
        /// </summary>
        public static string YesText = "예";
        public static string NoText = "아니요";

        /// <summary>
        /// Shows the text with Yes and No buttons (the only set there is); closing it is No.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            using (Form form = new Form())
            {
                form.Text = caption;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.AutoSize = true;
                form.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                // Column 0 holds the icon and column 1 the text on row 0, and row 1 holds the
                // buttons.
                TableLayoutPanel table = new TableLayoutPanel { AutoSize = true, ColumnCount = 2, Padding = new Padding(12) };
                Icon systemIcon = GetSystemIcon(icon);
                // Icon kinds with no mapped system icon, such as None, give null, which leaves
                // column 0 empty.
                if (systemIcon != null)
                {
                    table.Controls.Add(new PictureBox { Image = systemIcon.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize }, 0, 0);
                }
                // A MaximumSize of 400 by 0 wraps long text at 400 pixels and leaves the height
                // free to grow.
                table.Controls.Add(new Label { Text = text, AutoSize = true, MaximumSize = new Size(400, 0), Margin = new Padding(12, 8, 0, 12) }, 1, 0);
                // With right-to-left flow the first control added sits rightmost, so No ends up on
                // the right and Yes to its left.
                FlowLayoutPanel buttonPanel = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
                Button noButton = new Button { Text = NoText, DialogResult = DialogResult.No };
                Button yesButton = new Button { Text = YesText, DialogResult = DialogResult.Yes };
                buttonPanel.Controls.Add(noButton);
                buttonPanel.Controls.Add(yesButton);
                table.Controls.Add(buttonPanel, 0, 1);
                // Spanning both columns keeps the button row under the text rather than under the
                // icon column.
                table.SetColumnSpan(buttonPanel, 2);
                form.Controls.Add(table);
                // Enter presses Yes and Escape presses No.
                form.AcceptButton = yesButton;
                form.CancelButton = noButton;
                // The title-bar close box gives Cancel, which is folded into No here, so only Yes
                // or No comes back.
                return form.ShowDialog() == DialogResult.Yes ? DialogResult.Yes : DialogResult.No;
            }
        }

        /// <summary>
        /// Hand, Stop, Exclamation and Asterisk share enum values with Error, Warning and
        /// Information, so they map to the same icons.
        /// </summary>
        private static Icon GetSystemIcon(MessageBoxIcon icon)
        {
            switch (icon)
            {
                case MessageBoxIcon.Question:
                    return SystemIcons.Question;
                case MessageBoxIcon.Warning:
                    return SystemIcons.Warning;
                case MessageBoxIcon.Error:
                    return SystemIcons.Error;
                case MessageBoxIcon.Information:
                    return SystemIcons.Information;
                default:
                    return null;
            }
        }
    }
}
