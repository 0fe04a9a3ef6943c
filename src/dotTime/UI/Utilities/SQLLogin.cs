/*
 * Collects how to log in, Windows or SQL Server authentication with a user ID and password,
 * starting from the stored settings. OK first opens an SMO.Security connection with the entered
 * values, only as a probe. When that throws, the error is shown and nothing is saved. Otherwise
 * the values go to Settings, are saved, and the current connection is reset, in that order.
 * Callers such as UtilityPage.Run then read the login from Settings, not from this dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using dotTime.DataLayer;

namespace dotTime.UI.Utilities
{
    /// <summary>
    /// Asks how to log in to the server. OK tries the server with it and, when the server takes
    /// it, stores it in the settings; else it says why and stays open.
    /// </summary>
    public class SQLLogin : Form
    {
        private readonly RadioButton rbWindows;
        private readonly RadioButton rbSQL;
        private readonly TextBox txtUserID;
        private readonly TextBox txtPassword;

        public SQLLogin()
        {
            this.AddLabel("Log in to server " + Connections.Server + " with:", 12, 12, 430, 20);
            // Both buttons take the same stored flag, so exactly one starts checked; as siblings
            // on this form they stay mutually exclusive.
            rbWindows = new RadioButton { Text = "Windows authentication", Location = new Point(30, 36), AutoSize = true, Checked = !Settings.SQLAuthentication };
            rbSQL = new RadioButton { Text = "SQL Server authentication", Location = new Point(30, 60), AutoSize = true, Checked = Settings.SQLAuthentication };
            Controls.Add(rbWindows);
            Controls.Add(rbSQL);
            txtUserID = this.AddField("User ID:", 90, 30);
            txtPassword = this.AddField("Password:", 120, 30);
            txtUserID.Text = Settings.UserID;
            txtPassword.Text = Settings.Password;
            txtPassword.UseSystemPasswordChar = true;
            this.MakeDialog("SQL Login", 195, btnOK_Click);
        }

        public DialogResult Login()
        {
            return ShowDialog();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // The connection is disposed at once because it only tests the login. Windows
                // authentication is passed as rbWindows.Checked, the inverse of the
                // SQLAuthentication flag saved below.
                new SMO.Security(Connections.Application, Connections.Server, rbWindows.Checked, txtUserID.Text, txtPassword.Text, string.Empty).Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "The server " + Connections.Server + " did not take this login:\r\n\r\n" + ex.Message, "SQL Login", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }
            Settings.SQLAuthentication = rbSQL.Checked;
            Settings.UserID = txtUserID.Text;
            Settings.Password = txtPassword.Text;
            Settings.Save();
            // Resetting after the save keeps a connection built from the old login from being
            // reused.
            Connections.ResetCurrentConnection();
            // Setting DialogResult closes the modal form and makes Login return OK; the error path
            // returns before this line.
            DialogResult = DialogResult.OK;
        }
    }
}
