/*
 * Appends timestamped lines to a log file. Each Write adds a line to a shared buffer and then
 * flushes it at once, so the file is written on every call. Init sets the folder and the
 * application, version and address that WriteDocumentHeader prints, and ConfigureLogName sets the
 * file name. Flush reads these fields each time, so they should be set before the first write.
 * Only Verbose checks the level in Settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace dotTime.Logging
{
    /// <summary>
    /// What a log is called and how much it writes.
    /// </summary>
    public class LogSettings
    {
        public LogSettings(string name, TraceLevel level)
        {
            Name = name;
            Level = level;
        }

        public string Name { get; }
        public TraceLevel Level { get; }
    }

    /// <summary>
    /// The program's log: the file &lt;name&gt;.log in CommonApplicationData/ExakTime/Logs unless
    /// Init names another folder.
    /// </summary>
    public static class Log
    {
        private static readonly StringBuilder Pending = new StringBuilder();
        private static string _name = "dotTime";
        private static string _folder = string.Empty;
        private static string _application, _version, _address;

        public static LogSettings Settings { get; set; } = new LogSettings("dotTime", TraceLevel.Info);

        public static void ConfigureLogName(string name)
        {
            _name = name;
        }

        public static void Init(string folder, string application, string version, string address)
        {
            _folder = folder;
            _application = application;
            _version = version;
            _address = address;
        }

        public static void WriteDocumentHeader()
        {
            Write(string.Format("{0} {1} on {2} ({3}), started {4:yyyy-MM-dd HH:mm:ss}", _application, _version, Environment.MachineName, _address, DateTime.Now));
        }

        public static void Error(string message, Exception exception)
        {
            Write("Error: " + message + Environment.NewLine + exception);
        }

        public static void Verbose(string message)
        {
            // TraceLevel runs from Off through Error, Warning and Info up to Verbose, so only the
            // Verbose level lets these messages through.
            if (Settings.Level >= TraceLevel.Verbose)
                Write(message);
        }

        public static void SetUserNameAndCompany(string userName, string companyName)
        {
            Write(string.Format("User: {0}, Company: {1}", userName, companyName));
        }

        internal static void Write(string text)
        {
            // This takes the same lock as Flush, so lines from different threads stay whole and a
            // flush can't clear a line while it is being appended.
            lock (Pending)
                Pending.AppendFormat("{0:yyyy-MM-dd HH:mm:ss}\t{1}{2}", DateTime.Now, text, Environment.NewLine);
            Flush();
        }

        /// <summary>
        /// Appends what is pending to the log file.
        /// </summary>
        public static void Flush()
        {
            var folder = _folder == string.Empty ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ExakTime", "Logs") : _folder;
            lock (Pending)
            {
                Directory.CreateDirectory(folder);
                // AppendAllText creates the file when it is missing. The buffer is cleared only
                // after the append succeeds, so lines from a failed write stay pending for the
                // next flush.
                File.AppendAllText(Path.Combine(folder, _name + ".log"), Pending.ToString());
                Pending.Clear();
            }
        }
    }
}
