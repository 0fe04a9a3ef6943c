/*
 * Runs a script file in the program's database. The file named in the box, which Parameters can
 * fill from the command line, is read whole and prefixed with UseDatabase so that its batches run
 * in Settings.Database. The text then goes to UtilityPage.Run, which asks for the SQL login and
 * reports success or the error.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace dotTime.UI.Utilities
{
    /// <summary>
    /// Runs a script file (.dss as argument) in the database.
    /// </summary>
    public class SQLScript : UtilityPage, IUtilities
    {
        private readonly TextBox txtFile;

        public SQLScript() : base("Run SQL Script")
        {
            this.AddLabel("The script runs in the database " + Settings.Database + "; lines that hold only GO end its batches.", 18, 70);
            txtFile = this.AddField("Script file:", 140, 18, 360);
            this.AddButton("Run", 370, 180, btnRun_Click);
        }

        public string Parameters
        {
            set => txtFile.Text = value;
        }

        private void btnRun_Click(object sender, EventArgs e)
        {
            if (File.Exists(txtFile.Text))
                Run("Run SQL Script", UseDatabase + File.ReadAllText(txtFile.Text));
            else
                MessageBox.Show(ParentForm, "The script file " + txtFile.Text + " can not be found.", "Run SQL Script", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }
}
