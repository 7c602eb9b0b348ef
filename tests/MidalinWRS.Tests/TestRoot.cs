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

        public TestRoot(IDictionary<string, string> global)
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "wrstest-" + Guid.NewGuid().ToString("N")) + System.IO.Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path + "Input");
            Directory.CreateDirectory(Path + "Output");
            WriteConfig("Global.config", global);
            WriteConfig("MASTER/Local.config", new Dictionary<string, string> {
                { "MaxThreadsTop", "1" }, { "MaxThreadsHigh", "0" }, { "MaxThreadsMedium", "1" },
                { "MaxThreadsLow", "0" }, { "MaxThreadsBottom", "1" } });
            GlobalVariables.Instance.ConfigPath = Path;
            Environment.SetEnvironmentVariable("MSMQ_STORE_PATH", Path + "queues");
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
