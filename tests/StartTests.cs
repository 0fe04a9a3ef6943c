/*
 * Starts the program and checks what it shows: the log header, the settings file, the title, the
 * first page and the side menu, plus the feedback command, the -app argument, page keys given as
 * arguments, folder commands and the missing network tool message. RunProgram loads the built
 * executable into a separate app domain, where Watch hooks Application.Idle to answer the feedback
 * form and to record the main window's title, page and menu before closing it; that record returns
 * through the domain's "shown" data slot. Other tests build MainForm directly or use
 * Harness.Start.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using dotTime;
using dotTime.UI.Utilities;
using TimeSummit.Utilities;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        /// <summary>
        /// Runs the built program in an app domain of its own, where it is the entry assembly: sends
        /// feedback when asked for it, notes the window's title, page and menu, and closes it.
        /// </summary>
        private static string[] RunProgram(string config, params string[] args)
        {
            // A null config falls back to the built program's own config file; a test can pass
            // another path to change its appSettings.
            var domain = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = Harness.Dir, ConfigurationFile = config ?? Path.Combine(Harness.Dir, "TimeSummit.Utilities.exe.config") });
            try
            {
                // Watch must be installed in the new domain before the assembly runs, because
                // ExecuteAssembly runs the program's entry point to its end.
                domain.DoCallBack(Watch);
                domain.ExecuteAssembly(Path.Combine(Harness.Dir, "TimeSummit.Utilities.exe"), args);
                // GetData yields null if the main window never became visible, because only Watch
                // sets this slot.
                return (string[])domain.GetData("shown");
            }
            finally
            {
                // Unloading in finally discards the domain even when the program throws.
                AppDomain.Unload(domain);
            }
        }

        private static void Watch()
        {
            Application.Idle += (sender, e) =>
            {
                // The forms are copied to a list first because closing one changes
                // Application.OpenForms during the loop.
                foreach (var form in Application.OpenForms.Cast<Form>().Where(form => form.Visible).ToList())
                {
                    if (form is Feedback)
                    {
                        form.Field<TextBox>("txtFeedback").Text = "Works well";
                        Harness.Accept(form);
                    }
                    else if (form is MainForm main)
                    {
                        // Menu texts come from the explorer bar's direct child controls, in
                        // control order.
                        var menu = main.Field<Control>("_explorerBarMenu").Controls.Cast<Control>().Select(control => control.Text);
                        // A string array in a data slot carries the result across the domain
                        // boundary: title, page type name, then the menu texts.
                        AppDomain.CurrentDomain.SetData("shown", new[] { main.Text, main.Page().GetType().Name }.Concat(menu).ToArray());
                        main.Close();
                    }
                }
            };
        }

        [Fact]
        public void StartWritesTheLogHeaderMakesTheSettingsAndOpensHomeWithTheVisibleMenu()
        {
            string[] shown = null;
            var log = Harness.NewLogLines(() => shown = RunProgram(null));

            // The header names version and revision, then a host name and a parenthesised run of
            // digits and dots that may be empty.
            Assert.Matches(@"TimeSummit Version 1\.0\.0 revision0 on \S+ \([\d.]*\), started", log);
            Assert.True(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MitaTo", "TimeSummit", "Settings.xml")));
            // The first two entries are the title and the page type; the rest are the menu texts
            // in order, group headers among them.
            Assert.Equal(new[] { "TimeSummit Utilities", "Home", "Main", "Home", "Database", "Database Settings", "Backup Database", "Restore Database", "Update Database",
                "Run SQL Script", "Attach Database", "Folders", "All Users", "Personal", "Logs", "Options", "Miscellaneous", "Advanced" }, shown);
        }

        [Fact]
        public void SendFeedbackWritesItToTheLogWithApplicationAndVersion()
        {
            // The SendFB argument opens the feedback form, which Watch fills and accepts.
            var log = Harness.NewLogLines(() => RunProgram(null, "SendFB"));

            Assert.Contains("Feedback on TimeSummit (TimeSummit) 1.0.0.0: Works well", log);
        }

        [Fact]
        public void ApplicationArgumentNamesTheDataFolderAndTitleAndTheEnterpriseEditionItsOwn()
        {
            var name = "Name " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Spaces around the argument and quotes around the name are tolerated; the name
            // becomes the title prefix and the data folder name.
            using (var form = new MainForm(new[] { "  -app \"" + name + "\" " }))
            {
                Assert.Equal(name + " Utilities", form.Text);
                Assert.True(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MitaTo", name, "Settings.xml")));
            }

            var config = Path.Combine(Path.GetTempPath(), name + ".config");
            // Adds an OEMApplicationID setting to a copy of the config; with it the title comes
            // from that edition instead of the -APP name, and the upper-case switch is accepted
            // too.
            File.WriteAllText(config, File.ReadAllText(Path.Combine(Harness.Dir, "TimeSummit.Utilities.exe.config"))
                .Replace("<appSettings>", "<appSettings><add key=\"OEMApplicationID\" value=\"TimeSummitEnterprise\" />"));
            Assert.Equal("TimeSummit Enterprise Utilities", RunProgram(config, "-APP " + name)[0]);
        }

        [Fact]
        public void EveryMenuItemAndPageKeyOpensItsPage()
        {
            Harness.NewServer(false);
            using (var form = Harness.Start())
            {
                // Each key opens the page type named after the colon, ending back on Home.
                foreach (var page in new[] { "Connection:Connection", "DBBackup:BackupDatabase", "DBRestore:RestoreDatabase", "DBUpdate:UpdateDatabase", "SQLScript:SQLScript",
                    "DBDetachAttach:DetachAttachDatabase", "Misc:Miscellaneous", "Advanced:Advanced", "Home:Home" }.Select(pair => pair.Split(':')))
                {
                    form.Press(page[0]);
                    Assert.Equal(page[1], form.Page().GetType().Name);
                }
            }
            // As start arguments, Misc and Advanced open their pages, while Legacy and Nonsense
            // fall back to Home.
            foreach (var page in new[] { "Misc:Miscellaneous", "Advanced:Advanced", "Legacy:Home", "Nonsense:Home" }.Select(pair => pair.Split(':')))
                using (var form = Harness.Start(page[0]))
                    Assert.Equal(page[1], form.Page().GetType().Name);
        }

        [Fact]
        public void FoldersOpenInExplorer()
        {
            Harness.NewServer(false);
            var bin = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            var opened = Path.Combine(bin, "opened");
            // A shell script named Explorer, put first on PATH, appends each argument it receives
            // as a line to the opened file, so the test can read which folders were opened.
            File.WriteAllText(Path.Combine(bin, "Explorer"), "#!/bin/sh\necho \"$1\" >> " + opened + "\n");
            // Without execute permission the script could not be started from PATH.
            Mono.Unix.Native.Syscall.chmod(Path.Combine(bin, "Explorer"), Mono.Unix.Native.FilePermissions.ACCESSPERMS);
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                using (var form = Harness.Start())
                {
                    form.Press("DirAllUsers");
                    form.Press("DirPersonal");
                    form.Press("DirLogs");
                }
                // Waits up to about five seconds, in 100 ms steps, for three lines, since the
                // launched processes may finish after the window has closed.
                for (var wait = 0; wait < 50 && (!File.Exists(opened) || File.ReadAllLines(opened).Length < 3); wait++)
                    Thread.Sleep(100);
            }
            finally
            {
                // PATH is restored even if starting the window fails.
                Environment.SetEnvironmentVariable("PATH", path);
            }
            // Both lists are sorted so the order in which the folders were opened does not matter.
            Assert.Equal(new[] { ApplicationSettings.CommonPath, ApplicationSettings.UserPath, Path.GetDirectoryName(Harness.LogFile) }.OrderBy(p => p), File.ReadAllLines(opened).OrderBy(p => p));
        }

        [Fact]
        public void NetworkToolThatIsNotInstalledIsNamed()
        {
            Harness.NewServer(false);
            // With DBNetwork as the start argument, the only dialog must name the configuration
            // tool that is not installed.
            using (var dialogs = new Dialogs(DialogResult.OK))
            using (Harness.Start("DBNetwork"))
                Assert.Equal(new[] { "Database Utilities: Please make sure that: SQL Server Configuration Manager is installed." }, dialogs.Seen);
        }
    }
}
