/*
 * The Windows service that hosts the WRS: OnStart reads the root folder from FrameworkPath in its
 * config file, configures log4net from the same file and starts the WRS; OnStop drains its pools.
 */
using System.Configuration;
using System.ServiceProcess;
using log4net.Config;
using Midalin.WRS.Helper;
using Midalin.WRS.ThreadHelper;

namespace Midalin.WRS.WRSService
{
    public class WRSService : ServiceBase
    {
        public WRSService()
        {
            ServiceName = "MidalinWRSService";
        }

        public static void Main()
        {
            ServiceBase.Run(new WRSService());
        }

        protected override void OnStart(string[] args)
        {
            XmlConfigurator.Configure();
            GlobalVariables.Instance.ConfigPath = ConfigurationManager.AppSettings["FrameworkPath"];
            WRSFramework.Initialize();
        }

        protected override void OnStop()
        {
            MSMQMessageProcessor.GetInstance().ShutDown();
        }
    }
}
