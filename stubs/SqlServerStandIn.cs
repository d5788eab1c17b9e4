// Stand-in for SQL Server: SQL Server can't be had on these machines, so this ADO.NET provider,
// registered by the tests and the example as "System.Data.SqlClient", hands every command on to
// MariaDB through MySqlConnector. Its only addition: a procedure call sent as T-SQL text
// ("Proc 1, 'a'" or "EXEC Proc 1, 'a'") runs as "CALL Proc(1, 'a')", and a procedure parameter
// that a call leaves out goes as NULL, as the NULL default of a T-SQL parameter does.
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace Syvirix.Stubs
{
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        public override DbConnection CreateConnection() { return new StandInConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(new MySqlCommand()); }
        public override DbParameter CreateParameter() { return new MySqlParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new StandInDataAdapter(); }
    }

    public sealed class StandInConnection : DbConnection
    {
        internal readonly MySqlConnection Inner = new MySqlConnection();

        public override string ConnectionString
        {
            get { return Inner.ConnectionString; }
            set { Inner.ConnectionString = value; }
        }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        protected override DbProviderFactory DbProviderFactory { get { return SqlServerStandInFactory.Instance; } }

        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new StandInTransaction(this, Inner.BeginTransaction(isolationLevel));
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand(Inner.CreateCommand()) { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class StandInTransaction : DbTransaction
    {
        private readonly StandInConnection connection;
        internal readonly MySqlTransaction Inner;

        internal StandInTransaction(StandInConnection connection, MySqlTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection { get { return connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class StandInCommand : DbCommand
    {
        // A T-SQL procedure call: optional EXEC, a (schema-qualified) name, then its arguments.
        private static readonly Regex ProcedureCall = new Regex(
            @"^\s*(?:EXEC(?:UTE)?\s+)?(?<proc>[A-Za-z_]\w*(?:\.[A-Za-z_]\w*)?)(?:\s+(?<args>.*?))?\s*;?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Statement = new Regex(
            @"^\s*(SELECT|INSERT|UPDATE|DELETE|CALL|WITH|SET|SHOW|CREATE|DROP|ALTER|BEGIN|DO)\b", RegexOptions.IgnoreCase);

        // Input parameters of each procedure, by database and name.
        private static readonly ConcurrentDictionary<string, string[]> Declared = new ConcurrentDictionary<string, string[]>();

        private readonly MySqlCommand inner;
        private StandInConnection connection;
        private StandInTransaction transaction;

        internal StandInCommand(MySqlCommand inner) { this.inner = inner; }

        public override string CommandText { get; set; }
        public override int CommandTimeout
        {
            get { return inner.CommandTimeout; }
            set { inner.CommandTimeout = value; }
        }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource
        {
            get { return inner.UpdatedRowSource; }
            set { inner.UpdatedRowSource = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                connection = (StandInConnection)value;
                inner.Connection = connection?.Inner;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set
            {
                transaction = (StandInTransaction)value;
                inner.Transaction = transaction?.Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }

        public override void Cancel() { inner.Cancel(); }
        /// <summary>
        /// Prepare does nothing here, while SqlCommand.Prepare creates a prepared version of the
        /// command on the server.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return inner.CreateParameter(); }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Translate();
            return inner.ExecuteReader(behavior);
        }

        public override int ExecuteNonQuery()
        {
            Translate();
            return inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            Translate();
            return inner.ExecuteScalar();
        }

        private void Translate()
        {
            inner.CommandType = CommandType;
            inner.CommandText = CommandText;
            if (CommandType == CommandType.StoredProcedure) AddLeftOut();
            // Text that starts with none of these keywords and is not a procedure call goes to
            // MariaDB unchanged, so T-SQL that MariaDB rejects fails here where SQL Server would
            // run it.
            if (CommandType != CommandType.Text || Statement.IsMatch(CommandText)) return;
            Match call = ProcedureCall.Match(CommandText);
            if (call.Success)
                inner.CommandText = "CALL " + call.Groups["proc"].Value + "(" + call.Groups["args"].Value + ")";
        }

        private void AddLeftOut()
        {
            string[] nombre = CommandText.Split('.');
            string esquema = nombre.Length > 1 ? nombre[0] : connection.Database;
            string[] declarados = Declared.GetOrAdd(esquema + "." + nombre[nombre.Length - 1], _ =>
            {
                using (MySqlCommand cmd = new MySqlCommand("SELECT PARAMETER_NAME FROM information_schema.PARAMETERS " +
                    "WHERE SPECIFIC_SCHEMA = @s AND SPECIFIC_NAME = @n AND ROUTINE_TYPE = 'PROCEDURE' AND PARAMETER_MODE = 'IN'",
                    inner.Connection, inner.Transaction))
                {
                    cmd.Parameters.AddWithValue("@s", esquema);
                    cmd.Parameters.AddWithValue("@n", nombre[nombre.Length - 1]);
                    var lista = new System.Collections.Generic.List<string>();
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read()) lista.Add(reader.GetString(0));
                    return lista.ToArray();
                }
            });
            // Every declared input parameter the call leaves out is sent as NULL; SQL Server
            // instead rejects a call that leaves out a parameter with no default, and uses the
            // declared default when there is one.
            foreach (string declarado in declarados)
                if (!inner.Parameters.Contains(declarado))
                    inner.Parameters.AddWithValue(declarado, DBNull.Value);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class StandInDataAdapter : DbDataAdapter
    {
    }
}
