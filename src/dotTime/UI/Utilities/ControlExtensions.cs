using System;
using System.Drawing;
using System.Windows.Forms;

namespace dotTime.UI.Utilities
{
    /// <summary>
    /// Lays out the labels, fields and buttons of the pages and dialogs.
    /// </summary>
    internal static class ControlExtensions
    {
        internal static Label AddLabel(this Control parent, string text, int x, int y, int width = 480, int height = 46)
        {
            var label = new Label { Text = text, Location = new Point(x, y), Size = new Size(width, height) };
            parent.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// A caption at the left and its text box beside it.
        /// </summary>
        internal static TextBox AddField(this Control parent, string caption, int y, int x = 18, int width = 300)
        {
            parent.AddLabel(caption, x, y + 3, 110, 20);
            var textBox = new TextBox { Location = new Point(x + 112, y), Width = width };
            parent.Controls.Add(textBox);
            return textBox;
        }

        internal static Button AddButton(this Control parent, string text, int x, int y, EventHandler click)
        {
            var button = new Button { Text = text, Location = new Point(x, y), Size = new Size(120, 23), UseVisualStyleBackColor = true };
            button.Click += click;
            parent.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Makes the form a fixed dialog with OK and Cancel at its foot; OK runs the handler, which
        /// sets DialogResult to close it.
        /// </summary>
        internal static void MakeDialog(this Form form, string title, int height, EventHandler ok)
        {
            form.Text = title;
            form.ClientSize = new Size(460, height);
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterParent;
            form.MaximizeBox = form.MinimizeBox = form.ShowInTaskbar = false;
            form.AcceptButton = form.AddButton("OK", 200, height - 35, ok);
            form.CancelButton = form.AddButton("Cancel", 330, height - 35, (sender, e) => form.DialogResult = DialogResult.Cancel);
        }
    }
}
