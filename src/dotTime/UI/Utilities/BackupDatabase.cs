/*
 * A page that backs the configured database up to a file. The default file is the database name
 * plus .bak in the common data folder. The file path is passed as a parameter rather than written
 * into the SQL text, and the database name goes through Miscellaneous.QuoteName.
 */
using System.IO;
using System.Windows.Forms;
using dotTime.DataLayer;

namespace dotTime.UI.Utilities
{
    /// <summary>
    /// Backs the database up to a file; an argument ending in "backup" is the file.
    /// </summary>
    public class BackupDatabase : UtilityPage, IUtilities
    {
        private readonly Label lblMessage;
        private readonly TextBox txtFile;

        public BackupDatabase(bool showMessage) : base("Backup Database")
        {
            lblMessage = this.AddLabel(string.Empty, 18, 70, 480, 60);
            txtFile = this.AddField("Backup file:", 140, 18, 360);
            txtFile.Text = Path.Combine(ApplicationSettings.CommonPath, Settings.Database + ".bak");
            // WITH INIT overwrites any backup sets already in the file instead of appending to
            // them.
            this.AddButton("Backup", 370, 180, (sender, e) => Run("Backup Database", "BACKUP DATABASE " + Miscellaneous.QuoteName(Settings.Database) + " TO DISK = @file WITH INIT", "@file", txtFile.Text));
            if (showMessage)
                SetBackupMessage();
        }

        public string Parameters
        {
            set
            {
                txtFile.Text = value;
                SetBackupMessage();
            }
        }

        public void SetBackupMessage()
        {
            lblMessage.Text = "The database " + Settings.Database + " on server " + Connections.Server + " will be backed up to " + txtFile.Text + ".";
        }
    }
}
