/*
 * Replaces System.Data.OracleClient on this machine, where no Oracle server or client runs: the
 * connection hands on to Npgsql and a PostgreSQL server. It takes an Oracle connection string:
 * Data Source=host[:port]/database; User ID; Password; Min Pool Size; Max Pool Size; Connection
 * Lifetime (given to Npgsql as its idle lifetime).
 */
using System.Data.Common;
using Npgsql;

namespace System.Data.OracleClient
{
    public sealed class OracleConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner;

        public OracleConnection(string connectionString)
        {
            Inner = new NpgsqlConnection(ToNpgsql(connectionString));
        }

        private static string ToNpgsql(string connectionString)
        {
            DbConnectionStringBuilder oracle = new DbConnectionStringBuilder { ConnectionString = connectionString };
            NpgsqlConnectionStringBuilder pg = new NpgsqlConnectionStringBuilder();
            object value;
            // Data Source is split at / and then at :, where the real client takes a TNS name. For
            // example, db1:5433/wrs gives host db1, port 5433 and database wrs. Of the other
            // keywords, only the five below are carried over.
            if (oracle.TryGetValue("Data Source", out value))
            {
                string[] hostAndDatabase = ((string)value).Split('/');
                string[] hostAndPort = hostAndDatabase[0].Split(':');
                pg.Host = hostAndPort[0];
                if (hostAndPort.Length > 1)
                    pg.Port = int.Parse(hostAndPort[1]);
                if (hostAndDatabase.Length > 1)
                    pg.Database = hostAndDatabase[1];
            }
            if (oracle.TryGetValue("User ID", out value))
                pg.Username = (string)value;
            if (oracle.TryGetValue("Password", out value))
                pg.Password = (string)value;
            if (oracle.TryGetValue("Min Pool Size", out value))
                pg.MinPoolSize = int.Parse((string)value);
            if (oracle.TryGetValue("Max Pool Size", out value))
                pg.MaxPoolSize = int.Parse((string)value);
            if (oracle.TryGetValue("Connection Lifetime", out value))
                pg.ConnectionIdleLifetime = int.Parse((string)value);
            return pg.ConnectionString;
        }

        public override string ConnectionString
        {
            get { return Inner.ConnectionString; }
            set { Inner.ConnectionString = ToNpgsql(value); }
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }

        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return Inner.BeginTransaction(isolationLevel);
        }

        protected override DbCommand CreateDbCommand()
        {
            return new OracleCommand(null, this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
