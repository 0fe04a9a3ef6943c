/*
 * Drives the utility window's pages through the test harness and checks their effects: saved
 * connection settings, pages opened from a file argument, and backup, restore, update, script and
 * detach/attach runs against a throwaway server. Each test first calls Harness.NewServer, then
 * opens the window with Harness.Start, optionally naming a page or a file, and wraps the run in a
 * Dialogs scope whose answers are listed in the order the test expects the message boxes.
 * Assertions read dialogs.Seen, where each entry is the caption and the text joined by a colon and
 * a space, together with the files, settings and rows left behind afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using dotTime;
using dotTime.DataLayer;
using TimeSummit.Utilities;
using Xunit;

namespace Tests
{
    public class PageTests
    {
        /// <summary>
        /// Builds the expected success message, whose caption is repeated at the start of its text;
        /// for "Backup Database" it gives "Backup Database: Backup Database has completed
        /// successfully.".
        /// </summary>
        private static string Done(string caption) => caption + ": " + caption + " has completed successfully.";

        /// <summary>
        /// Reads a control's text from the current page by field name, so one assertion can compare
        /// several fields at once.
        /// </summary>
        private static string Text(MainForm form, string field) => form.Page().Field<Control>(field).Text;

        [Fact]
        public void DatabaseSettingsAreSavedForTheNextConnection()
        {
            // The returned server path is reused below to build the expected Data Source, with "2"
            // appended so the saved value differs from the starting one.
            var server = Harness.NewServer();
            using (new Dialogs(DialogResult.OK))
            using (var form = Harness.Start("Connection"))
            {
                var page = form.Page();
                page.Field<TextBox>("txtServer").Text = server + "2";
                page.Field<TextBox>("txtDatabase").Text = "Other";
                page.Field<CheckBox>("chkSQLAuthentication").Checked = true;
                page.Field<TextBox>("txtUserID").Text = "admin";
                page.Field<TextBox>("txtPassword").Text = "secret";
                page.Press("Save");
            }
            var xml = XElement.Load(Path.Combine(ApplicationSettings.ApplicationDataPath, "Settings.xml"));
            // The settings file's child elements must be, in order, server, database, the
            // authentication flag written as lower-case "true", user and password.
            Assert.Equal(new[] { server + "2", "Other", "true", "admin", "secret" }, xml.Elements().Select(element => element.Value));
            // The saved values also become the current connection string, where SQL authentication
            // adds User ID and Password after Initial Catalog.
            Assert.Equal("Data Source=" + server + "2;Initial Catalog=Other;User ID=admin;Password=secret;Application Name=\"TimeSummit Utilities\"", Connections.CurrentConnection);
        }

        [Fact]
        public void LeavingDatabaseSettingsWithChangesAsksToSave()
        {
            Harness.NewServer();
            using (var form = Harness.Start("Connection"))
            {
                // Leaving and reopening the page without edits must raise no dialog; the Dialogs
                // scope with no answers records any that appear.
                using (var dialogs = new Dialogs())
                {
                    form.Press("Home");
                    form.Press("Connection");
                    Assert.Empty(dialogs.Seen);
                }
                form.Page().Field<TextBox>("txtDatabase").Text = "Changed";
                // Cancel on the save prompt keeps the window on the Connection page.
                using (new Dialogs(DialogResult.Cancel))
                    form.Press("Home");
                Assert.IsType<dotTime.UI.Utilities.Connection>(form.Page());
                // No leaves the page without saving, so the database setting stays at its default.
                using (new Dialogs(DialogResult.No))
                    form.Press("Home");
                Assert.Equal("TimeSummit", Settings.Database);

                // Reopening the page shows the stored value again, so the edit is repeated before
                // answering Yes, which must store the changed name.
                form.Press("Connection");
                form.Page().Field<TextBox>("txtDatabase").Text = "Changed";
                using (var dialogs = new Dialogs(DialogResult.Yes))
                {
                    form.Press("Home");
                    Assert.Equal(new[] { "Connection Settings: Do you want to save changes?" }, dialogs.Seen);
                }
                Assert.Equal("Changed", Settings.Database);
            }
        }

        [Fact]
        public void SettingsFileArgumentFillsTheFieldsUnsavedAndAMissingOneIsReported()
        {
            var server = Harness.NewServer();
            var file = Path.Combine(server, "other.dcs");
            // Writes a settings file with a non-default extension, in the same element order that
            // the save test reads back.
            new XElement("Settings", new XElement("Server", "elsewhere"), new XElement("Database", "FromFile"), new XElement("SQLAuthentication", true),
                new XElement("UserID", "sa"), new XElement("Password", "pw")).Save(file);
            using (var form = Harness.Start(file))
            {
                // The file argument fills every field, including the SQL authentication box, yet
                // the global setting checked below stays at its default, so opening the file does
                // not save it.
                Assert.Equal(new[] { "elsewhere", "FromFile", "sa", "pw" }, new[] { "txtServer", "txtDatabase", "txtUserID", "txtPassword" }.Select(field => Text(form, field)));
                Assert.True(form.Page().Field<CheckBox>("chkSQLAuthentication").Checked);
            }
            Assert.Equal("TimeSummit", Settings.Database);

            // Appending a second extension names a file that does not exist; the only dialog must
            // report it as unreadable, and the OK answer closes it.
            using (var dialogs = new Dialogs(DialogResult.OK))
            using (Harness.Start(file + ".dcs"))
                Assert.StartsWith("Database Settings: The settings file " + file + ".dcs can not be read.", dialogs.Seen.Single());
        }

        [Fact]
        public void FileArgumentsOpenTheirPagesWithTheFile()
        {
            Harness.NewServer();
            // Each pair maps a file name to the expected page type; the upper-case .DTB and
            // mixed-case .Backup cases show that the extension match ignores case, and the name
            // itself must appear in txtFile.
            foreach (var pair in new[] { "x.bak:RestoreDatabase", "X.DTB:RestoreDatabase", "x.dss:SQLScript", "nightly.Backup:BackupDatabase" }.Select(pair => pair.Split(':')))
                using (var form = Harness.Start(pair[0]))
                {
                    Assert.Equal(pair[1], form.Page().GetType().Name);
                    Assert.Equal(pair[0], Text(form, "txtFile"));
                }
        }

        [Fact]
        public void BackupWritesTheDatabaseToTheFileThatItsMessageNames()
        {
            var server = Harness.NewServer();
            var file = Path.Combine(server, "TimeSummit.bak");
            // Harness.Accept answers the first dialog and OK the second, which must be the success
            // message at index 1.
            using (var dialogs = new Dialogs(Harness.Accept, DialogResult.OK))
            using (var form = Harness.Start())
            {
                form.Press("DBBackup");
                // Before any edit the backup file defaults to a name under the common application
                // path.
                Assert.Equal(Path.Combine(ApplicationSettings.CommonPath, "TimeSummit.bak"), Text(form, "txtFile"));
                form.Page().Field<TextBox>("txtFile").Text = file;
                ((dotTime.UI.Utilities.BackupDatabase)form.Page()).SetBackupMessage();
                Assert.Equal("The database TimeSummit on server " + server + " will be backed up to " + file + ".", Text(form, "lblMessage"));
                form.Page().Press("Backup");
                Assert.Equal(Done("Backup Database"), dialogs.Seen[1]);
            }
            // The backup must match the server's database file byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(server, "TimeSummit.mdf")), File.ReadAllBytes(file));
        }

        [Fact]
        public void RestorePutsTheBackupBackAfterYesAndTheLogin()
        {
            var server = Harness.NewServer();
            var backup = Path.Combine(server, "before.bak");
            // The backup is a plain copy of the database file taken before SyncRunning is set to
            // 1, so a successful restore clears that flag again.
            File.Copy(Path.Combine(server, "TimeSummit.mdf"), backup);
            Harness.Value("UPDATE tb_Settings SET SyncRunning = 1");
            // No declines the first restore and leaves the flag set; the second press is answered
            // Yes, then Harness.Accept for the login, then OK for the success message at index 3.
            using (var dialogs = new Dialogs(DialogResult.No, DialogResult.Yes, Harness.Accept, DialogResult.OK))
            using (var form = Harness.Start(backup))
            {
                form.Page().Press("Restore");
                Assert.Equal(1L, Harness.Value("SELECT COUNT(*) FROM tb_Settings WHERE SyncRunning = 1"));
                form.Page().Press("Restore");
                Assert.Equal(Done("Restore Database"), dialogs.Seen[3]);
                // After the restore the page offers a back-up-first action, which must switch to
                // the backup page.
                form.Page().Press("Back up first");
                Assert.IsType<dotTime.UI.Utilities.BackupDatabase>(form.Page());
            }
            Assert.Equal(0L, Harness.Value("SELECT COUNT(*) FROM tb_Settings WHERE SyncRunning = 1"));
        }

        [Fact]
        public void UpdateCreatesTheTablesAndTheSettingsRowOnce()
        {
            // The server is created with false here, and the counts at the end show that Update
            // itself creates the tables and the settings row.
            Harness.NewServer(false);
            using (var dialogs = new Dialogs(Harness.Accept, DialogResult.OK, Harness.Accept, DialogResult.OK))
            using (var form = Harness.Start())
            {
                form.Press("DBUpdate");
                form.Page().Press("Update");
                // Setting the flag between the two runs shows that the second Update keeps the
                // existing settings row: the final check expects one row whose SyncRunning sum is
                // still 1.
                Harness.Value("UPDATE tb_Settings SET SyncRunning = 1");
                form.Page().Press("Update");
                Assert.Equal(Done("Update Database"), dialogs.Seen[3]);
            }
            // Seven tables whose names start with tb must exist in the SQLite catalog.
            Assert.Equal(7L, Harness.Value("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name LIKE 'tb%'"));
            Assert.Equal("1 1", Harness.Value("SELECT COUNT(*) || ' ' || SUM(SyncRunning) FROM tb_Settings"));
        }

        [Fact]
        public void SqlScriptRunsTheFileInTheDatabaseAndReportsFailures()
        {
            var server = Harness.NewServer();
            var script = Path.Combine(server, "fill.dss");
            // A line holding only go splits the script into batches, here two inserts, which
            // together leave two company rows.
            File.WriteAllText(script, "INSERT INTO tb_Company (Name) VALUES ('Acme')\r\ngo\r\nINSERT INTO tb_Company (Name) VALUES ('Beta')");
            // Five answers: accept and OK for the first run, accept and OK for the failing run,
            // and OK for the missing-file message, matching Seen indices 1, 3 and 4.
            using (var dialogs = new Dialogs(Harness.Accept, DialogResult.OK, Harness.Accept, DialogResult.OK, DialogResult.OK))
            using (var form = Harness.Start(script))
            {
                form.Page().Press("Run");
                // Replacing the script with an insert into a table that does not exist makes the
                // second run fail, and it adds nothing to the two rows expected at the end.
                File.WriteAllText(script, "INSERT INTO nowhere VALUES (1)");
                form.Page().Press("Run");
                File.Delete(script);
                form.Page().Press("Run");
                Assert.Equal(Done("Run SQL Script"), dialogs.Seen[1]);
                Assert.StartsWith("Run SQL Script: There was an error: Run SQL Script\r\n\r\n", dialogs.Seen[3]);
                Assert.Equal("Run SQL Script: The script file " + script + " can not be found.", dialogs.Seen[4]);
            }
            Assert.Equal(2L, Harness.Value("SELECT COUNT(*) FROM tb_Company"));
        }

        [Fact]
        public void DetachThenAttachACopyUnderANewName()
        {
            var server = Harness.NewServer();
            Harness.Value("INSERT INTO tb_Company (Name) VALUES ('Acme')");
            // The copy sits one folder above the server folder, so it is still there after the
            // detach removes the server's database file.
            var copy = Path.Combine(server, "..", "copy.mdf");
            File.Copy(Path.Combine(server, "TimeSummit.mdf"), copy);
            using (var dialogs = new Dialogs(Harness.Accept, DialogResult.OK, Harness.Accept, DialogResult.OK))
            using (var form = Harness.Start("DBDetachAttach"))
            {
                form.Page().Press("Detach");
                form.Page().Field<TextBox>("txtFile").Text = copy;
                form.Page().Field<TextBox>("txtName").Text = "Copy";
                form.Page().Press("Attach");
                Assert.Equal(new[] { Done("Detach Database"), Done("Attach Database") }, new[] { dialogs.Seen[1], dialogs.Seen[3] });
            }
            Assert.False(File.Exists(Path.Combine(server, "TimeSummit.mdf")));
            // Querying through the attached name Copy must return the row inserted before the copy
            // was made.
            Assert.Equal("Acme", Harness.Value("SELECT Name FROM tb_Company", "Copy"));
        }

        [Fact]
        public void OnTimeSummitConnectFileArgumentsAreIgnoredAndDatabasePagesRefused()
        {
            // The second argument gives a server name that the assertions below treat as the
            // restricted Connect database.
            Harness.NewServer(true, "x.database.net");
            var pages = new[] { "DBBackup", "DBRestore", "DBUpdate", "DBDetachAttach", "Advanced", "SQLScript" };
            // One OK per refused page answers each restriction message.
            using (var dialogs = new Dialogs(pages.Select(page => (object)DialogResult.OK).ToArray()))
            using (var form = Harness.Start("x.bak"))
            {
                // The x.bak file argument is ignored, so the window starts on Home instead of the
                // restore page.
                Assert.IsType<dotTime.UI.Utilities.Home>(form.Page());
                foreach (var page in pages)
                    form.Press(page);
                Assert.IsType<dotTime.UI.Utilities.Home>(form.Page());
                // Each refused page must add exactly one restriction message, and the window stays
                // on Home throughout.
                Assert.Equal(pages.Length, dialogs.Seen.Count(seen => seen == "TimeSummit Connect Database restriction.: This functionality can not be used for TimeSummit Connect database."));
            }
        }

        [Fact]
        public void HomeWarnsWhileTheDatabaseCanNotBeReachedAndAdminLoginSetsItAndBackupsMessageAgain()
        {
            var server = Harness.NewServer();
            // The connection now points at a folder that does not exist yet, so the warning names
            // it until the directory is created below.
            Harness.MoveServer(server + "-later");
            // Cancel answers the first login prompt and Harness.Accept the later two; the last
            // assertion expects three login dialogs in all.
            using (var dialogs = new Dialogs(DialogResult.Cancel, Harness.Accept, Harness.Accept))
            using (var form = Harness.Start("AdminCS"))
            {
                Assert.Equal("The database TimeSummit on server " + server + "-later can not be reached. Check the Database Settings.", Text(form, "lblWarning"));
                Directory.CreateDirectory(server + "-later");
                // SwitchScreen is invoked by reflection, with Harness.Any as the binding flags, to
                // re-enter the admin page and rerun its connection check.
                typeof(MainForm).GetMethod("SwitchScreen", Harness.Any).Invoke(form, new object[] { "AdminCS" });
                Assert.Equal("", Text(form, "lblWarning"));

                form.Press("DBBackup");
                // Clearing the label and then switching screens shows that the backup message is
                // rebuilt when the admin page is visited again.
                form.Page().Field<Label>("lblMessage").Text = "";
                typeof(MainForm).GetMethod("SwitchScreen", Harness.Any).Invoke(form, new object[] { "AdminCS" });
                Assert.StartsWith("The database TimeSummit", Text(form, "lblMessage"));
                Assert.Equal(3, dialogs.Seen.Count(seen => seen == "SQL Login: SQLLogin"));
            }
        }
    }
}
