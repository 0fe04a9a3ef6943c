using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using dotTime.DataLayer;
using dotTime.SMO;
using Xunit;

namespace Tests
{
    public class MiscellaneousTests
    {
        /// <summary>
        /// Caption and message joined as Dialogs records them; each button on the Connect server
        /// shows this.
        /// </summary>
        private const string Refused = "TimeSummit Connect Database restriction.: This functionality can not be used for TimeSummit Connect database.";

        [Fact]
        public void ResetSynchronizationClearsTheSettingsRow()
        {
            Harness.NewServer();
            // Value runs through ExecuteScalar, so it serves for updates too.
            Harness.Value("UPDATE tb_Settings SET SyncComplete = 1, SyncRunning = 1");
            using (var dialogs = new Dialogs(DialogResult.OK))
            using (var form = Harness.Start("Misc"))
            {
                form.Page().Press("btnResetSync");
                // Exactly one dialog opens, so this reset asks for no login.
                Assert.Equal(new[] { "Synchronization: System has been reset." }, dialogs.Seen);
            }
            // Sum of both flags; 0 means both were cleared. SQLite integers come back as long,
            // hence 0L.
            Assert.Equal(0L, Harness.Value("SELECT SyncComplete + SyncRunning FROM tb_Settings"));
        }

        [Fact]
        public void ResetLicensesEmptiesTheDatabasesLicencesOnlyAfterYesAndTheLogin()
        {
            Harness.NewServer();
            // A one-column tb_License in master shows that the reset touches only TimeSummit's
            // table, as checked at the end.
            Harness.Execute("USE master\r\nGO\r\nCREATE TABLE tb_License (ComputerName nvarchar(100))\r\nGO\r\nINSERT INTO tb_License VALUES ('pc')");
            Harness.Value("INSERT INTO tb_License VALUES ('pc', '2026-12-01')");
            using (var form = Harness.Start("Misc"))
            {
                using (new Dialogs(DialogResult.No))
                    form.Page().Press("btnLicense");
                // Yes, then Cancel at the second dialog; the third is the failure message and the
                // row survives.
                using (var dialogs = new Dialogs(DialogResult.Yes, DialogResult.Cancel, DialogResult.OK))
                {
                    form.Page().Press("btnLicense");
                    Assert.Equal("Reset Licenses: There was a problem reseting your licenses.", dialogs.Seen[2]);
                }
                Assert.Equal(1L, Harness.Value("SELECT COUNT(*) FROM tb_License"));

                // Harness.Accept presses the second dialog's AcceptButton instead of cancelling
                // it, so this time the reset goes through.
                using (var dialogs = new Dialogs(DialogResult.Yes, Harness.Accept, DialogResult.OK))
                {
                    form.Page().Press("btnLicense");
                    Assert.Equal("Reset Licenses: Your licenses have been reset.", dialogs.Seen[2]);
                }
            }
            // TimeSummit's table is emptied while master's row stays.
            Assert.Equal(0L, Harness.Value("SELECT COUNT(*) FROM tb_License"));
            Assert.Equal(1L, Harness.Value("SELECT COUNT(*) FROM tb_License", "master"));
        }

        [Fact]
        public void TuneUpUpdatesTheDatabasesStatisticsAndShowsAnErrorWithItsText()
        {
            var server = Harness.NewServer();
            using (var form = Harness.Start("Misc"))
            {
                using (var dialogs = new Dialogs(Harness.Accept, DialogResult.OK))
                {
                    form.Page().Press("btnTuneUp");
                    Assert.Equal("Tune-Up: Database tune-up has processed successfully.", dialogs.Seen[1]);
                }
                Assert.Equal(1L, Harness.Value("SELECT COUNT(*) FROM sqlite_master WHERE name = 'sqlite_stat1'"));

                // Text over the database file makes the next tune-up fail.
                File.WriteAllText(Path.Combine(server, "TimeSummit.mdf"), "This is not a database, and it is long enough to say so.");
                using (var dialogs = new Dialogs(Harness.Accept, DialogResult.OK))
                {
                    form.Page().Press("btnTuneUp");
                    Assert.StartsWith("Tune-Up: There was an error tuning-up your database.\r\n\r\n", dialogs.Seen[1]);
                    // The fixed prefix is 56 characters, so more than 60 needs at least five
                    // characters of the error's own text.
                    Assert.True(dialogs.Seen[1].Length > 60);
                }
            }
        }

