/*
 * Supplies SQL Server objects to GeneralDAO: connections, parameters and commands from
 * System.Data.SqlClient, and binary columns read as SqlBytes streams. The casts assume the
 * connection and reader were created by these same methods.
 */
using System.Data.Common;
using System.Data.SqlClient;
using Midalin.WRS.Helper;
using Midalin.WRS.Helper.Data;
using System.IO;

namespace Midalin.WRS.DAO
{
    public class MSSQLDAO : GeneralDAO
    {
        protected override DbConnection GetConnection(string connURL)
        {
            return new SqlConnection(connURL);
        }

        protected override DbParameter GetParameter(string paramName, object paramValue)
        {
            return new SqlParameter(paramName, paramValue);
        }

        protected override DbCommand GetCommand(string sqlTxt, DbConnection dbConn)
        {
            return new SqlCommand(sqlTxt, (SqlConnection) dbConn);
        }

        protected override Stream GetLOB(DbDataReader reader, string field)
        {
            // The blob comes back as the Stream of the SqlBytes value at the named column's
            // ordinal.
            return ((SqlDataReader)reader).GetSqlBytes(reader.GetOrdinal(field)).Stream;
        }
    }
}
