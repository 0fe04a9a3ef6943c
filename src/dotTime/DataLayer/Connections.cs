/*
 * Builds a connection string from the static Settings values and caches it, opens connections
 * through the DbProviderFactory registered with IoC, and runs parameterised SQL into DataTables.
 * Because the string is cached, a caller that changes the settings must call
 * ResetCurrentConnection before the next use, as the Database Settings page does after saving.
 * Open needs the factory to be registered before its first call, or Resolve throws on the missing
 * key.
 */
using System.Data;
using System.Data.Common;
using ExakTime.DependencyResolution;

namespace dotTime.DataLayer
{
    /// <summary>
    /// The connection to the program's database, from the connection settings, through the
    /// provider that the program registered.
    /// </summary>
    public static class Connections
    {
        /// <summary>
        /// Null until CurrentConnection is first read, and again after ResetCurrentConnection.
        /// </summary>
        private static string _currentConnection;

        public static string ConnectionApp { get; set; }

        public static string Application { get; set; } = "TimeSummit";

        public static string Server => Settings.Server;

        /// <summary>
        /// Built from the settings once, and kept until ResetCurrentConnection.
        /// </summary>
        public static string CurrentConnection => _currentConnection ?? (_currentConnection = Build(Settings.Server, Settings.Database, !Settings.SQLAuthentication, Settings.UserID, Settings.Password, ConnectionApp));

        public static void ResetCurrentConnection()
        {
            _currentConnection = null;
        }

        public static bool ValidConnection(int seconds)
        {
            try
            {
                // Copies the cached string with Connect Timeout set to the given seconds, so the
                // open attempt uses that timeout. The using block closes the connection at once.
                using (Open(new DbConnectionStringBuilder { ConnectionString = CurrentConnection, ["Connect Timeout"] = seconds }.ConnectionString))
                    return true;
            }
            catch
            {
                // Any failure, from bad settings to an unreachable server, counts as not valid
                // instead of being passed on.
                return false;
            }
        }

        internal static string Build(string server, string database, bool integratedSecurity, string userID, string password, string application)
        {
            // The builder escapes values as needed, so a server name or password that holds ; or =
            // stays one value.
            var builder = new DbConnectionStringBuilder { ["Data Source"] = server, ["Initial Catalog"] = database };
            // Integrated security leaves out User ID and Password. Otherwise both are written,
            // even when they are empty.
            if (integratedSecurity)
                builder["Integrated Security"] = true;
            else
            {
                builder["User ID"] = userID;
                builder["Password"] = password;
            }
            builder["Application Name"] = application;
            return builder.ConnectionString;
        }

        internal static DbConnection Open(string connectionString)
        {
            // The registered factory decides the connection type, so the provider named in
            // App.config is used here.
            var connection = IoC.Resolve<DbProviderFactory>().CreateConnection();
            connection.ConnectionString = connectionString;
            // The connection is returned open, and the caller owns it and must dispose of it.
            connection.Open();
            return connection;
        }

        internal static void AddParameter(DbCommand command, string name, object value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Runs the SQL with the values as @p0, @p1, … and returns what it selects.
        /// </summary>
        internal static DataTable Query(DbConnection connection, string sql, params object[] values)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                // Values bind by position: values[0] to @p0, values[1] to @p1, and so on, so the
                // SQL has to use those names.
                for (var i = 0; i < values.Length; i++)
                    AddParameter(command, "@p" + i, values[i]);
                var table = new DataTable();
                using (var reader = command.ExecuteReader())
                    table.Load(reader);
                return table;
            }
        }

        internal static DataTable Query(string connectionString, string sql, params object[] values)
        {
            // The connection is opened for this one query and disposed once the table is filled,
            // since the table keeps its own copy of the rows.
            using (var connection = Open(connectionString))
                return Query(connection, sql, values);
        }
    }
}
