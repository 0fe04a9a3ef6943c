using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using dotTime;
using dotTime.DataLayer;
using dotTime.Resources;
using TimeSummit.Utilities;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Joins the program's parts as Main does, on a server folder of the SQL Server stand-in.
    /// </summary>
    internal static class Harness
    {
        internal const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        internal static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;
        internal static readonly Action<Form> Accept = form => ((Button)form.AcceptButton).PerformClick();

        internal static readonly string LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ExakTime", "Logs", "TimeSummit Utilities.log");

        static Harness()
        {
            typeof(MainForm).GetMethod("AddDependencyModules", Any).Invoke(null, null);
            dotTime.Logging.Log.ConfigureLogName("TimeSummit Utilities");
        }

        internal static string NewLogLines(Action run)
        {
            var length = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
            run();
            using (var stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Position = length;
                return new StreamReader(stream).ReadToEnd();
            }
        }

        /// <summary>
        /// A new application name (so its own data folder and Settings.xml) whose server is a new
        /// folder; its database TimeSummit is made by the program's script unless told otherwise.
        /// Returns the server.
        /// </summary>
        internal static string NewServer(bool update = true, string folder = "server")
        {
            var name = "Tests" + Guid.NewGuid().ToString("N").Substring(0, 8);
            ApplicationSettings.ApplicationName = Connections.Application = name;
            ApplicationSettings.CreateApplicationDataPath();
            Initialize.CreateXML(ApplicationSettings.ApplicationDataPath);
            var server = Path.Combine(Path.GetTempPath(), name, folder);
            Directory.CreateDirectory(server);
            MoveServer(server);
            UserContext.LoggedInUser = Guid.Empty;
            if (update)
                using (var script = new StreamReader(typeof(MainForm).Assembly.GetManifestResourceStream("UpdateDatabase.sql")))
                    Execute("USE [TimeSummit]\r\nGO\r\n" + script.ReadToEnd());
            return server;
        }

        internal static void MoveServer(string server)
        {
            Settings.Server = server;
            Settings.Save();
            Connections.ResetCurrentConnection();
        }

        internal static void Execute(string sql)
        {
            using (var security = new dotTime.SMO.Security(Connections.Application, Connections.Server, true, "", "", ""))
                security.Execute(sql);
        }

        /// <summary>
        /// The first value that the SQL selects in the database.
        /// </summary>
        internal static object Value(string sql, string database = "TimeSummit")
        {
            using (var connection = ExakTime.DependencyResolution.IoC.Resolve<DbProviderFactory>().CreateConnection())
            {
                connection.ConnectionString = new DbConnectionStringBuilder { ConnectionString = Connections.CurrentConnection, ["Initial Catalog"] = database }.ConnectionString;
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// The window as Main makes and shows it, for this test's application.
        /// </summary>
        internal static MainForm Start(params string[] args)
        {
            var form = new MainForm(args.Concat(new[] { "-APP " + ApplicationSettings.ApplicationName }).ToArray());
            form.Show();
            return form;
        }

        internal static Control Page(this MainForm form) => form.Field<Control>("_control");

        internal static T Field<T>(this object owner, string name) => (T)owner.GetType().GetField(name, Any).GetValue(owner);

        /// <summary>
        /// Clicks the button (a menu item by its key, a page's by its name or text).
        /// </summary>
        internal static void Press(this Control root, string nameOrText)
        {
            Find(root).OfType<Button>().First(button => button.Name == nameOrText || button.Text == nameOrText).PerformClick();
        }

        private static IEnumerable<Control> Find(Control root) => root.Controls.Cast<Control>().SelectMany(control => new[] { control }.Concat(Find(control)));
    }

    /// <summary>
    /// Answers the dialogs that open while it lives, in order, and notes each one's caption and
    /// message; one it has no answer for is cancelled.
    /// </summary>
    internal sealed class Dialogs : IDisposable
    {
        private readonly Queue<Action<Form>> _answers;
        private readonly HashSet<Form> _seen = new HashSet<Form>();
        internal readonly List<string> Seen = new List<string>();

        internal Dialogs(params object[] answers)
        {
            _answers = new Queue<Action<Form>>(answers.Select(answer => answer as Action<Form> ?? (form => form.DialogResult = (DialogResult)answer)));
            Application.Idle += OnIdle;
        }

        private void OnIdle(object sender, EventArgs e)
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!form.Modal || !form.Visible || !_seen.Add(form))
                    continue;
                Seen.Add(form.Text + ": " + (form.GetType().GetField("msgbox_text", Harness.Any)?.GetValue(form) ?? form.GetType().Name));
                if (_answers.Count > 0)
                    _answers.Dequeue()(form);
                else
                    form.DialogResult = DialogResult.Cancel;
            }
        }

        public void Dispose()
        {
            Application.Idle -= OnIdle;
        }
    }
}