        [Fact]
        public void TheGearOpensTheFileProcessor()
        {
            Harness.NewServer();
            using (var dialogs = new Dialogs(DialogResult.OK))
            using (var form = Harness.Start("Misc"))
            {
                // OnClick is protected, so reflection raises the picture box's Click.
                typeof(Control).GetMethod("OnClick", Harness.Any).Invoke(form.Page().Field<PictureBox>("miscGearBox"), new object[] { EventArgs.Empty });
                // The type name stands in for the message because this dialog isn't a message box.
                Assert.Equal(new[] { "File Processor: FileProcessor" }, dialogs.Seen);
            }
        }

        [Fact]
        public void OnATimeSummitConnectConnectionTheButtonsAreRefused()
        {
            Harness.NewServer(true, "X.DATABASE.NET");
            Harness.Value("UPDATE tb_Settings SET SyncRunning = 1");
            Harness.Value("INSERT INTO tb_License VALUES ('pc', '2026-12-01')");
            using (var dialogs = new Dialogs(DialogResult.OK, DialogResult.OK, DialogResult.OK))
            using (var form = Harness.Start())
            {
                // Without the Misc argument, the page is reached through the menu button, which
                // the ExplorerBar stub names by item key.
                form.Press("Misc");
                foreach (var button in new[] { "btnResetSync", "btnLicense", "btnTuneUp" })
                    form.Page().Press(button);
                Assert.Equal(new[] { Refused, Refused, Refused }, dialogs.Seen);
            }
            // Both rows set up above are unchanged, so none of the three actions ran.
            Assert.Equal(1L, Harness.Value("SELECT COUNT(*) FROM tb_Settings WHERE SyncRunning = 1"));
            Assert.Equal(1L, Harness.Value("SELECT COUNT(*) FROM tb_License"));
        }

        [Fact]
        public void ExecuteRunsTheBatchesBetweenGoLinesInOrderRaisingStatusForEach()
        {
            Harness.NewServer(false);
            var status = new List<string>();
            using (var security = new Security(Connections.Application, Connections.Server, true, "", "", "TimeSummit"))
            {
                security.Status += (sender, e) => status.Add(e.Description);
                // GO in any case and with spaces around it splits batches, and the empty batch is
                // skipped. GO inside a string or after a comment on the same line does not split,
                // and the final GO follows a bare \n.
                security.Execute("CREATE TABLE t (x nvarchar(20))\r\ngo\r\n\r\nGO\r\nINSERT INTO t VALUES ('GO')\r\n  GO  \r\nINSERT INTO t VALUES ('a') -- GO\nGO");
            }
            Assert.Equal(new[] { "CREATE TABLE t (x nvarchar(20))", "INSERT INTO t VALUES ('GO')", "INSERT INTO t VALUES ('a') -- GO" }, status);
            Assert.Equal(2L, Harness.Value("SELECT COUNT(*) FROM t"));
        }

        [Fact]
        public void AFailingBatchStopsTheRestAndThrows()
        {
            Harness.NewServer(false);
            using (var security = new Security(Connections.Application, Connections.Server, true, "", "", "TimeSummit"))
                Assert.ThrowsAny<Exception>(() => security.Execute("CREATE TABLE t (x int)\nGO\nINSERT INTO nowhere VALUES (1)\nGO\nINSERT INTO t VALUES (1)"));
            // Zero rows shows that the third batch never ran after the second failed, though the
            // first batch's table remains.
            Assert.Equal(0L, Harness.Value("SELECT COUNT(*) FROM t"));
        }
    }
}
