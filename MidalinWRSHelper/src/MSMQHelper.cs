/*
 * Every use of the two queues goes through here. A queue is named by the global setting that
 * holds its path (InQueueName, ProcessingQueueName). Messages carry ReportMsg.Serialize2String()
 * as their body and the report id as their label.
 */
using System;
using System.Diagnostics;
using System.Messaging;
using System.Reflection;
using log4net;
using Midalin.WRS.Helper.Data;

namespace Midalin.WRS.Helper
{
  public static class MSMQHelper
  {
    private static readonly ILog log=LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// The queue at the path the setting holds, created (not transactional) when it is missing.
    /// </summary>
    public static MessageQueue GetQueueRef(string settingName)
    {
      string path=ConfigurationHelper.GetGlobalValue(settingName);
      MessageQueue queue;
      if(MessageQueue.Exists(path))
      {
        queue=new MessageQueue(path);
      }
      else
      {
        log.Info("Creating queue "+path);
        queue=MessageQueue.Create(path);
      }
      queue.Formatter=new XmlMessageFormatter(new Type[] { typeof(string) });
      return queue;
    }

    public static bool CheckIfQueueExists(string settingName)
    {
      return MessageQueue.Exists(ConfigurationHelper.GetGlobalValue(settingName));
    }

    public static bool SendMessageToQueue(string settingName, ReportMsg reportMsg)
    {
      try
      {
        GetQueueRef(settingName).Send(reportMsg.Serialize2String(),reportMsg.ReportID.ToString());
        return true;
      }
      catch(Exception e)
      {
        log.Error("Sending to "+settingName+" failed: "+reportMsg.GetLabel(),e);
        return false;
      }
    }

    /// <summary>
    /// Takes the first message labelled with the report id off the queue.
    /// </summary>
    public static void RemoveMessageFromQueue(string settingName, int reportID)
    {
      MessageQueue queue=GetQueueRef(settingName);
      foreach(Message msg in queue.GetAllMessages())
      {
        if(msg.Label==reportID.ToString())
        {
          queue.ReceiveById(msg.Id);
          return;
        }
      }
      log.Warn("No message for report "+reportID+" on "+queue.QueueName);
    }

    /// <summary>
    /// True while a process named as the WRSServiceProcessName setting runs.
    /// </summary>
    public static bool CheckIfServiceRunning()
    {
      return Process.GetProcessesByName(ConfigurationHelper.GetGlobalValue("WRSServiceProcessName")).Length>0;
    }
  }
}
