// Direct access to the test database (wrstest, made by test.sh) to set up rows and read results.
using System;
using System.Collections.Generic;
using System.Text;
using Npgsql;

namespace MidalinWRS.Tests
{
    public static class Db
    {
        /// <summary>
        /// DaoTests compares the parsed chart titles and the written Output copies against these
        /// exact strings.
        /// </summary>
        public const string StyleXml = "<Report><Chart><XAxis><Title>Month</Title></XAxis><YAxis><Title>Amount</Title></YAxis></Chart></Report>";
        public const string DataXml = "<DataSources><Query>select 1</Query></DataSources>";

        private static NpgsqlCommand Command(NpgsqlConnection conn, string sql, object[] values)
        {
            // Parameters are named p0, p1 and so on in argument order, matching @p0 and the others
            // in the SQL. A null argument is sent as DBNull.Value, the ADO.NET form of SQL NULL.
            NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }

        private static NpgsqlConnection Open()
        {
            // A fixed local connection, independent of the program's own database settings, so
            // tests can reset rows before any configuration exists.
            NpgsqlConnection conn = new NpgsqlConnection("Host=127.0.0.1;Database=wrstest;Username=wrs;Password=wrs");
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Each call opens its own connection and returns the first column of the first row. It
        /// gives null when there is no row, as for the TRUNCATE and INSERT statements run through
        /// it.
        /// </summary>
        public static object Scalar(string sql, params object[] values)
        {
            using (NpgsqlConnection conn = Open())
                return Command(conn, sql, values).ExecuteScalar();
        }

        /// <summary>
        /// The report's log messages, oldest first.
        /// </summary>
        public static string[] Messages(int id)
        {
            List<string> messages = new List<string>();
            // The UPT_DT ordering is what makes the result oldest first.
            using (NpgsqlConnection conn = Open())
            using (NpgsqlDataReader reader = Command(conn, "SELECT RPT_GEN_MSG_TX FROM TBL_RG_REPORT_ERROR_LOG WHERE REPORT_INSTANCE_ID = @p0 ORDER BY UPT_DT", new object[] { id }).ExecuteReader())
                while (reader.Read())
                    messages.Add(reader.GetString(0));
            return messages.ToArray();
        }

        /// <summary>
        /// Empties every table and leaves the one tenant ACME.
        /// </summary>
        public static void Reset()
        {
            // All six tables are truncated in one statement, so no foreign key between them blocks
            // the reset.
            Scalar("TRUNCATE TBL_TENANT, TBL_REPORT_DEFINITION, TBL_RG_REPORT_INSTANCE, TBL_RG_REPORT_REVISION, TBL_RG_REPORT_XML, TBL_RG_REPORT_ERROR_LOG");
            Scalar("INSERT INTO TBL_TENANT (TENANT_CD) VALUES (@p0)", "ACME");
        }

        /// <summary>
        /// A report of TID 1 with one revision, its XML and, when definitionCode is not null, a
        /// definition.
        /// </summary>
        public static void AddReport(int id, int revision, string revisionName, string definitionCode)
        {
            // The values are inserted by column position, so they must follow the table's column
            // order. 9 matches the definition row below, and 'Sales definition' is the
            // ReportDefName DaoTests expects.
            Scalar("INSERT INTO TBL_RG_REPORT_INSTANCE VALUES (@p0, 1, @p1, 9, 'Sales definition', 0)", id, "Instance " + id);
            // Revision name may be null. Status starts as '2' and the start time is 5 March 2026
            // 09:00.
            Scalar("INSERT INTO TBL_RG_REPORT_REVISION (REPORT_INSTANCE_ID, REVISION_NB, TID, REPORT_NAME_NM, OUTPUT_FORMAT_CD, ERROR_MESSAGE_FG, START_DT, OUTPUT_LANG_CD, REPORT_STATUS) " +
                "VALUES (@p0, @p1, 1, @p2, 'PDF', 0, @p3, 'EN', '2')", id, revision, revisionName, new DateTime(2026, 3, 5, 9, 0, 0));
            // Style and data XML are stored as UTF-8 bytes, in that order.
            Scalar("INSERT INTO TBL_RG_REPORT_XML VALUES (@p0, @p1, 1, @p2, @p3)", id, revision, Encoding.UTF8.GetBytes(StyleXml), Encoding.UTF8.GetBytes(DataXml));
            // When a conflicting definition row already exists the insert is skipped, so within
            // one test the first definition code added is the one kept.
            if (definitionCode != null)
                Scalar("INSERT INTO TBL_REPORT_DEFINITION VALUES (9, 1, 'PDF', @p0) ON CONFLICT DO NOTHING", definitionCode);
        }

        public static string Status(int id)
        {
            // Gives null when the report has no revision row; the cast only succeeds if the column
            // is text.
            return (string)Scalar("SELECT REPORT_STATUS FROM TBL_RG_REPORT_REVISION WHERE REPORT_INSTANCE_ID = @p0", id);
        }
    }
}
