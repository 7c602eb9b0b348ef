/*
 * Tests the report data access class against the wrstest database. Each test sets configuration
 * through TestRoot and fills rows with Db. It then calls GeneralDAO inside a using block and
 * checks either the filled ReportDetails or the rows read back through Db. Tenancy and connection
 * tests also check the failures: an empty tenant table, and an unknown database type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using Midalin.WRS.DAO;
using Midalin.WRS.Helper;
using Midalin.WRS.Helper.Data;
using Xunit;

namespace MidalinWRS.Tests
{
    public class DaoTests
    {
        /// <summary>
        /// TID 1 and tenancy ACME match the rows Db.AddReport writes; the DAO is disposed before
        /// the filled details are returned.
        /// </summary>
        private static ReportDetails Load(int id, int revision)
        {
            ReportDetails details = new ReportDetails(1, "ACME", id, revision);
            using (GeneralDAO dao = GeneralDAO.GetInstance())
            {
                dao.GetData(details);
            }
            return details;
        }

        [Fact]
        public void GetData_FillsReportDetailsFromTheReportRow()
        {
            TestRoot.WithDatabase();
            Db.Reset();
            Db.AddReport(42, 2, "Sales", "SALES");

            ReportDetails details = Load(42, 2);
            Assert.Equal("PDF", details.OutputFormat);
            Assert.Equal("Sales", details.ReportName);
            // This name comes from the instance row AddReport inserts, not from the revision row,
            // which carries "Sales".
            Assert.Equal("Sales definition", details.ReportDefName);
            Assert.Equal("EN", details.OutputLang);
            Assert.Equal("SALES", details.RepDefCd);
            // AddReport stores a start time of 5 March 2026 09:00, so the expected text is
            // day-month-year without zero padding and without the time.
            Assert.Equal("5-3-2026", details.StartDate);
            // Month is the XAxis title inside Db.StyleXml, so this proves the stored style bytes
            // were parsed into RDOStyle.
            Assert.Equal("Month", details.RDOStyle.Charts[0].XAxis.Title);
            Assert.NotNull(details.RDOData);
        }

        [Fact]
        public void GetData_FallsBackToTheInstanceNameWithoutADefinitionAndThrowsWithoutARow()
        {
            TestRoot.WithDatabase();
            Db.Reset();
            Db.AddReport(43, 1, null, null);

            ReportDetails details = Load(43, 1);
            // With a null revision name the expected name falls back to the instance row's
            // "Instance 43". RepDefCd stays null because no definition row was added.
            Assert.Equal("Instance 43", details.ReportName);
            Assert.Null(details.RepDefCd);
            // Revision 2 of report 43 was never inserted, so GetData is expected to throw a plain
            // Exception rather than return empty details.
            Exception e = Assert.Throws<Exception>(() => Load(43, 2));
            Assert.StartsWith("No report details found", e.Message);
        }

        [Fact]
        public void GetData_WritesXmlCopiesOrReadsTestXml()
        {
            // With CreateOutputXMLFiles set to 1, the stored blobs are expected to be copied under
            // Output/, named after the report id and report name.
            TestRoot root = TestRoot.WithDatabase(new Dictionary<string, string> { { "CreateOutputXMLFiles", "1" } });
            Db.Reset();
            Db.AddReport(44, 1, "Sales", "SALES");
            Load(44, 1);
            Assert.Equal(Db.StyleXml, File.ReadAllText(root.Path + "Output/Style_44_Sales.xml"));
            Assert.Equal(Db.DataXml, File.ReadAllText(root.Path + "Output/Data_44_Sales.xml"));

            // With IsDebug set, the XML is expected to come from the _TestXML files rather than
            // the database. The YAxis title Debug appears only in the file, so reading it proves
            // the file won.
            root = TestRoot.WithDatabase(new Dictionary<string, string> { { "IsDebug", "1" } });
            Directory.CreateDirectory(root.Path + "_TestXML");
            File.WriteAllText(root.Path + "_TestXML/XMLStyle.xml", "<Report><Chart><YAxis><Title>Debug</Title></YAxis></Chart></Report>");
            File.WriteAllText(root.Path + "_TestXML/XMLData.xml", Db.DataXml);
            Assert.Equal("Debug", Load(44, 1).RDOStyle.Charts[0].YAxis.Title);
        }

        [Fact]
        public void LogAndStatusCallsChangeTheRows()
        {
            TestRoot.WithDatabase();
            Db.Reset();
            Db.AddReport(45, 1, "Sales", "SALES");
            ReportDetails details = new ReportDetails(1, "ACME", 45, 1);
            details.OutFilePath = Path.Combine(Path.GetTempPath(), "Sales_45.pdf");
            using (GeneralDAO dao = GeneralDAO.GetInstance())
            {
                dao.LogComponentLogToDB(details, "started");
                // The error text is 300 characters but is expected to be stored cut to 253. The
                // 254-character log message below is expected to be kept whole.
                dao.LogComponentErrToDB(new ReportMsg(1, "ACME", 45, 2, 1, 0, true), new string('x', 300));
                dao.LogComponentLogToDB(details, new string('y', 254));
                dao.LogReportStatusToDB(details, "3.4");
                // The name expected in both the revision row and the instance row is the file name
                // of OutFilePath, without its folder.
                dao.UpdateReportName(details);
            }
            Assert.Equal("Log", Db.Scalar("SELECT ERROR_TYPE_CODE_CD FROM TBL_RG_REPORT_ERROR_LOG WHERE RPT_GEN_MSG_TX = @p0", "started"));
            Assert.Equal(253, Db.Scalar("SELECT LENGTH(RPT_GEN_MSG_TX) FROM TBL_RG_REPORT_ERROR_LOG WHERE ERROR_TYPE_CODE_CD = @p0", "Err"));
            Assert.Equal(254, Db.Scalar("SELECT LENGTH(RPT_GEN_MSG_TX) FROM TBL_RG_REPORT_ERROR_LOG WHERE RPT_GEN_MSG_TX LIKE @p0", "y%"));
            Assert.Equal("3.4", Db.Status(45));
            Assert.Equal("Sales_45.pdf", Db.Scalar("SELECT REPORT_NAME_NM FROM TBL_RG_REPORT_REVISION"));
            Assert.Equal("Sales_45.pdf", Db.Scalar("SELECT REPORT_NAME_NM FROM TBL_RG_REPORT_INSTANCE"));
        }

        /// <summary>
        /// A fresh root gets a NOROW folder that has no tenant row, so the filter's folder test and
        /// its row test can be told apart.
        /// </summary>
        private static List<string> Allowed(string tenancies)
        {
            TestRoot root = TestRoot.WithDatabase(new Dictionary<string, string> { { "WRSTenancies", tenancies } });
            Directory.CreateDirectory(root.Path + "NOROW");
            using (GeneralDAO dao = GeneralDAO.GetInstance())
            {
                return dao.GetAllowedTenancies();
            }
        }

        [Fact]
        public void GetAllowedTenancies_KeepsTenanciesWithAFolderAndARow()
        {
            Db.Reset();
            Db.Scalar("INSERT INTO TBL_TENANT (TENANT_CD) VALUES (@p0), (@p1)", "NOFOLDER", "NOROW2");
            // An empty WRSTenancies setting gives no tenancies at all.
            Assert.Empty(Allowed(""));
            // ALL is expected to return every tenant row, even NOFOLDER, so the folder check does
            // not apply there.
            Assert.Equal(new[] { "ACME", "NOFOLDER", "NOROW2" }, Allowed("ALL").ToArray());
            // Only ACME is kept. NOFOLDER has no folder, NOROW has no row, and neither the empty
            // entry nor ACME2 survives.
            Assert.Equal(new[] { "ACME" }, Allowed("ACME,NOFOLDER,NOROW,,ACME2").ToArray());

            Db.Scalar("DELETE FROM TBL_TENANT");
            Exception e = Assert.Throws<Exception>(() => Allowed("ACME"));
            Assert.Equal("No tenants found in TBL_TENANT", e.Message);
        }

        [Fact]
        public void DBCache_ListsTheAllowedTenancies()
        {
            TestRoot.WithDatabase();
            Db.Reset();
            Assert.Equal(new[] { "ACME" }, DBCache.Instance.TenancyList.ToArray());
            // Two reads return the same list object, so DBCache hands out one cached list rather
            // than building a new one per read.
            Assert.Same(DBCache.Instance.TenancyList, DBCache.Instance.TenancyList);
        }

        [Fact]
        public void GetInstance_ConnectsWithTheEncryptedPasswordAndRejectsUnknownTypes()
        {
            TestRoot root = TestRoot.WithDatabase();
            string key = root.Path + "wrs.key";
            File.WriteAllText(key, "00112233445566778899aabbccddeeff00112233445566778899aabbccddeeff\n");
            string encrypted;
            using (Aes aes = Aes.Create())
            {
                aes.Key = new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x99, 0xaa, 0xbb, 0xcc, 0xdd, 0xee, 0xff,
                    0x00, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88, 0x99, 0xaa, 0xbb, 0xcc, 0xdd, 0xee, 0xff };
                byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(Encoding.UTF8.GetBytes("wrs"), 0, 3);
                // The encrypted password is Base64 of the 16-byte IV followed by the AES
                // ciphertext, with the .NET defaults CBC and PKCS7. The DAO therefore has to split
                // the IV off before decrypting.
                encrypted = Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
            // The plain password is emptied, so the connection used by Load can only succeed
            // through the decrypted password.
            root = TestRoot.WithDatabase(new Dictionary<string, string> {
                { "VRSDbPassword", "" }, { "VRSDbEncryptedPassword", encrypted }, { "VRSDbEncryptionKeyLocation", key } });
            Db.Reset();
            Db.AddReport(46, 1, "Sales", null);
            Assert.Equal("Sales", Load(46, 1).ReportName);

            // An unknown VRSDbType is expected to make GetInstance throw.
            TestRoot.WithDatabase(new Dictionary<string, string> { { "VRSDbType", "DB2" } });
            Assert.Throws<Exception>(() => GeneralDAO.GetInstance());
        }
    }
}
