// Stand-in for SQL Server, which no machine here runs: a DbProviderFactory on SQLite (Mono's
// Mono.Data.Sqlite provider). Data Source is a folder that must exist; each database is
// <folder>/<name>.mdf, made when first opened ("master" when no Initial Catalog is given). Any
// login is accepted. It passes SQL through and turns the T-SQL that the program sends into the
// same work; values come from the command's parameters.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;

namespace Stubs.SqlServer
{
    public sealed class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        internal static DbProviderFactory Sqlite => DbProviderFactories.GetFactory("Mono.Data.Sqlite");

        public override DbConnection CreateConnection() => new SqlServerConnection();
    }

    public sealed class SqlServerConnection : DbConnection
    {
        private DbConnection _inner;
        private string _database;
        private string _folder;

        public override string ConnectionString { get; set; }
        public override string Database => _database;
        public override string DataSource => _folder;
        /// <summary>
        /// Gives a SQLite version string, not the SQL Server version that SqlConnection reports.
        /// </summary>
        public override string ServerVersion => "SQLite " + _inner?.ServerVersion;
        public override ConnectionState State => _inner?.State ?? ConnectionState.Closed;

        public override void Open()
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            _folder = builder.TryGetValue("Data Source", out var folder) ? folder.ToString() : string.Empty;
            if (!Directory.Exists(_folder))
                throw new IOException("A network-related error occurred: the server '" + _folder + "' was not found.");
            builder.TryGetValue("Initial Catalog", out var database);
            ChangeDatabase(string.IsNullOrEmpty(database as string) ? "master" : (string)database);
        }

        public override void ChangeDatabase(string databaseName)
        {
            Close();
            _inner = SqlServerFactory.Sqlite.CreateConnection();
            _inner.ConnectionString = "Data Source=" + FileOf(databaseName) + ";BinaryGUID=False";
            _inner.Open();
            _database = databaseName;
        }

        internal string FileOf(string databaseName) => Path.Combine(_folder, databaseName + ".mdf");

        public override void Close()
        {
            _inner?.Dispose();
            _inner = null;
        }

        protected override void Dispose(bool disposing)
        {
            Close();
            base.Dispose(disposing);
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => _inner.BeginTransaction(isolationLevel);

        protected override DbCommand CreateDbCommand() => new SqlServerCommand(this, _inner.CreateCommand());
    }

    public sealed class SqlServerCommand : DbCommand
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Multiline;
        private const string Name = @"(\[(?:[^\]]|\]\])*\]|\w+)";
        private readonly SqlServerConnection _connection;
        private readonly DbCommand _inner;

        internal SqlServerCommand(SqlServerConnection connection, DbCommand inner)
        {
            _connection = connection;
            _inner = inner;
        }

        public override string CommandText { get; set; }
        /// <summary>
        /// The timeout is kept but never passed to the SQLite command, so nothing times out here,
        /// unlike SqlCommand, which stops a command after CommandTimeout seconds.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        /// <summary>
        /// Setting Connection throws in this stub, while SqlCommand lets a command move to another
        /// connection.
        /// </summary>
        protected override DbConnection DbConnection { get => _connection; set => throw new NotSupportedException(); }
        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;
        protected override DbTransaction DbTransaction { get => _inner.Transaction; set => _inner.Transaction = value; }

        public override void Cancel() => _inner.Cancel();
        /// <summary>
        /// Does nothing in this stub; SqlCommand.Prepare makes a prepared version of the command on
        /// the server.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => _inner.CreateParameter();
        public override int ExecuteNonQuery() => Translate() ? -1 : _inner.ExecuteNonQuery();
        public override object ExecuteScalar() => Translate() ? null : _inner.ExecuteScalar();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Translate();
            return _inner.ExecuteReader(behavior);
        }

        /// <summary>Does the work of a command that SQLite has no statement for and returns true;
        /// else rewrites the T-SQL for SQLite and returns false.</summary>
        private bool Translate()
        {
            var sql = CommandText.Trim();
            Match m;
            if ((m = Regex.Match(sql, @"^USE\s+" + Name + @"\s*;?$", Options)).Success)
                _connection.ChangeDatabase(Unquote(m.Groups[1].Value));
            else if ((m = Regex.Match(sql, @"^BACKUP\s+DATABASE\s+" + Name + @"\s+TO\s+DISK\s*=\s*(@\w+)", Options)).Success)
                File.Copy(_connection.FileOf(Unquote(m.Groups[1].Value)), Value(m.Groups[2].Value), true);
            else if ((m = Regex.Match(sql, @"^RESTORE\s+DATABASE\s+" + Name + @"\s+FROM\s+DISK\s*=\s*(@\w+)", Options)).Success)
                File.Copy(Value(m.Groups[2].Value), _connection.FileOf(Unquote(m.Groups[1].Value)), true);
            else if ((m = Regex.Match(sql, @"^(?:EXEC\s+)?sp_detach_db\s+@dbname\s*=\s*(@\w+)", Options)).Success)
            {
                var detached = Path.Combine(_connection.DataSource, "Detached", Value(m.Groups[1].Value) + ".mdf");
                Directory.CreateDirectory(Path.GetDirectoryName(detached));
                File.Delete(detached);
                File.Move(_connection.FileOf(Value(m.Groups[1].Value)), detached);
            }
            else if ((m = Regex.Match(sql, @"^(?:EXEC\s+)?sp_attach_db\s+@dbname\s*=\s*(@\w+)\s*,\s*@filename1\s*=\s*(@\w+)", Options)).Success)
                File.Copy(Value(m.Groups[2].Value), _connection.FileOf(Value(m.Groups[1].Value)));
            else
            {
                sql = Regex.Replace(sql, @"\bTRUNCATE\s+TABLE\b", "DELETE FROM", Options);
                sql = Regex.Replace(sql, @"^\s*(?:EXEC\s+)?sp_updatestats\b", "ANALYZE", Options);
                _inner.CommandText = Regex.Replace(sql, @"\bIF\s+OBJECT_ID\s*\(\s*N?'[^']*'\s*\)\s+IS\s+NULL\s+CREATE\s+TABLE\b", "CREATE TABLE IF NOT EXISTS", Options);
                return false;
            }
            return true;
        }

        private string Value(string parameterName) => (string)_inner.Parameters[parameterName].Value;

        private static string Unquote(string name) => name.StartsWith("[") ? name.Substring(1, name.Length - 2).Replace("]]", "]") : name;
    }
}
