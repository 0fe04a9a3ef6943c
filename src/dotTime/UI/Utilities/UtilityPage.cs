using System;
using System.Drawing;
using System.Windows.Forms;
using dotTime.DataLayer;
using dotTime.Logging;

namespace dotTime.UI.Utilities
{
    /// <summary>
    /// A page of the Utilities window: its title, and the database actions of the pages, each
    /// behind the SQL login.
    /// </summary>
    public class UtilityPage : UserControl
    {
        protected UtilityPage(string title)
        {
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            Size = new Size(523, 481);
            Controls.Add(new Label { AutoSize = true, Font = new Font("Segoe UI", 12F), ForeColor = SystemColors.MenuHighlight, Location = new Point(64, 21), Text = title });
        }

        /// <summary>
        /// "USE [database]" and GO, for a script that runs in the program's database.
        /// </summary>
        protected static string UseDatabase => "USE " + Miscellaneous.QuoteName(Settings.Database) + "\r\nGO\r\n";

        /// <summary>
        /// Asks for the SQL login, runs the SQL on the server with the values given as name,
        /// value pairs, and says whether it worked.
        /// </summary>
        protected void Run(string caption, string sql, params object[] parameters)
        {
            using (var dialog = new SQLLogin())
            {
                if (dialog.Login() != DialogResult.OK)
                    return;
            }
            try
            {
                Cursor = Cursors.WaitCursor;
                using (var security = new SMO.Security(Connections.Application, Connections.Server, !Settings.SQLAuthentication, Settings.UserID, Settings.Password, string.Empty))
                {
                    for (var i = 0; i < parameters.Length; i += 2)
                        security.Parameters[(string)parameters[i]] = parameters[i + 1];
                    security.Status += (sender, e) => Log.Verbose(e.Description);
                    security.Execute(sql);
                }
                MessageBox.Show(ParentForm, caption + " has completed successfully.", caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
                MessageBox.Show(ParentForm, "There was an error: " + caption + "\r\n\r\n" + ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }
    }
}
