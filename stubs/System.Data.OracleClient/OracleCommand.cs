/*
 * Replaces System.Data.OracleClient's command on this machine (see OracleConnection): runs the
 * statement, with its :NAME placeholders, through Npgsql.
 */
using System.Data.Common;
using Npgsql;

namespace System.Data.OracleClient
{
    public sealed class OracleCommand : DbCommand
    {
        private readonly NpgsqlCommand _inner;
        private OracleConnection _connection;

        public OracleCommand(string commandText, OracleConnection connection)
        {
            // A null connection throws here because connection.Inner is read at once, whereas the
            // real OracleCommand accepts a null connection.
            _inner = new NpgsqlCommand(commandText, connection.Inner);
            _connection = connection;
        }

        public override string CommandText { get { return _inner.CommandText; } set { _inner.CommandText = value; } }
        public override int CommandTimeout { get { return _inner.CommandTimeout; } set { _inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return _inner.CommandType; } set { _inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return _inner.UpdatedRowSource; } set { _inner.UpdatedRowSource = value; } }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set
            {
                _connection = (OracleConnection)value;
                _inner.Connection = _connection.Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection { get { return _inner.Parameters; } }
        /// <summary>
        /// Transactions are Npgsql's own: the getter returns an NpgsqlTransaction, not an
        /// OracleTransaction, and the setter casts to one.
        /// </summary>
        protected override DbTransaction DbTransaction { get { return _inner.Transaction; } set { _inner.Transaction = (NpgsqlTransaction)value; } }

        public override void Cancel() { _inner.Cancel(); }
        public override int ExecuteNonQuery() { return _inner.ExecuteNonQuery(); }
        public override object ExecuteScalar() { return _inner.ExecuteScalar(); }
        public override void Prepare() { _inner.Prepare(); }

        protected override DbParameter CreateDbParameter()
        {
            return new OracleParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new OracleDataReader(_inner.ExecuteReader(behavior));
        }
    }

    /// <summary>
    /// Replaces System.Data.OracleClient's parameter: an Npgsql parameter named without a prefix.
    /// </summary>
    public sealed class OracleParameter : NpgsqlParameter
    {
        public OracleParameter()
        {
        }

        public OracleParameter(string name, object value) : base(name, value)
        {
        }
    }

    /// <summary>
    /// Replaces System.Data.OracleClient's LOB: a stream over the bytes of a binary column.
    /// </summary>
    public sealed class OracleLob : IO.MemoryStream
    {
        internal OracleLob(byte[] bytes) : base(bytes, false)
        {
        }
    }
}
