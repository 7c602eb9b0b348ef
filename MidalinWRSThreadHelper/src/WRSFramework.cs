/*
 * Starts the service in a fixed order: it deletes leftover files ending in .restart from the Input
 * folder, prepares Word and starts the cleanup monitor. Queue processing starts last, so requests
 * arrive only after Office and the monitor are ready.
 */
using System.Reflection;
using System.IO;
using log4net;
using Midalin.WRS.Helper;
using Midalin.WRS.Helper.OfficeAutomation;

namespace Midalin.WRS.ThreadHelper
{
    public class WRSFramework
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constructor
        private WRSFramework()
        {
        }
        public static void Initialize()
        {
            if (log.IsInfoEnabled) log.Info("WRS Initialising. Root folder: " + GlobalVariables.Instance.ConfigPath);

            //Remove restarted messages
            string dirName = GlobalVariables.Instance.ConfigPath + @"Input";
            // ConfigPath is joined to Input by plain concatenation, so it must end with a path
            // separator.
            string[] restartFiles = Directory.GetFiles(dirName, "*.restart");
            for (int i = 0; i < restartFiles.Length; i++)
            {
                UtilityHelper.DeleteFile(Path.Combine(dirName, restartFiles[i]));
            }

            //This must be done in an STA thread where sleep plumps up the COM message processing
            OfficeHelper.PrepareWordAppOnStartup();

            CleanupMonitor.StartMonitor();

            MSMQMessageProcessor.Initialize();

        }

        #endregion Constructor

    }
}
