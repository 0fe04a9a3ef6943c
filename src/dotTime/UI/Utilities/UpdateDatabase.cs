/*
 * Runs the program's database script, read from the embedded resource UpdateDatabase.sql on each
 * press, after UseDatabase so that it runs in Settings.Database. UtilityPage.Run asks for the
 * login and reports the result.
 */
using System.IO;

namespace dotTime.UI.Utilities
{
    /// <summary>
    /// Runs the program's database script, which creates what is missing.
    /// </summary>
    public class UpdateDatabase : UtilityPage
    {
        public UpdateDatabase() : base("Update Database")
        {
            this.AddLabel("Updating creates the tables that this version of the program needs and the database " + Settings.Database + " lacks. Back the database up first.", 18, 70);
            this.AddButton("Update", 370, 130, (sender, e) => Run("Update Database", UseDatabase + Script));
        }

        private static string Script
        {
            get
            {
                using (var reader = new StreamReader(typeof(UpdateDatabase).Assembly.GetManifestResourceStream("UpdateDatabase.sql")))
                    return reader.ReadToEnd();
            }
        }
    }
}
