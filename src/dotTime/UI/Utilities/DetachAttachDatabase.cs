/*
 * A page with two actions: detach the configured database from its server, or attach an .mdf file
 * under a typed name. Both pass the names to Run as parameters of system stored procedures instead
 * of placing them in the SQL text.
 */
using System.Windows.Forms;

namespace dotTime.UI.Utilities
{
    /// <summary>
    /// Detaches the database from the server, or attaches a database file under a name.
    /// </summary>
    public class DetachAttachDatabase : UtilityPage
    {
        private readonly TextBox txtFile;
        private readonly TextBox txtName;

        public DetachAttachDatabase() : base("Attach Database")
        {
            this.AddLabel("Detach the database " + Settings.Database + " from its server:", 18, 70, 340, 20);
            // Detach takes the saved database name, not a field, so it acts on the database that
            // Settings.xml names.
            this.AddButton("Detach", 370, 66, (sender, e) => Run("Detach Database", "EXEC sp_detach_db @dbname = @name", "@name", Settings.Database));
            this.AddLabel("Attach a database file (.mdf) to the server under a name:", 18, 130, 480, 20);
            txtFile = this.AddField("Database file:", 160, 18, 360);
            txtName = this.AddField("Database name:", 190);
            this.AddButton("Attach", 370, 230, (sender, e) => Run("Attach Database", "EXEC sp_attach_db @dbname = @name, @filename1 = @file", "@name", txtName.Text, "@file", txtFile.Text));
        }
    }
}
