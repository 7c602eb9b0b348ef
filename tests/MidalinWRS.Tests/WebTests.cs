/*
 * Drives the request listener web service as its host would, against a root rebuilt at the
 * FrameworkPath folder with a test database and the ACME tenancy. The tests cover queueing report
 * requests and counting queued messages, creating and removing cancel files, storing per-tenancy
 * macro bytes, reading the service executable's version, and the installer's web.config edits.
 * Results come back as strings or integer codes.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Midalin.WRS.Helper;
using Midalin.WRS.WRSRequestListener;
using WRSRequestListener;
using Xunit;

namespace MidalinWRS.Tests
{
    public class WebTests
    {
        /// <summary>
        /// The root folder of every test here, which the service reads from this test assembly's
        /// configuration.
        /// </summary>
        private static readonly string WebRoot = ConfigurationManager.AppSettings["FrameworkPath"];

        /// <summary>
        /// The service as the host makes it, on a new root with the WRS process "running".
        /// </summary>
        private static RequestListenerService Service(out TestRoot root, string wrsProcessName = null)
        {
            // Passing WebRoot as the path deletes and remakes that folder, including its queue
            // store, so each call starts with no queues. The WRS process defaults to the test
            // runner itself, so the service counts as running.
            root = TestRoot.WithDatabase(new Dictionary<string, string> {
                { "WRSServiceProcessName", wrsProcessName ?? Process.GetCurrentProcess().ProcessName } }, WebRoot);
            // ConfigPath is cleared, so the service is built without the value TestRoot just set.
            GlobalVariables.Instance.ConfigPath = null;
            return new RequestListenerService();
        }

        [Fact]
        public void GenerateReport_QueuesAllowedRequestsOnly()
        {
            TestRoot root;
            RequestListenerService service = Service(out root);
            Db.Reset();
            Assert.Equal("false", service.CheckStatus(1, "ACME"));
            Assert.Equal("False", service.GenerateReport(1, "ACME", 70, 2, 1));
            // With no in-queue yet, status is false, the request is refused and the count is -1.
            Assert.Equal(-1, service.GetNumberOfMessagesinInQueue(1, "ACME"));

            MSMQHelper.GetQueueRef("InQueueName");
            Assert.Equal("true", service.CheckStatus(1, "ACME"));
            Assert.Equal("True", service.GenerateReport(1, "ACME", 70, 2, 1));
            // Report id 0 and a tenancy outside WRSTenancies are both refused, so only the id-70
            // request is counted.
            Assert.Equal("False", service.GenerateReport(1, "ACME", 0, 2, 1));
            Assert.Equal("False", service.GenerateReport(1, "OTHER", 71, 2, 1));
            Assert.Equal(1, service.GetNumberOfMessagesinInQueue(1, "ACME"));
            // The processing queue likewise reports -1 until GetQueueRef creates it, and 0 after
            // that.
            Assert.Equal(-1, service.GetNumberOfMessagesinProcQueue(1, "ACME"));
            MSMQHelper.GetQueueRef("ProcessingQueueName");
            Assert.Equal(0, service.GetNumberOfMessagesinProcQueue(1, "ACME"));

            // This builds a new service on a rebuilt root whose process name matches nothing. The
            // queue exists, but status is false, requests are refused and the fresh queue stays
            // empty.
            service = Service(out root, "no-such-process");
            MSMQHelper.GetQueueRef("InQueueName");
            Assert.Equal("false", service.CheckStatus(1, "ACME"));
            Assert.Equal("False", service.GenerateReport(1, "ACME", 70, 2, 1));
            Assert.Equal(0, service.GetNumberOfMessagesinInQueue(1, "ACME"));
        }

        [Fact]
        public void ReportCancel_CreatesAndRemovesTheCancelFile()
        {
            TestRoot root;
            RequestListenerService service = Service(out root);
            Assert.Equal(1, service.RequestReportCancel(1, "ACME", 42));
            Assert.True(File.Exists(root.Path + "Input/42.cancel"));
            // Requesting a cancel that already has its file returns 0; removing returns 1 when it
            // deleted the file and 0 when there was none.
            Assert.Equal(0, service.RequestReportCancel(1, "ACME", 42));
            Assert.Equal(1, service.RemoveReportCancel(1, "ACME", 42));
            Assert.False(File.Exists(root.Path + "Input/42.cancel"));
            Assert.Equal(0, service.RemoveReportCancel(1, "ACME", 42));

            Directory.Delete(root.Path + "Input");
            // With the Input folder gone the cancel file cannot be written, and the call returns
            // -1.
            Assert.Equal(-1, service.RequestReportCancel(1, "ACME", 42));
        }

        [Fact]
        public void WRSMacro_IsStoredPerTenancy()
        {
            TestRoot root;
            RequestListenerService service = Service(out root);
            Assert.Equal(0, service.PutWRSMacro(1, "ACME", new byte[] { 1, 2, 3 }));
            Assert.Equal(new byte[] { 1, 2, 3 }, service.GetWRSMacro(1, "ACME"));
            // MASTER has a folder but no stored macro, which gives null; a tenancy with no folder
            // makes PutWRSMacro return -1.
            Assert.Null(service.GetWRSMacro(1, "MASTER"));
            Assert.Equal(-1, service.PutWRSMacro(1, "NOFOLDER", new byte[] { 1 }));
        }

        [Fact]
        public void GetWRSVersionNumber_ReadsTheExeFileVersion()
        {
            TestRoot root;
            RequestListenerService service = Service(out root);
            // Without MidalinWRSService.exe in the root the version is an empty string; a copy of
            // this test assembly under that name supplies a file version to compare.
            Assert.Equal("", service.GetWRSVersionNumber(1, "ACME"));
            File.Copy(typeof(WebTests).Assembly.Location, root.Path + "MidalinWRSService.exe");
            Assert.Equal(FileVersionInfo.GetVersionInfo(typeof(WebTests).Assembly.Location).FileVersion, service.GetWRSVersionNumber(1, "ACME"));
            Assert.NotEqual("", service.GetWRSVersionNumber(1, "ACME"));
        }

        [Fact]
        public void ReplaceValueElement_SetsExistingKeysOnly()
        {
            // A plain root without database settings is enough, since only the installer and a
            // copied web.config are used.
            TestRoot root = new TestRoot(new Dictionary<string, string>());
            string webConfig = root.Path + "web.config";
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(WebTests).Assembly.Location), "web.config"), webConfig);
            using (StreamWriter installLog = new StreamWriter(root.Path + "Installation.log"))
            {
                RequestListenerInstaller installer = new RequestListenerInstaller();
                installer.ReplaceValueElement(webConfig, "FrameworkPath", @"D:\WRS\", installLog);
                // A key absent from appSettings is not added; instead the installer writes a line
                // containing "not found" to the log.
                installer.ReplaceValueElement(webConfig, "NoSuchKey", "x", installLog);
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(webConfig);
            Assert.Equal(@"D:\WRS\", doc.SelectSingleNode("/configuration/appSettings/add[@key='FrameworkPath']/@value").Value);
            Assert.Null(doc.SelectSingleNode("/configuration/appSettings/add[@key='NoSuchKey']"));
            Assert.Contains("not found", File.ReadAllText(root.Path + "Installation.log"));
        }
    }
}
