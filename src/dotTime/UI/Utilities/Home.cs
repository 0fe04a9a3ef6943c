/*
 * The start page, titled with the application name. Each time it loads, it tests the database
 * connection and shows a red warning if the test fails.
 */
using System.Drawing;
using dotTime.DataLayer;

namespace dotTime.UI.Utilities
{
    public class Home : UtilityPage
    {
        private readonly System.Windows.Forms.Label lblWarning;

        public Home() : base(Connections.Application + " Utilities")
        {
            this.AddLabel("Choose a task from the menu at the left to look after the database. Back up the database before you change it.", 18, 70);
            lblWarning = this.AddLabel(string.Empty, 18, 130, 480, 60);
            lblWarning.ForeColor = Color.Red;
            Load += (sender, e) => SetWarning();
        }

        /// <summary>
        /// Warns when the database can't be reached.
        /// </summary>
        public void SetWarning()
        {
            // The test can wait up to 10 seconds, and it runs from the Load event, so the page
            // waits for it.
            lblWarning.Text = Connections.ValidConnection(10) ? string.Empty : "The database " + Settings.Database + " on server " + Connections.Server + " can not be reached. Check the Database Settings.";
        }
    }
}
