/*
 * Stand-in for the Office (Word and Excel) automation, which cannot run on this machine: there is
 * no Word to prepare and no pool of Office applications to close, so these only log.
 */
using System.Reflection;
using log4net;

namespace Midalin.WRS.Helper.OfficeAutomation
{
  public static class OfficeHelper
  {
    private static readonly ILog log=LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public static void PrepareWordAppOnStartup()
    {
      log.Info("Office stand-in: no Word application to prepare");
    }
  }

  public class WordPoolManager
  {
    private static readonly ILog log=LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private static readonly WordPoolManager _instance=new WordPoolManager();

    public static WordPoolManager GetSingleInstance()
    {
      return _instance;
    }

    public void CleanUp(bool force)
    {
      log.Info("Office stand-in: no Word applications to close");
    }
  }

  public class ExcelPoolManager
  {
    private static readonly ILog log=LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    private static readonly ExcelPoolManager _instance=new ExcelPoolManager();

    public static ExcelPoolManager GetSingleInstance()
    {
      return _instance;
    }

    public void CleanUp(bool force)
    {
      log.Info("Office stand-in: no Excel applications to close");
    }
  }
}
