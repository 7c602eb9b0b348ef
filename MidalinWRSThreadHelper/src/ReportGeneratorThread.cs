/*
 * Performs the first step of a report request. It checks that the request may still run, fetches
 * its data, renders the basic document and, on success, schedules the finalising step on the
 * finaliser pools. The message stays on the in-progress queue while it passes to the finaliser,
 * which later removes it. A request that fails in data retrieval or rendering is taken off the
 * in-progress queue and resubmitted to the input queue. One that has run too often or has expired
 * is removed and marked with status 4.
 */
using System;
using System.Messaging;
using System.Reflection;
using Midalin.WRS.DAO;
using Midalin.WRS.Helper;
using Midalin.WRS.Helper.Data;
using log4net.Core;
using log4net;
using static Midalin.WRS.ThreadHelper.ThreadPool;

namespace Midalin.WRS.ThreadHelper
{
    /// <summary>
    /// Renders the basic report as per the parameter specifications
    /// and hands it on to the finaliser pool.
    /// </summary>
    public class ReportGeneratorThread : ThreadPoolRequest
    {
        // Using the class's full name for the logger name.
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Supplies the report identifiers and is the object that gets resubmitted.
        /// </summary>
        private ReportMsg _requestToSchedule;

        public ReportGeneratorThread(ReportMsg requestToSchedule)
        {
            _requestToSchedule = requestToSchedule;
        }

        /// <summary>
        /// Checks that the request is still valid,
        /// retrieves the report data and creates the report
        /// by calling the RenderBasic method.
        /// Failed reports are resubmitted to the input queue.
        /// </summary>
        public override void Invoke()
        {
            if (log.IsDebugEnabled) log.Debug(MethodInfo.GetCurrentMethod().Name + " started");

            RestartHelper.CheckForRestart();
            using (GeneralDAO dao = GeneralDAO.GetInstance())
            {
            
                // Built from the message's TID, tenancy, report id and revision; this object
                // carries the data and flags through rendering and into the finaliser.
                ReportDetails reportDetails = new ReportDetails(_requestToSchedule.TID , _requestToSchedule.TenancyCd , _requestToSchedule.ReportID , _requestToSchedule.RevisionNo);

                //message was found
                bool isValidRequest = CheckMessage(this._requestToSchedule , dao);

                // Called after CheckMessage, so the checks see the expiry time the message arrived
                // with.
                _requestToSchedule.UpdateExpiry();

                // An invalid request skips everything except closing the connection, because
                // CheckMessage has already removed it from the in-progress queue and recorded
                // status 4.
                if (isValidRequest)
                {
                    if (log.IsInfoEnabled) log.Info("Report Generation started for " + reportDetails);

                    try
                    {
                        dao.LogComponentLogToDB(reportDetails , "WRS Rendering Started");
                        dao.LogReportStatusToDB(reportDetails , GeneralDAO.ReportStatus.Rendering);

                        dao.GetData(reportDetails);

                        if (log.IsInfoEnabled) log.Info("XML Retrieved & Processed" + reportDetails);

                        try
                        {
                            if (log.IsInfoEnabled) log.Info("Generation started:" + this._requestToSchedule.GetLabel());

                            //Document Formatting
                            RendererController.RenderBasic(reportDetails , dao);
                            dao.LogComponentLogToDB(reportDetails , "Document Creation Completed");

                            if (log.IsInfoEnabled) log.Info("Basic Rendering finished. Status(" + !reportDetails.HasErrors + "):" + this._requestToSchedule.GetLabel());
                            // Only an error-free render moves on; a render that sets HasErrors
                            // without throwing falls to the resubmission block below.
                            if (!reportDetails.HasErrors)
                            {
                                MSMQMessageProcessor.GetInstance().AddFinaliseRequestToThreadPool(reportDetails , _requestToSchedule);
                            }
                        }
                        catch (Exception e)
                        {
                            log.Error("Exception while creating the report:" + e.Message , e);
                            reportDetails.HasErrors = true;
                        }
                    }
                    catch (Exception e)
                    {
                        // The inner handler covers rendering and the finaliser hand-off, while
                        // this outer one covers the status writes and data retrieval; both only
                        // mark the report as failed, leaving resubmission to the block below.
                        reportDetails.HasErrors = true;
                        log.Error("Exception while getting the report data:" + e.Message , e);
                        if (log.IsWarnEnabled) log.Warn("Report Failed getting and processing XML.  Removing:" + reportDetails);
                    }

                    RestartHelper.CheckForRestart();
                    // Failed requests leave the in-progress queue and go back to the input queue,
                    // where the run count and expiry checks decide whether they run again.
                    if (reportDetails.HasErrors)
                    {
                        if (log.IsWarnEnabled) log.Warn("Report Failed, resubmitting:" + reportDetails);

                        dao.LogComponentErrToDB(reportDetails , "WRS Rendering Aborted. Resubmitting.");
                        MSMQHelper.RemoveMessageFromQueue("ProcessingQueueName" , _requestToSchedule.ReportID);
                        if (log.IsInfoEnabled) log.Info("Removed failed report from ProcQueue: " + reportDetails);

                        MSMQHelper.SendMessageToQueue("InQueueName" , _requestToSchedule);
                        if (log.IsInfoEnabled) log.Info("Added failed report to InQueue: " + reportDetails);
                    }
                }
                dao.CloseConnection();
            }
        }

        /// <summary>
        /// Rejects the request when its run count has reached MaxMessageRun, which is parsed from
        /// global settings on every call, or otherwise when the current local time is past
        /// RunExpiryTime. With MaxMessageRun 3, a run count of 3 is rejected and a run count of 2
        /// goes on to the expiry check. A rejection removes the entry from the in-progress queue
        /// and writes an error log and status 4.
        /// </summary>
        private static bool CheckMessage(ReportMsg currentRequest, GeneralDAO dao)
        {
            bool result = true;

            if (currentRequest.RunCount >= Int32.Parse(ConfigurationHelper.GetGlobalValue("MaxMessageRun")))
            {
                MSMQHelper.RemoveMessageFromQueue("ProcessingQueueName" , currentRequest.ReportID);
                if (log.IsWarnEnabled) log.Warn(string.Format("Report ID {0} and Version {1} removed due to Run Count expiry" , currentRequest.ReportID , currentRequest.RevisionNo));
                result = false;
            }
            else
            {
                if (DateTime.Now.CompareTo(currentRequest.RunExpiryTime) > 0)
                {
                    MSMQHelper.RemoveMessageFromQueue("ProcessingQueueName" , currentRequest.ReportID);
                    if (log.IsWarnEnabled) log.Warn(string.Format("Report ID {0} and Version {1} removed due to Run Expiry Time" , currentRequest.ReportID , currentRequest.RevisionNo));
                    result = false;
                }
            }

            if (!result)
            {
                dao.LogComponentErrToDB(currentRequest , "WRS Rendering Aborted.");
                dao.LogReportStatusToDB(currentRequest , GeneralDAO.ReportStatus.Aborted);
            }

            return result;
        }
    }
}
