namespace Midalin.WRS.WRSRequestListener
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics ;
	using System.Reflection;
	using System.Configuration;
	using System.IO ;
	using System.Messaging ;
	using System.Web ;
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using Midalin.WRS.Helper ;
	using Midalin.WRS.Helper.Data ;
	using log4net;
	using Midalin.WRS.DAO ;

	/// <summary>
	/// Web service to receive report generation messages.
	/// </summary>
	[WebService(Namespace="http://MIDALIN", Description="Midalin Windows Rendering Service")]
	[SoapDocumentService(RoutingStyle=SoapServiceRoutingStyle.RequestElement)]
	public class RequestListenerService : System.Web.Services.WebService
	{
		/// <summary>
		/// Constructor
		/// Initializes the Global variables.
		/// </summary>
		public RequestListenerService()
		{
			InitializeComponent();
			GlobalVariables.Instance.ConfigPath = ConfigurationSettings.AppSettings["FrameworkPath"];
		}

		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private System.ComponentModel.IContainer components = null;

		private void InitializeComponent()
		{
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		#region Web Methods
		/// <summary>
		/// Posts a report generation request to the Midalin WRS input queue.
		/// </summary>
		/// <param name="tid">The system TID of the caller</param>
		/// <returns>"True" if the message was queued, otherwise "False"</returns>
		[WebMethod]
		public string GenerateReport(int tid, string tenancyCode, int reportID, int reportPriority,int revisionNumber)
		{
			log.Info("WRSRequestListener received request to generate: tid=" + tid  + ",tenancyCode=" + tenancyCode + ",reportID=" + reportID
				+ ",reportPriority=" + reportPriority + ",revisionNumber=" + revisionNumber);
			return WRSRequestHandler.PostMessageToQueue(tid,tenancyCode,reportID,reportPriority,revisionNumber).ToString();
		}

		/// <summary>
		/// Checks the overall availability of the Midalin WRS framework.
		/// </summary>
		/// <param name="tid">Index/ID of the caller. Not used at present but reserved for future use.</param>
		/// <returns>
		/// Returns false if the WRS is down or if the MSMQ is not available. Returns 
		/// true, if both are available for use.
		/// </returns>
		[WebMethod]
		public string CheckStatus(int tid, string tenancyCode)
		{
			return WRSRequestHandler.CheckStatus().ToString().ToLower();
		}

		/// <summary>
		/// Retrieves the Current WRS Version Number.
		/// </summary>
		/// <returns>string - representing the file version</returns>
		[WebMethod()]
		public string GetWRSVersionNumber(int tid, string tenancyCode) 
		{
			try
			{
				string exeLocation = ConfigurationSettings.AppSettings["EXELocation"];
				if(File.Exists(exeLocation)) 
				{
					FileVersionInfo info = FileVersionInfo.GetVersionInfo (exeLocation);
					return info.FileVersion;
				}
				return "";
			}
			catch(Exception e)
			{
				log.Error("GetWRSVersionNumber error:"+e.Message); 
				return "";
			}
		}

		/// <summary>
		/// Retrieves the number of messages currently in the input WRS queue.
		/// </summary>
		/// <returns>int - representing the number of messages in the WRS queue</returns>
		[WebMethod()]
		public Int32 GetNumberOfMessagesinInQueue(int tid, string tenancyCode) 
		{
			try
			{
				if(MSMQHelper.CheckIfQueueExists("InQueueName"))
				{
					return MSMQHelper.GetQueueRef("InQueueName").GetAllMessages().Length;
				}
				log.Error("WRS InQueue not found");
				return -1;
			}
			catch(Exception e)
			{
				log.Error("GetNumberOfMessagesinInQueue error:"+e.Message);
				return -1;
			}
		}
		
		/// <summary>
		/// Retrieves the number of messages currently in the WRS processing queue.
		/// </summary>
		/// <returns>int - representing the number of messages in the WRS processing queue</returns>
		[WebMethod()]
		public Int32 GetNumberOfMessagesinProcQueue(int tid, string tenancyCode) 
		{
			try
			{
				if(MSMQHelper.CheckIfQueueExists("ProcessingQueueName"))
				{
					return MSMQHelper.GetQueueRef("ProcessingQueueName").GetAllMessages().Length;
				}
				log.Error("WRS ProcessingQueue not found");
				return -1;
			}
			catch(Exception e)
			{
				log.Error("GetNumberOfMessagesinProcQueue error:"+e.Message); 
				return -1;
			}
		}

		/// <summary>
		/// This method writes the report id .cancel file in the input directory.
		/// If this file is detected the the WRS will kill the process for the
		/// report that has been requested to be cancelled.
		/// </summary>
		[WebMethod()]
		public int RequestReportCancel(int tid, string tenancyCode, int reportID)
		{
			string rootFolder = "", filename = "";
			
			try
			{
				rootFolder = GlobalVariables.Instance.ConfigPath+"Input";
				filename = reportID+".cancel";

				if(!File.Exists(Path.Combine(rootFolder,filename)))
				{
					FileStream stream = File.Create(Path.Combine(rootFolder,filename));
					stream.Close();
					return 1;
				}
				return 0;
			}
			catch(Exception e)
			{
				log.Error("RequestReportCancel error:" + e.Message);
				return -1;
			}
		}

		/// <summary>
		/// This method removes the report id .cancel files in the input directory.
		/// </summary>
		[WebMethod()]
		public int RemoveReportCancel(int tid, string tenancyCode, int reportID)
		{
			string rootFolder = "", filename = "";
			
			try
			{
				rootFolder = GlobalVariables.Instance.ConfigPath+"Input";
				filename = reportID+".cancel";

				if(File.Exists(Path.Combine(rootFolder,filename)))
				{
					File.Delete(Path.Combine(rootFolder,filename));
					return 1;
				}
				
				return 0;
			}
			catch(Exception e)
			{
				log.Error("RemoveReportCancel error:" + e.Message);
				return -1;
			}
		}

		/// <summary>
		/// This method returns the byte array of the WRS Macro stored in the root 
		/// path.
		/// </summary>
		[WebMethod()]
		public byte[] GetWRSMacro(int tid, string tenancyCode)
		{
			byte[] buffer = null;
			String path = UtilityHelper.GetLocalRootPath(tenancyCode) + "WRSMacro.xls";
			
			try
			{
				BinaryReader sr = new BinaryReader(File.Open(path,FileMode.Open,FileAccess.Read));
				sr.BaseStream.Position = 0;
				buffer = sr.ReadBytes(Convert.ToInt32(sr.BaseStream.Length));
				sr.Close();			
			}
			catch(Exception e)
			{
				log.Error("Exception in GetWRSMacro.  Null returned :" + e.Message);
			}
			return buffer;
		}

		/// <summary>
		/// This method stores the byte array of the WRS Macro in the root path.
		/// </summary>
		[WebMethod()]
		public int PutWRSMacro(int tid, string tenancyCode,byte[] buffer)
		{
			String path = UtilityHelper.GetLocalRootPath(tenancyCode) + "WRSMacro.xls";
			int returnValue = 0;
			BinaryWriter bw = null;

			try
			{
				bw = new BinaryWriter(File.Open(path, FileMode.Create, FileAccess.ReadWrite));
				bw.Write(buffer);
			}
			catch(Exception e)
			{
				log.Error("Exception in PutWRSMacro.  -1 returned :" + e.Message);
				returnValue = -1;
			}
			finally
			{
				if(bw != null)
				{
					bw.Close();
				}
			}
			return returnValue;
		}
		#endregion
	}
}
