using System;
using System.Reflection;
using System.Messaging;
using Midalin.WRS.Helper.Data;
using Midalin.WRS.Helper;
using log4net;
using Midalin.WRS.DAO;

namespace Midalin.WRS.WRSRequestListener
{
	/// <summary>
	/// Checks the WRS availability and posts report requests to the input queue.
	/// </summary>
	public class WRSRequestHandler
	{
		/// <summary>
		/// private constructor, the class only exposes static members.
		/// </summary>
		private WRSRequestHandler()
		{
		}

		/// <summary>
		/// The logger object used to log messages during execution.
		/// </summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static bool CheckStatus()
		{
			bool isAlive = false;

			try
			{
				if(	MSMQHelper.CheckIfQueueExists("InQueueName") && MSMQHelper.CheckIfServiceRunning())
				{
					isAlive = true;
				}
			}
			catch(Exception ex)       
			{
				isAlive = false;
				log.Error("MidalinWRS process is not running."+ex.Message);        
			}

			return isAlive;
		}

		public static bool PostMessageToQueue(int tid,string tenancyCd, int reportID, int reportPriority, int revisionNumber)
		{
			bool retVal=false;

			if(reportID<=0)
			{
				log.Error("Invalid request. Report ID="+reportID);
				return retVal;
			}

			if (DBCache.Instance.TenancyList.Count > 0)
			{

				if (!DBCache.Instance.TenancyList.Contains(tenancyCd))
				{
					log.Error("Message received for tenancy " + tenancyCd + ". This WRS is not configured for this tenancy.");
					return retVal;
				}
			}

			if (MSMQHelper.CheckIfQueueExists("InQueueName"))
			{
				if(MSMQHelper.CheckIfServiceRunning())
					// send a message to Midalin WRS Service
					retVal=MSMQHelper.SendMessageToQueue("InQueueName",new ReportMsg(tid,tenancyCd,reportID,reportPriority, revisionNumber, 0, true));
				else 
					log.Error("MidalinWRS process is not running.");
			}
			else
			{
				log.Error("Message Queue not found. Check if queue exists and services are started.");
			}

			return retVal;
		}
	}
}
