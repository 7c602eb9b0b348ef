/*
 * A file ending in .restart in the Input folder asks the WRS to restart. CheckForRestart ends the
 * process when one is there, so that the service host starts it again; requests in progress stay
 * on the in-progress queue and are sent back to the in-queue at the next start, which also
 * deletes the restart files. An Office failure writes such a file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;

namespace Midalin.WRS.Helper
{
  public static class RestartHelper
  {
    private static readonly ILog log=LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private static string InputFolder
    {
      get { return GlobalVariables.Instance.ConfigPath+"Input"; }
    }

    public static void CheckForRestart()
    {
      string[] restartFiles=Directory.GetFiles(InputFolder,"*.restart");
      if(restartFiles.Length>0)
      {
        log.Fatal("Restart requested by "+restartFiles[0]+". Ending the WRS process.");
        Process.GetCurrentProcess().Kill();
      }
    }

    public static void CheckForOfficeError(Exception e)
    {
      if(e is COMException)
      {
        log.Error("Office failure, requesting a restart: "+e.Message);
        File.Create(Path.Combine(InputFolder,"Office_"+DateTime.Now.Ticks+".restart")).Close();
      }
    }
  }
}
