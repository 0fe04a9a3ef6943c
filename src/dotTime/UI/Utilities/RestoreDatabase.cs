/*
 * Restores the program's database from a backup file named in the page's text box, which a
 * command-line argument can fill through Parameters. Restore asks for Yes first and then hands the
 * statement to UtilityPage.Run, which asks for the SQL login and then runs it. The backup path
 * goes in as the @file parameter rather than into the SQL text. "Back up first" only raises
 * ShowBackupScreen for whatever listens.
 */
using System;
using System.Windows.Forms;
using dotTime.DataLayer;

namespace dotTime.UI.Utilities
{
    /// <summary>
    /// Replaces the database with a backup; a .bak or .dtb argument is the backup.
    /// </summary>
    public class RestoreDatabase : UtilityPage, IUtilities
    {
        private readonly TextBox txtFile;

        public RestoreDatabase() : base("Restore Database")
        {
            this.AddLabel("Restoring replaces the database " + Settings.Database + " on server " + Connections.Server + " with the backup. What was changed since the backup is lost: back the database up first.", 18, 70, 480, 60);
            txtFile = this.AddField("Backup file:", 140, 18, 360);
            this.AddButton("Back up first", 240, 180, (sender, e) => ShowBackupScreen?.Invoke(this, EventArgs.Empty));
            this.AddButton("Restore", 370, 180, btnRestore_Click);
        }

        public event EventHandler ShowBackupScreen;

        public string Parameters
        {
            set => txtFile.Text = value;
        }

        private void btnRestore_Click(object sender, EventArgs e)
        {
            // Any answer but Yes does nothing. The path is not checked here, so a missing file
            // shows up only as the error message that Run reports.
            if (MessageBox.Show(ParentForm, "This will replace the database " + Settings.Database + " on server " + Connections.Server + " with " + txtFile.Text + ".\r\n\r\nAre you sure you want to restore it?", "Restore Database", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                Run("Restore Database", "RESTORE DATABASE " + Miscellaneous.QuoteName(Settings.Database) + " FROM DISK = @file WITH REPLACE", "@file", txtFile.Text);
        }
    }
}
