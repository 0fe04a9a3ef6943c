/*
 * A page that edits the five connection settings, starting from the saved values. Parameters loads
 * the same elements from another XML file into the fields without saving them. A file that fails
 * to load shows a message instead. Save writes the fields and the file, then clears the cached
 * connection string so the next use rebuilds it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Linq;
using dotTime.DataLayer;

namespace dotTime.UI.Utilities
{
    /// <summary>
    /// The connection settings; a .dcs file given as argument fills the fields, unsaved.
    /// </summary>
    public class Connection : UtilityPage, IUtilities
    {
        private readonly TextBox txtServer;
        private readonly TextBox txtDatabase;
        private readonly CheckBox chkSQLAuthentication;
        private readonly TextBox txtUserID;
        private readonly TextBox txtPassword;

        public Connection() : base("Database Settings")
        {
            txtServer = this.AddField("Server:", 80);
            txtDatabase = this.AddField("Database:", 110);
            chkSQLAuthentication = new CheckBox { Text = "SQL Server authentication", Location = new Point(130, 142), AutoSize = true };
            Controls.Add(chkSQLAuthentication);
            txtUserID = this.AddField("User ID:", 170);
            txtPassword = this.AddField("Password:", 200);
            txtPassword.UseSystemPasswordChar = true;
            // User ID and password apply only to SQL Server authentication, so they are enabled
            // only while the box is checked.
            chkSQLAuthentication.CheckedChanged += (sender, e) => txtUserID.Enabled = txtPassword.Enabled = chkSQLAuthentication.Checked;
            this.AddButton("Save", 310, 240, btnSave_Click);
            Fill(Settings.Server, Settings.Database, Settings.SQLAuthentication, Settings.UserID, Settings.Password);
        }

        /// <summary>
        /// This is built from the fields, not the saved settings, so unsaved values can be tested.
        /// A checked box means SQL authentication, which is why the argument for integrated
        /// security is negated.
        /// </summary>
        public string ConnectionString => Connections.Build(txtServer.Text, txtDatabase.Text, !chkSQLAuthentication.Checked, txtUserID.Text, txtPassword.Text, Connections.ConnectionApp);

        /// <summary>
        /// True when any field differs from its saved value. A changed password on its own is
        /// enough.
        /// </summary>
        public bool CanSave => txtServer.Text != Settings.Server || txtDatabase.Text != Settings.Database || chkSQLAuthentication.Checked != Settings.SQLAuthentication
            || txtUserID.Text != Settings.UserID || txtPassword.Text != Settings.Password;

        public string Parameters
        {
            set
            {
                try
                {
                    var xml = XElement.Load(value);
                    // The string casts give null for a missing element, but the bool cast throws,
                    // which ends in the catch.
                    Fill((string)xml.Element("Server"), (string)xml.Element("Database"), (bool)xml.Element("SQLAuthentication"), (string)xml.Element("UserID"), (string)xml.Element("Password"));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ParentForm, "The settings file " + value + " can not be read.\r\n\r\n" + ex.Message, "Database Settings", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
        }

        public void Save()
        {
            Settings.Server = txtServer.Text;
            Settings.Database = txtDatabase.Text;
            Settings.SQLAuthentication = chkSQLAuthentication.Checked;
            Settings.UserID = txtUserID.Text;
            Settings.Password = txtPassword.Text;
            Settings.Save();
            Connections.ResetCurrentConnection();
        }

        private void Fill(string server, string database, bool sqlAuthentication, string userID, string password)
        {
            txtServer.Text = server;
            txtDatabase.Text = database;
            chkSQLAuthentication.Checked = sqlAuthentication;
            // This is set directly as well because CheckedChanged doesn't fire when the value
            // doesn't change, as with false on a new page.
            txtUserID.Enabled = txtPassword.Enabled = sqlAuthentication;
            txtUserID.Text = userID;
            txtPassword.Text = password;
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            Save();
            MessageBox.Show(ParentForm, "The database settings have been saved.", "Database Settings", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
