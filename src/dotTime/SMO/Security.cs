using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using dotTime.DataLayer;

namespace dotTime.SMO
{
    public class StatusEventArgs : EventArgs
    {
        public StatusEventArgs(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    public delegate void StatusEventHandler(object sender, StatusEventArgs e);

    /// <summary>
    /// One connection to a server (database "" is the server's default) that runs scripts.
    /// </summary>
    public class Security : IDisposable
    {
        private readonly DbConnection _connection;

        public Security(string application, string server, bool integratedSecurity, string userID, string password, string database)
        {
            _connection = Connections.Open(Connections.Build(server, database, integratedSecurity, userID, password, application));
        }

        /// <summary>
        /// Raised before each batch, with its text.
        /// </summary>
        public event StatusEventHandler Status;

        /// <summary>
        /// Values for the @names in the SQL that Execute runs.
        /// </summary>
        public Dictionary<string, object> Parameters { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Runs the batches between lines that hold only GO in order; an error stops the rest.
        /// </summary>
        public void Execute(string sql)
        {
            foreach (var batch in Regex.Split(sql, @"^[ \t]*GO[ \t]*\r?$", RegexOptions.IgnoreCase | RegexOptions.Multiline))
            {
                if (batch.Trim().Length == 0)
                    continue;
                Status?.Invoke(this, new StatusEventArgs(batch.Trim()));
                using (var command = _connection.CreateCommand())
                {
                    command.CommandText = batch;
                    foreach (var parameter in Parameters)
                        Connections.AddParameter(command, parameter.Key, parameter.Value);
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
            _connection.Dispose();
        }
    }
}
