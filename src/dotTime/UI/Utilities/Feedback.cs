/*
 * A modal dialog with a free-text box. Send writes one log line with the product, application,
 * version and text, then closes; Cancel closes without writing. Report creates the dialog, shows
 * it and disposes of it.
 */
using System.Drawing;
using System.Windows.Forms;
using dotTime.Logging;

namespace dotTime.UI.Utilities
{
    /// <summary>
    /// Takes the user's feedback; Send writes it, with the product and version, to the log.
    /// </summary>
    public class Feedback : Form
    {
        private readonly TextBox txtFeedback;

        private Feedback(Icon icon, string product, string application, string version)
        {
            Icon = icon;
            this.AddLabel("Tell us what you think of " + application + ":", 12, 12, 430, 20);
            txtFeedback = new TextBox { Multiline = true, Location = new Point(12, 36), Size = new Size(436, 180) };
            Controls.Add(txtFeedback);
            this.MakeDialog("Send Feedback", 265, (sender, e) =>
            {
                // Log.Write flushes at once, so the feedback reaches the log file before the
                // dialog closes.
                Log.Write(string.Format("Feedback on {0} ({1}) {2}: {3}", product, application, version, txtFeedback.Text));
                DialogResult = DialogResult.OK;
            });
            ((Button)AcceptButton).Text = "Send";
        }

        public static void Report(Icon icon, string product, string application, string version)
        {
            // ShowDialog blocks until Send or Cancel sets DialogResult, and the using block then
            // releases the form.
            using (var dialog = new Feedback(icon, product, application, version))
                dialog.ShowDialog();
        }
    }
}
