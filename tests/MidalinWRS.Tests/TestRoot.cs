// A root folder made for one test: Global.config, MASTER/Local.config, Input and Output, set as
// GlobalVariables.Instance.ConfigPath, with the queue store inside it. Tests share that static, so they run one at a time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Midalin.WRS.Helper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MidalinWRS.Tests
{
    public class TestRoot
    {
        public readonly string Path;

        /// <summary>
        /// A new folder, or the one given made anew.
        /// </summary>
        public TestRoot(IDictionary<string, string> global, string path = null)
        {
            Path = path ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "wrstest-" + Guid.NewGuid().ToString("N")) + System.IO.Path.DirectorySeparatorChar;
            if (Directory.Exists(Path))
                Directory.Delete(Path, true);
            Directory.CreateDirectory(Path + "Input");
            Directory.CreateDirectory(Path + "Output");
            WriteConfig("Global.config", global);
            WriteConfig("MASTER/Local.config", PoolSizes());
            GlobalVariables.Instance.ConfigPath = Path;
            Environment.SetEnvironmentVariable("MSMQ_STORE_PATH", Path + "queues");
        }

        /// <summary>
        /// A tenancy's pool sizes: one thread at the top, medium and bottom levels, none between.
        /// </summary>
        public static Dictionary<string, string> PoolSizes()
        {
            return new Dictionary<string, string> {
                { "MaxThreadsTop", "1" }, { "MaxThreadsHigh", "0" }, { "MaxThreadsMedium", "1" },
                { "MaxThreadsLow", "0" }, { "MaxThreadsBottom", "1" } };
        }

        /// <summary>
        /// A root whose settings reach the test database and allow the tenancy ACME; extra
        /// settings are added or replace these.
        /// </summary>
        public static TestRoot WithDatabase(IDictionary<string, string> extra = null, string path = null)
        {
            Dictionary<string, string> global = new Dictionary<string, string> {
                { "VRSDbType", "ORACLE" }, { "VRSDbDataSource", "127.0.0.1:5432/wrstest" },
                { "VRSDbUserID", "wrs" }, { "VRSDbPassword", "wrs" }, { "WRSTenancies", "ACME" },
                { "InQueueName", @".\private$\wrsin" }, { "ProcessingQueueName", @".\private$\wrsproc" },
                { "MaxMessageRun", "3" }, { "RunAfterInHour", "0" }, { "ExpireMessageInHour", "24" },
                { "WRSServiceProcessName", "no-such-process" } };
            if (extra != null)
                foreach (KeyValuePair<string, string> s in extra)
                    global[s.Key] = s.Value;
            TestRoot root = new TestRoot(global, path);
            root.WriteConfig("ACME/Local.config", PoolSizes());
            return root;
        }

        public void WriteConfig(string name, IDictionary<string, string> settings)
        {
            StringBuilder xml = new StringBuilder("<appSettings>\n");
            foreach (KeyValuePair<string, string> s in settings)
                xml.AppendFormat("  <add key=\"{0}\" value=\"{1}\"/>\n", s.Key, s.Value);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path + name));
            File.WriteAllText(Path + name, xml.Append("</appSettings>\n").ToString());
        }
    }
}
