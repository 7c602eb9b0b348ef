/*
 * Runs the report service end to end against the test database and queues, then checks the
 * finaliser, generator and restart helper one at a time. The first test seeds reports, stale files
 * and queued requests, then starts WRSFramework and sends more requests. It polls the database
 * until every report reaches its expected status, then checks output names, logged messages and
 * that both queues drain. The later tests build ReportDetails or ReportMsg objects by hand and
 * call Invoke on the worker classes directly, asserting on status values, log rows and queue
 * contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Midalin.WRS.DAO;
using Midalin.WRS.Helper;
using Midalin.WRS.Helper.Data;
using Midalin.WRS.ThreadHelper;
using Xunit;

namespace MidalinWRS.Tests
{
    public class WrsTests
    {
        private static ReportMsg Request(int reportId, string tenancy = "ACME")
        {
            return new ReportMsg(1, tenancy, reportId, 3, 1, 0, true);
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 100 ms and fails with "timed out" once 30 seconds pass without the
            // condition holding.
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(100);
            }
        }

        private static long Count(string sql, params object[] values)
        {
            // The unboxing cast needs Db.Scalar to return a long; any other numeric type throws
            // InvalidCastException.
            return (long)Db.Scalar(sql, values);
        }

        [Fact]
        public void Wrs_RendersRecoversResubmitsAndRejectsRequests()
        {
            TestRoot root = TestRoot.WithDatabase();
            // ACME has no bottom pool: a request below its lowest enabled pool goes to the nearest above.
            Dictionary<string, string> poolSizes = TestRoot.PoolSizes();
            poolSizes["MaxThreadsBottom"] = "0";
            root.WriteConfig("ACME/Local.config", poolSizes);
            Db.Reset();
            foreach (int id in new[] { 50, 51, 52, 54, 55 })
                Db.AddReport(id, 1, "Sales" + id, "SALES");
            Db.AddReport(53, 1, "Sales", "SALES");
            // Report 53 loses its XML row, so every attempt to render it fails.
            Db.Scalar("DELETE FROM TBL_RG_REPORT_XML WHERE REPORT_INSTANCE_ID = @p0", 53);
            // The stale restart and output files, request 50 left in the processing queue and
            // request 51 already in the in-queue all show what Initialize clears and recovers.
            File.WriteAllText(root.Path + "Input/old.restart", "");
            File.WriteAllText(root.Path + "Output/old.pdf", "");
            MSMQHelper.SendMessageToQueue("ProcessingQueueName", Request(50));
            MSMQHelper.SendMessageToQueue("InQueueName", Request(51));

            WRSFramework.Initialize();
            try
            {
                Assert.False(File.Exists(root.Path + "Input/old.restart"));
                Assert.False(File.Exists(root.Path + "Output/old.pdf"));
                MSMQHelper.SendMessageToQueue("InQueueName", Request(52));
                MSMQHelper.SendMessageToQueue("InQueueName", Request(53));
                MSMQHelper.SendMessageToQueue("InQueueName", Request(54, "OTHER"));
                // Request 55 passes 0 as the fourth argument where the others pass 3, and it still
                // completes.
                MSMQHelper.SendMessageToQueue("InQueueName", new ReportMsg(1, "ACME", 55, 0, 1, 0, true));

                // Reports 50, 51, 52 and 55 must finish with "5", and 53 (failed render) and 54
                // (tenancy OTHER) with "4".
                WaitFor(() => Db.Status(50) == "5" && Db.Status(51) == "5" && Db.Status(52) == "5" && Db.Status(53) == "4" && Db.Status(54) == "4" && Db.Status(55) == "5");
                WaitFor(() => MSMQHelper.GetQueueRef("InQueueName").GetAllMessages().Length == 0
                    && MSMQHelper.GetQueueRef("ProcessingQueueName").GetAllMessages().Length == 0);

                Assert.Equal("Sales52.pdf", Db.Scalar("SELECT REPORT_NAME_NM FROM TBL_RG_REPORT_INSTANCE WHERE REPORT_INSTANCE_ID = @p0", 52));
                Assert.True(File.Exists(root.Path + "Output/Sales52.pdf"));
                Assert.Equal(new[] { "WRS Rendering Started", "Document Creation Completed", "WRS Rendering Completed" },
                    Db.Messages(52));
                // Report 53 is resubmitted three times and then aborted once; report 54 is refused
                // with no log rows at all.
                Assert.Equal(3, Count("SELECT COUNT(*) FROM TBL_RG_REPORT_ERROR_LOG WHERE REPORT_INSTANCE_ID = 53 AND RPT_GEN_MSG_TX = @p0", "WRS Rendering Aborted. Resubmitting."));
                Assert.Equal(1, Count("SELECT COUNT(*) FROM TBL_RG_REPORT_ERROR_LOG WHERE REPORT_INSTANCE_ID = 53 AND RPT_GEN_MSG_TX = @p0", "WRS Rendering Aborted."));
                Assert.Equal(0, Count("SELECT COUNT(*) FROM TBL_RG_REPORT_ERROR_LOG WHERE REPORT_INSTANCE_ID = @p0", 54));
            }
            finally
            {
                // Runs even when an assertion fails, so the processor stops before the next test
                // rebuilds the shared settings.
                MSMQMessageProcessor.GetInstance().ShutDown();
            }
        }

        /// <summary>
        /// Adds the report to the database, loads its data and renders it with the DAO, which the
        /// using block disposes afterwards.
        /// </summary>
        private static ReportDetails Rendered(int id, TestRoot root)
        {
            Db.AddReport(id, 1, "Sales", "SALES");
            ReportDetails details = new ReportDetails(1, "ACME", id, 1);
            using (GeneralDAO dao = GeneralDAO.GetInstance())
            {
                dao.GetData(details);
                RendererController.RenderBasic(details, dao);
            }
            return details;
        }

        [Fact]
        public void Finaliser_RecordsWarningsCautionsAndResubmitsOnError()
        {
            TestRoot root = TestRoot.WithDatabase();
            Db.Reset();
            ReportDetails warned = Rendered(60, root);
            warned.HasWarnings = true;
            warned.HasCautions = true;
            // Warnings and cautions together give status "6"; cautions alone, below, give "5.1".
            new ReportFinaliserThread(warned, Request(60)).Invoke();
            Assert.Equal("6", Db.Status(60));
            Assert.Equal("WRS Rendering Completed with Warnings", Db.Messages(60)[0]);

            ReportDetails cautioned = Rendered(61, root);
            cautioned.HasCautions = true;
            MSMQHelper.SendMessageToQueue("ProcessingQueueName", Request(61));
            new ReportFinaliserThread(cautioned, Request(61)).Invoke();
            // Finalising also removes the request's message from the processing queue.
            Assert.Equal("5.1", Db.Status(61));
            Assert.Empty(MSMQHelper.GetQueueRef("ProcessingQueueName").GetAllMessages());

            // Report 62 was never added or rendered, so finalising it fails: the processing-queue
            // message is dropped and the request goes back to the in-queue under label 62.
            ReportDetails failed = new ReportDetails(1, "ACME", 62, 1) { ReportName = "Sales", OutputFormat = "PDF" };
            MSMQHelper.SendMessageToQueue("ProcessingQueueName", Request(62));
            new ReportFinaliserThread(failed, Request(62)).Invoke();
            Assert.Equal("WRS Rendering Aborted. Resubmitting.", Db.Messages(62)[0]);
            Assert.Empty(MSMQHelper.GetQueueRef("ProcessingQueueName").GetAllMessages());
            Assert.Equal("62", Assert.Single(MSMQHelper.GetQueueRef("InQueueName").GetAllMessages()).Label);
        }

        [Fact]
        public void Generator_RejectsRequestsPastTheirRunCountOrExpiry()
        {
            TestRoot.WithDatabase();
            Db.Reset();
            Db.AddReport(63, 1, "Sales", "SALES");
            Db.AddReport(64, 1, "Sales", "SALES");
            // tooOften passes 3 where expired passes 0, and expired's last time argument is a
            // minute in the past rather than an hour ahead.
            ReportMsg tooOften = new ReportMsg(1, "ACME", 63, 3, 1, 0, 3, DateTime.Now, DateTime.Now.AddHours(1));
            ReportMsg expired = new ReportMsg(1, "ACME", 64, 3, 1, 0, 0, DateTime.Now, DateTime.Now.AddMinutes(-1));
            MSMQHelper.SendMessageToQueue("ProcessingQueueName", tooOften);
            MSMQHelper.SendMessageToQueue("ProcessingQueueName", expired);

            new ReportGeneratorThread(tooOften).Invoke();
            new ReportGeneratorThread(expired).Invoke();

            // Both end with status "4", and neither queue still holds the request, so the rejected
            // requests are not resubmitted.
            Assert.Equal("4", Db.Status(63));
            Assert.Equal("4", Db.Status(64));
            Assert.Equal(new[] { "WRS Rendering Aborted." }, Db.Messages(64));
            Assert.Empty(MSMQHelper.GetQueueRef("ProcessingQueueName").GetAllMessages());
            Assert.Empty(MSMQHelper.GetQueueRef("InQueueName").GetAllMessages());
        }

        [Fact]
        public void RestartHelper_WritesARestartFileForOfficeErrorsOnly()
        {
            TestRoot root = new TestRoot(new Dictionary<string, string>());
            RestartHelper.CheckForOfficeError(new IOException("disk"));
            // An IOException leaves no restart file, so CheckForRestart finds nothing and Input
            // stays empty; a COMException writes exactly one .restart file.
            RestartHelper.CheckForRestart();
            Assert.Empty(Directory.GetFiles(root.Path + "Input"));
            RestartHelper.CheckForOfficeError(new COMException("Word stopped"));
            Assert.Single(Directory.GetFiles(root.Path + "Input", "*.restart"));
        }
    }
}
