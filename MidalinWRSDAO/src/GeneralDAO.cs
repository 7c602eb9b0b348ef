/*
 * Loads one report revision's metadata and its style and data XML blobs, records messages and
 * status codes for that revision, renames it after the output file, and works out which tenants
 * may be processed. GetInstance picks the Oracle or SQL Server subclass from configuration. The
 * subclasses supply only provider-specific connection, parameter, command and LOB objects, while
 * all SQL lives here, written with colon placeholders. Every public operation goes through
 * GetConnection, which opens one connection lazily and keeps it in _dbConn until CloseConnection
 * or Dispose clears it. Failures are logged and rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OracleClient;

using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using Midalin.WRS.Crypt;
using Midalin.WRS.Helper;
using Midalin.WRS.Helper.Data;
using log4net;
using System.IO;
using RD = Midalin.WRS.Helper.Data.RD;
using DS = Midalin.WRS.Helper.Data.DS;

namespace Midalin.WRS.DAO
{

    /// <summary>
    /// Subclasses fill in the four abstract factory methods. One instance holds at most one open
    /// connection, and closing the instance, directly or through a using block, releases it.
    /// </summary>
    public abstract class GeneralDAO : IDisposable
    {
        /// <summary>
        /// Values written to ERROR_TYPE_CODE_CD by LogComponentStatusToDB, telling an informational
        /// entry from an error entry.
        /// </summary>
        public static class MessageStatus
        {
            public const string Log = "Log";
            public const string Err = "Err";
        }

        /// <summary>
        /// Values written to REPORT_STATUS by LogReportStatusToDB; they are strings, so they reach
        /// the database exactly as written here.
        /// </summary>
        public static class ReportStatus
        {
            public const string Rendering = "3.4";
            public const string Aborted = "4";
            public const string Completed = "5";
            public const string CompletedCaution = "5.1";
            public const string CompletedWarnErr = "6";
        }

        /// <summary>
        /// Joins instance, revision and XML rows for one instance id, revision number and tenant.
        /// The definition table is joined with LEFT OUTER JOIN, so a row still comes back when the
        /// instance has no matching definition; the RD columns are then null, which is why GetData
        /// checks REPORT_DEFINITION_CODE_CD for DBNull. The revision and instance names are aliased
        /// RVNAME and RINAME so both can be read from the same row.
        /// </summary>
        private const string _sqlGetReportDetails =

            @"SELECT 
                RV.REPORT_NAME_NM RVNAME, 
                RV.OUTPUT_FORMAT_CD,
                RV.ERROR_MESSAGE_FG,
                RV.START_DT,
                RX.REPORT_PROPERTIES_TRANS_BLOB, 
                RX.REPORT_DATA_TRANS_BLOB, 
                RI.REPORT_NAME_NM RINAME, 
                RI.REPORT_DEFINITION_NM RDEFNAME,
                RD.DEFAULT_OUTP_TYPE_CD, 
                RV.OUTPUT_LANG_CD,
                RI.PREVIEW_REPORT_NB,
                RD.REPORT_DEFINITION_CODE_CD
             FROM TBL_RG_REPORT_INSTANCE RI 
                    LEFT OUTER JOIN 
                 TBL_REPORT_DEFINITION RD ON RI.REPORT_DEFINITION_ID = RD.REPORT_DEFINITION_ID AND RI.TID = RD.TID, 
                TBL_RG_REPORT_REVISION RV, 
                TBL_RG_REPORT_XML RX
             WHERE RI.REPORT_INSTANCE_ID = RV.REPORT_INSTANCE_ID 
               AND RX.REPORT_INSTANCE_ID = RI.REPORT_INSTANCE_ID 
               AND RX.REVISION_NB = RV.REVISION_NB 
               AND RI.REPORT_INSTANCE_ID = :REPORT_ID  
               AND RV.REVISION_NB = :VERSION_NUM  
               AND RI.TID = RV.TID 
               AND RV.TID = RX.TID 
               AND RI.TID = :TID
            ";

        /// <summary>
        /// Inserts a new row on every call, so repeated messages for the same revision pile up
        /// instead of replacing each other.
        /// </summary>
        private const string _sqlUpdateErrorLog =
            @"INSERT INTO TBL_RG_REPORT_ERROR_LOG (
                TID, 
                REPORT_INSTANCE_ID,
                REVISION_NB, 
                RPT_GEN_MSG_TX, 
                ERROR_TYPE_CODE_CD, 
                UPT_DT
             ) VALUES (
                :TID, 
                :REPORT_INSTANCE_ID, 
                :REVISION_NB, 
                :RPT_GEN_MSG_TX, 
                :ERROR_TYPE_CODE_CD, 
                :UPT_DT
            )";

        /// <summary>
        /// Sets the status and the update time on the revision row that matches instance, revision
        /// number and tenant.
        /// </summary>
        private const string _sqlUpdateStatus =
            @"UPDATE TBL_RG_REPORT_REVISION
              SET REPORT_STATUS = :REPORT_STATUS, 
                  UPT_DT = :UPT_DT 
              WHERE REPORT_INSTANCE_ID = :REPORT_INSTANCE_ID 
              AND REVISION_NB = :REVISION_NB
              AND TID = :TID";

        /// <summary>
        /// Used first by UpdateReportName to rename the revision row.
        /// </summary>
        private const string _sqlUpdateRevisionName =
          @"UPDATE TBL_RG_REPORT_REVISION
              SET REPORT_NAME_NM = :REPORT_NAME_NM 
              WHERE REPORT_INSTANCE_ID = :REPORT_INSTANCE_ID 
              AND REVISION_NB = :REVISION_NB
              AND TID = :TID";

        /// <summary>
        /// Used second by UpdateReportName; the instance row has no revision number, so only
        /// instance id and tenant select it.
        /// </summary>
        private const string _sqlUpdateInstanceName =
          @"UPDATE TBL_RG_REPORT_INSTANCE
              SET REPORT_NAME_NM = :REPORT_NAME_NM 
              WHERE REPORT_INSTANCE_ID = :REPORT_INSTANCE_ID 
              AND TID = :TID";

        /// <summary>
        /// Reads every tenant code with no filter and no placeholders.
        /// </summary>
        private const string _sqlGetTenants =
            "SELECT T.TENANT_CD FROM TBL_TENANT T";

        /// <summary>
        /// All queries of this instance run on this connection; null means none is open, and
        /// GetConnection opens one on demand.
        /// </summary>
        private DbConnection _dbConn;
        private static readonly log4net.ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Provider hooks: an unopened connection built from a connection string, a parameter whose
        /// name has no prefix, a command bound to the given connection, and a stream over a binary
        /// column of the reader's current row.
        /// </summary>
        protected abstract DbConnection GetConnection(string connURL);
        protected abstract DbParameter GetParameter(string paramName, object paramValue);
        protected abstract DbCommand GetCommand(string sqlTxt, DbConnection dbConn);
        protected abstract Stream GetLOB(DbDataReader reader, string field);

        /// <summary>
        /// Picks the subclass by an exact, case-sensitive match of VRSDbType against "ORACLE" or
        /// "MSSQL"; any other value is logged and thrown. The DAO it returns has no connection open
        /// yet.
        /// </summary>
        public static GeneralDAO GetInstance()
        {
            GeneralDAO rDAO = null;
            String dbType = ConfigurationHelper.GetGlobalValue("VRSDbType");
            if (dbType.Equals("ORACLE"))
            {
                rDAO = new OracleDAO();
            }
            else if (dbType.Equals("MSSQL"))
            {
                rDAO = new MSSQLDAO();
            }
            else
            {
                log.Error("Unknown configuration property for VRSDbType.  It should be either ORACLE or MSSQL");
                throw new Exception("Unknown configuration property for VRSDbType.  It should be either ORACLE or MSSQL");
            }

            return rDAO;
        }

        /// <summary>
        /// The finally block clears the field even when Close throws, so the next GetConnection
        /// builds a fresh connection. A second call does nothing because it sees null.
        /// </summary>
        public void CloseConnection()
        {
            if (_dbConn != null)
            {
                try
                {
                    if (log.IsDebugEnabled) { log.Debug("***Closing DB Connection"); }
                    _dbConn.Close();
                }
                finally
                {
                    _dbConn = null;
                }
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Explicit implementation, so it is reached through IDisposable, for example by a using
        /// block as in DBCache, and it only closes the connection.
        /// </summary>
        void IDisposable.Dispose() { CloseConnection(); }         

        #endregion

        /// <summary>
        /// Returns the cached connection. Only when none exists does it build a connection string
        /// from the VRSDb* configuration keys, create the connection through the subclass, open it
        /// and cache it.
        /// </summary>
        protected DbConnection GetConnection()
        {
            if (log.IsDebugEnabled) { log.Debug(MethodBase.GetCurrentMethod().Name + " started."); }

            if (_dbConn == null)
            {
                //retrieve connection string data from config file
                String sourceServerName = ConfigurationHelper.GetGlobalValue("VRSDbDataSource");
                String userID = ConfigurationHelper.GetGlobalValue("VRSDbUserID");
                String pw = ConfigurationHelper.GetGlobalValue("VRSDbPassword");

                // If password not provided then grab and decrypt the encrytped password.  There is an exception if integrated securty has been requested for MSSql
                if (userID == null || userID == String.Empty)
                {
                    // An empty user ID is accepted only for the exact MSSQLDAO type, which then
                    // gets Integrated Security=SSPI below. Because GetType() is compared exactly,
                    // a class derived from MSSQLDAO would be rejected here.
                    if (GetType() != typeof(MSSQLDAO))
                    {
                        String msg = "User Id must be supplied for Oracle DB connections";
                        log.Error(msg);
                        throw new Exception(msg);
                    }
                }

                else if (pw == null || pw.Equals(String.Empty))
                {
                    // With a user ID but no plain password, the password comes from decrypting
                    // VRSDbEncryptedPassword with the key location in VRSDbEncryptionKeyLocation.
                    // A missing location throws before any connection is attempted.
                    String key = ConfigurationHelper.GetGlobalValue("VRSDbEncryptionKeyLocation");
                    if (key == null || key.Equals(String.Empty))
                    {
                        String msg = "Unable to find location of an encryption key";
                        log.Error(msg);
                        throw new Exception(msg);
                    }
                    pw = AESCryptTool.DecryptString(ConfigurationHelper.GetGlobalValue("VRSDbEncryptedPassword"), key);
                }

                //format db source string
                StringBuilder szConn = new StringBuilder();
                // Keys are appended in a fixed order: Data Source, then User ID and Password or
                // Integrated Security, then the optional pool settings.
                szConn.Append("Data Source=" + sourceServerName + ";");
                if (userID != null && userID != String.Empty)
                {
                    szConn.Append("User ID=" + userID + ";");
                    // A user ID whose password is still empty adds no Password key at all.
                    if (pw != null && pw != String.Empty)
                    {
                        szConn.Append("Password=" + pw + ";");
                    }
                }
                else
                {
                    szConn.Append("Integrated Security=SSPI;");
                }

                // Each pool setting is appended only when its configuration key is non-empty. Its
                // value is passed through as written, so the provider validates it when the
                // connection is created.
                if (ConfigurationHelper.GetGlobalValue("VRSDbMinPoolSize") != null && ConfigurationHelper.GetGlobalValue("VRSDbMinPoolSize") != "")
                {
                    szConn.Append("Min Pool Size=" + ConfigurationHelper.GetGlobalValue("VRSDbMinPoolSize") + ";");
                }
                if (ConfigurationHelper.GetGlobalValue("VRSDbMaxPoolSize") != null && ConfigurationHelper.GetGlobalValue("VRSDbMaxPoolSize") != "")
                {
                    szConn.Append("Max Pool Size=" + ConfigurationHelper.GetGlobalValue("VRSDbMaxPoolSize") + ";");
                }
                if (ConfigurationHelper.GetGlobalValue("VRSDbConnectionLifetime") != null && ConfigurationHelper.GetGlobalValue("VRSDbConnectionLifetime") != "")
                {
                    szConn.Append("Connection Lifetime=" + ConfigurationHelper.GetGlobalValue("VRSDbConnectionLifetime") + ";");
                }

                if (log.IsDebugEnabled) { log.Debug("***Opening New DB Connection"); }
                _dbConn = GetConnection(szConn.ToString());
                _dbConn.Open();
            }

            return _dbConn;
        }

        /// <summary>
        /// Fills reportDetails from the first matching row. It sets the metadata fields and the
        /// start date, then style and data object models built from the two blobs, or from test
        /// files when IsDebug is "1". ReportId, RevisionNo and TenancyId must be set before the
        /// call, and RootFolder as well when CreateOutputXMLFiles is "1". No row throws. If
        /// reportDetails.HasErrors is set after loading, the error is logged to the database and a
        /// MidalinFatalException is thrown.
        /// </summary>
        public void GetData(ReportDetails reportDetails)
        {
            if (log.IsInfoEnabled) { log.Info(MethodBase.GetCurrentMethod().Name + " started for id=" + reportDetails.ReportId + ", version=" + reportDetails.RevisionNo + ", TID=" + reportDetails.TenancyId); }

            try
            {
                DbConnection conn = GetConnection();
                // SQL Server marks named parameters with @, so every colon in the text is swapped.
                // This works because these statements contain colons only as placeholders; the
                // same swap is used by every method below.
                DbCommand dbCmd = GetCommand(this is MSSQLDAO ? _sqlGetReportDetails.Replace(':','@') : _sqlGetReportDetails, conn);
                dbCmd.Parameters.Add(GetParameter("REPORT_ID", reportDetails.ReportId));
                dbCmd.Parameters.Add(GetParameter("VERSION_NUM", reportDetails.RevisionNo));
                dbCmd.Parameters.Add(GetParameter("TID", reportDetails.TenancyId));

                using (DbDataReader reader = dbCmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        // Only the first row is read; any further rows for the same keys are
                        // ignored.
                        reader.Read();
                        reportDetails.OutputFormat = reader.GetString(reader.GetOrdinal("OUTPUT_FORMAT_CD"));
                        // Numeric columns are read as decimal and narrowed to int.
                        reportDetails.ErrorMessageFlag = (int)reader.GetDecimal(reader.GetOrdinal("ERROR_MESSAGE_FG"));
                        // always use the name of the work version
                        try
                        {
                            // The revision name is preferred. If reading it throws, for example on
                            // DBNull, the instance name is used instead.
                            reportDetails.ReportName = reader.GetString(reader.GetOrdinal("RVNAME"));
                        }
                        catch 
                        {
                            reportDetails.ReportName = reader.GetString(reader.GetOrdinal("RINAME"));
                        }
                        reportDetails.ReportDefName = reader.GetString(reader.GetOrdinal("RDEFNAME"));
                        reportDetails.OutputLang = reader.GetString(reader.GetOrdinal("OUTPUT_LANG_CD"));
                        reportDetails.RequestType = (int)reader.GetDecimal(reader.GetOrdinal("PREVIEW_REPORT_NB"));
                        // The definition code is null when the outer join found no definition, and
                        // RepDefCd then keeps whatever value it already had.
                        if (!reader.IsDBNull(reader.GetOrdinal("REPORT_DEFINITION_CODE_CD")))
                            reportDetails.RepDefCd = reader.GetString(reader.GetOrdinal("REPORT_DEFINITION_CODE_CD"));
                        DateTime dt = reader.GetDateTime(reader.GetOrdinal("START_DT"));
                        // Day, month and year without zero padding: day 5 of month 3 gives "5-3-"
                        // followed by the year.
                        reportDetails.StartDate = string.Format("{0}-{1}-{2}", dt.Day, dt.Month, dt.Year);

                        if (log.IsInfoEnabled) { log.Info("Found data/style XML for " + reportDetails); }

                        // In debug mode the blobs are ignored and fixed style and data files are
                        // loaded from _TestXML under ConfigPath.
                        if (ConfigurationHelper.GetGlobalValue("IsDebug") == "1")
                         {
                             reportDetails.RDOStyle = (RD.VRSReport)UtilityHelper.ReadFileToRDO(GlobalVariables.Instance.ConfigPath + @"_TestXML\XMLStyle.xml", true);
                             reportDetails.RDOData = (DS.VRSDataSources)UtilityHelper.ReadFileToRDO(GlobalVariables.Instance.ConfigPath + @"_TestXML\XMLData.xml", false);
                         }
                         else
                         {
                             // output the XML files
                             if (ConfigurationHelper.GetGlobalValue("CreateOutputXMLFiles") == "1")
                             {

                                 // The names combine report id and report name under RootFolder;
                                 // id 42 with name "Sales" gives Style_42_Sales.xml and
                                 // Data_42_Sales.xml.
                                 string styleName = UtilityHelper.PathCombine(reportDetails.RootFolder, "Style_" + reportDetails.ReportId + "_" + reportDetails.ReportName + ".xml");
                                 string dataName = UtilityHelper.PathCombine(reportDetails.RootFolder, "Data_" + reportDetails.ReportId + "_" + reportDetails.ReportName + ".xml");

                                 // GetLOB is called here for the file copy and again below for
                                 // deserialization, so each use gets its own stream from the
                                 // reader.
                                 UtilityHelper.WriteStreamToFile(GetLOB(reader, "REPORT_PROPERTIES_TRANS_BLOB"), styleName);
                                 UtilityHelper.WriteStreamToFile(GetLOB(reader, "REPORT_DATA_TRANS_BLOB"), dataName);

                             }

                             // serialize to RDO objects
                             reportDetails.RDOStyle = (RD.VRSReport)UtilityHelper.ReadBlobToRDO(GetLOB(reader, "REPORT_PROPERTIES_TRANS_BLOB"), true);
                             reportDetails.RDOData = (DS.VRSDataSources)UtilityHelper.ReadBlobToRDO(GetLOB(reader, "REPORT_DATA_TRANS_BLOB"), false);
                         }

                        // The message goes into the error log table before the fatal exception is
                        // thrown; the catch below then also writes it to log4net and rethrows it.
                        if (reportDetails.HasErrors)
                        {
                            this.LogComponentErrToDB(reportDetails, reportDetails.ErrorMessage);
                            throw new MidalinFatalException(reportDetails.ErrorMessage);
                        }

                    }
                    else
                    {
                        // No row for the id, revision and tenant is treated as an error, not as an
                        // empty result.
                        log.Error("No report details found for id=" + reportDetails.ReportId + ", version=" + reportDetails.RevisionNo + ", TID=" + reportDetails.TenancyId);
                        throw new Exception("No report details found for id=" + reportDetails.ReportId + ", version=" + reportDetails.RevisionNo + ", TID=" + reportDetails.TenancyId);

                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error in GetData: " + ex.Message + ", for " + reportDetails, ex);
                // The same exception object is rethrown, so callers still see its original type,
                // such as MidalinFatalException.
                throw ex;
            }
        }

        /// <summary>
        /// These four overloads differ only in where tenant, report and revision come from
        /// (ReportDetails or ReportMsg) and in the type code they pass, Log or Err.
        /// </summary>
        public void LogComponentLogToDB(ReportDetails reportDetails, string message)
        {
            LogComponentStatusToDB(reportDetails.TenancyId, reportDetails.ReportId, reportDetails.RevisionNo, message, MessageStatus.Log);
        }

        public void LogComponentLogToDB(ReportMsg reportMsg, string message)
        {
            LogComponentStatusToDB(reportMsg.TID, reportMsg.ReportID, reportMsg.RevisionNo, message, MessageStatus.Log);
        }

        public void LogComponentErrToDB(ReportDetails reportDetails, string message)
        {
            LogComponentStatusToDB(reportDetails.TenancyId, reportDetails.ReportId, reportDetails.RevisionNo, message, MessageStatus.Err);
        }

        public void LogComponentErrToDB(ReportMsg reportMsg, string message)
        {
            LogComponentStatusToDB(reportMsg.TID, reportMsg.ReportID, reportMsg.RevisionNo, message, MessageStatus.Err);
        }

        // logging to the DB may help for debugging/support purposes
        public void LogComponentStatusToDB(int tid, int repId, int revNo, string message, string status)
        {
            // limit the length of the message so it fits in the table
            if (message.Length > 254)
            {
                // Messages longer than 254 characters are cut to their first 253; a 300-character
                // message becomes 253, while one of exactly 254 stays whole. Length is read before
                // the try block, so the message must not be null.
                message = message.Substring(0, 253);
            }
            try
            {
                DbConnection conn = GetConnection();
                DbCommand dbCmd = GetCommand(this is MSSQLDAO ? _sqlUpdateErrorLog.Replace(':','@') : _sqlUpdateErrorLog, conn);
                dbCmd.Parameters.Add(GetParameter("TID", tid));
                dbCmd.Parameters.Add(GetParameter("REPORT_INSTANCE_ID", repId));
                dbCmd.Parameters.Add(GetParameter("REVISION_NB", revNo));
                dbCmd.Parameters.Add(GetParameter("RPT_GEN_MSG_TX", message));
                dbCmd.Parameters.Add(GetParameter("ERROR_TYPE_CODE_CD", status));
                // The timestamp comes from this process's local clock, not from the database.
                dbCmd.Parameters.Add(GetParameter("UPT_DT", DateTime.Now));
                dbCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                log.Error("Error in LogComponentStatusToDB: " + ex.Message + ", for report Instance " + repId, ex);
                throw ex;
            }
        }


        /// <summary>
        /// Both overloads only unpack the tenant, report and revision keys and forward them to the
        /// int version.
        /// </summary>
        public void LogReportStatusToDB(ReportMsg reportMsg, string status)
        {
            LogReportStatusToDB(reportMsg.TID, reportMsg.ReportID, reportMsg.RevisionNo, status);
        }

        public void LogReportStatusToDB(ReportDetails reportDetails, string status)
        {
            LogReportStatusToDB(reportDetails.TenancyId, reportDetails.ReportId, reportDetails.RevisionNo, status);
        }

        /// <summary>
        /// If the key combination matches no row, the update changes nothing and the affected-row
        /// count is not checked, so the call still returns normally.
        /// </summary>
        public void LogReportStatusToDB(int tid, int repId, int revNo, string status)
        {
            try
            {
                DbConnection conn = GetConnection();
                DbCommand dbCmd = GetCommand(this is MSSQLDAO ? _sqlUpdateStatus.Replace(':','@') : _sqlUpdateStatus, conn);
                dbCmd.Parameters.Add(GetParameter("TID", tid));
                dbCmd.Parameters.Add(GetParameter("REPORT_INSTANCE_ID", repId));
                dbCmd.Parameters.Add(GetParameter("REVISION_NB", revNo));
                dbCmd.Parameters.Add(GetParameter("REPORT_STATUS", status));
                dbCmd.Parameters.Add(GetParameter("UPT_DT", DateTime.Now));
                dbCmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                log.Error("Error in LogReportStatusToDB: " + ex.Message + ", for report Instance " + repId, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Stores the file-name part of OutFilePath as the report name, first on the revision row
        /// and then on the instance row; a path ending in out\Sales_42.pdf stores Sales_42.pdf. The
        /// two statements run one after the other on the shared connection, so if the second fails
        /// the first has already been applied.
        /// </summary>
        public void UpdateReportName(ReportDetails reportDetails)
        {
            try
            {
                DbConnection conn = GetConnection();
                // extract name from out file name path
                string fileName = new FileInfo(reportDetails.OutFilePath).Name;

                DbCommand dbCmd = GetCommand(this is MSSQLDAO ? _sqlUpdateRevisionName.Replace(':','@') : _sqlUpdateRevisionName, conn);
                dbCmd.Parameters.Add(GetParameter("TID", reportDetails.TenancyId));
                dbCmd.Parameters.Add(GetParameter("REPORT_INSTANCE_ID", reportDetails.ReportId));
                dbCmd.Parameters.Add(GetParameter("REVISION_NB", reportDetails.RevisionNo));
                dbCmd.Parameters.Add(GetParameter("REPORT_NAME_NM", fileName));
                dbCmd.ExecuteNonQuery();

                dbCmd = GetCommand(this is MSSQLDAO ? _sqlUpdateInstanceName.Replace(':','@') : _sqlUpdateInstanceName, conn);
                dbCmd.Parameters.Add(GetParameter("TID", reportDetails.TenancyId));
                dbCmd.Parameters.Add(GetParameter("REPORT_INSTANCE_ID", reportDetails.ReportId));
                dbCmd.Parameters.Add(GetParameter("REPORT_NAME_NM", fileName));
                dbCmd.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                log.Error("Error in GetData: " + ex.Message + ", for report Instance " + reportDetails, ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads WRSTenancies, which defaults to "". An empty value returns an empty list without
        /// touching the database, "ALL" returns every tenant in the database, and any other value
        /// is treated as a comma-separated list to filter.
        /// </summary>
        public List<string> GetAllowedTenancies()
        {
            List<string> tcys = new List<string>();

            string tcyString = ConfigurationHelper.GetGlobalValue("WRSTenancies", "");

            // if there are configured tenancys, check to see if they are valid tenancies based on the configured tenancy
            // list in the TBL_TENANT table.

            if (!tcyString.Equals(""))
            {

                // The database list is loaded before the "ALL" check, so a filtered list also
                // needs at least one tenant row, or GetDBTenancyList throws.
                List<string> dbTcyList = GetDBTenancyList();

                if (tcyString.Equals("ALL"))
                {
                    tcys = dbTcyList;
                }
                else
                {
                    // Entries are not trimmed: "A, B" yields "A" and " B", and " B" must then
                    // match both a folder and a tenant code exactly. An entry is kept only if it
                    // is non-empty, has a folder at ConfigPath plus GetTenancyFolder, and appears
                    // in TBL_TENANT. An entry listed twice in the configuration is added twice.
                    foreach (string tcy in tcyString.Split(','))
                    {
                        if (tcy != null && tcy.Length > 0 && Directory.Exists(GlobalVariables.Instance.ConfigPath + UtilityHelper.GetTenancyFolder(tcy)) && dbTcyList.Contains(tcy))
                        {
                            tcys.Add(tcy);
                        }
                    }
                }


            }


            return tcys;
        }

        /// <summary>
        /// Returns every TENANT_CD in reader order. An empty table is treated as an error rather
        /// than returned as an empty list.
        /// </summary>
        public List<string> GetDBTenancyList()
        {
            List<string> tcys = new List<string>();

            try
            {
                DbConnection conn = GetConnection();
                // build list of valid tenancies
                DbCommand cmd = GetCommand(this is MSSQLDAO ?_sqlGetTenants.Replace(':','@') : _sqlGetTenants, conn);

                using (DbDataReader drdr = cmd.ExecuteReader())
                {
                    if (drdr.HasRows)
                    {
                        while (drdr.Read())
                        {
                            tcys.Add(drdr.GetString(drdr.GetOrdinal("TENANT_CD")));
                        }

                    }
                    else
                    {
                        log.Error("No tenants found in TBL_TENANT");
                        throw new Exception("No tenants found in TBL_TENANT");
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("Error in GetTenancyList: " + ex.Message, ex);
                throw ex;
            }

            return tcys;
        }

    }
}
