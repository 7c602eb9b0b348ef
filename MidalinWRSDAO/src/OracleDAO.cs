/*
 * Supplies System.Data.OracleClient objects to GeneralDAO, so the SQL text keeps its colon
 * placeholders, and blob columns are read as OracleLob streams.
 */
using System.Data.Common;
using System.Data.OracleClient;
using Midalin.WRS.Helper;
using Midalin.WRS.Helper.Data;
using System.IO;

namespace Midalin.WRS.DAO
{
    public class OracleDAO : GeneralDAO
    {
        protected override DbConnection GetConnection(string connURL)
        {
            return new OracleConnection(connURL);
        }

        protected override DbParameter GetParameter(string paramName, object paramValue)
        {
            return new OracleParameter(paramName, paramValue);
        }

        protected override DbCommand GetCommand(string sqlTxt, DbConnection dbConn)
        {
            return new OracleCommand(sqlTxt, (OracleConnection) dbConn);
        }

        protected override Stream GetLOB(DbDataReader reader, string field)
        {
            // OracleLob is itself a Stream, so it is returned directly; the cast needs a reader
            // that came from an OracleCommand.
            return ((OracleDataReader)reader).GetOracleLob(reader.GetOrdinal(field));
        }


    }
}
