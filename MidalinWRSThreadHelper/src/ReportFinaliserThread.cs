/*
 * Runs the finalising step for a report that has already had its basic render, records the outcome
 * in the database and settles its queue message. A successful run writes one of three completion
 * statuses and deletes the message from the in-progress queue. A failed run logs the error,
 * deletes the message and sends it back to the input queue, so the whole request starts again from
 * rendering.
 */
using System;
using System.Reflection;
using System.Messaging;
using Midalin.WRS.DAO;
using Midalin.WRS.Helper;
using Midalin.WRS.Helper.Data;
using static Midalin.WRS.ThreadHelper.ThreadPool;
using log4net.Core;
using log4net;

namespace Midalin.WRS.ThreadHelper
{
    public class ReportFinaliserThread : ThreadPoolRequest
    {
        // Using the class's full name for the logger name.
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The original queued message; its ReportID locates the in-progress queue entry, and the
        /// object itself is what gets resubmitted.
        /// </summary>
        private ReportMsg _requestToSchedule;
        /// <summary>
        /// The render result handed over by the generator; its error, warning and caution flags
        /// decide the outcome.
        /// </summary>
        private ReportDetails _reportDetails;

        public ReportFinaliserThread(ReportDetails reportDetails, ReportMsg requestToSchedule)
        {
            this._reportDetails = reportDetails;
            _requestToSchedule = requestToSchedule;
        }

        /// <summary>
        /// Converts and files the rendered report.
        /// Logs the status to database
        /// and removes processed messages from queue,
        /// resubmitting the request if it failed.
        /// </summary>
        public override void Invoke()
        {
            if (log.IsDebugEnabled) log.Debug(MethodInfo.GetCurrentMethod().Name + " started");

            // Restart checks run both before the work and again before the results are recorded.
            RestartHelper.CheckForRestart();
            using (GeneralDAO dao = GeneralDAO.GetInstance())
            {
                try
                {
                    if (log.IsInfoEnabled) log.Info("Conversion & Filing started:" + this._reportDetails);

                    //Does everything except basic renderer & excel csv transform
                    RendererController.ConvertAndFile(this._reportDetails , dao);

                    if (log.IsInfoEnabled) log.Info("Generation finished. Status(" + !this._reportDetails.HasErrors + "):" + this._reportDetails);
                }
                catch (Exception e)
                {
                    log.Error("Exception while creating the report:" + e.Message , e);
                    // Any exception is first passed to CheckForOfficeError and then marks the
                    // report as failed, so it takes the resubmission path below.
                    RestartHelper.CheckForOfficeError(e);
                    this._reportDetails.HasErrors = true;
                }

                RestartHelper.CheckForRestart();
                if (!this._reportDetails.HasErrors)
                {
                    dao.UpdateReportName(this._reportDetails);
                    // Warnings take precedence over cautions: a report with both gets status 6
                    // with the warnings message, not 5.1.
                    if (this._reportDetails.HasWarnings)
                    {
                        dao.LogComponentLogToDB(this._reportDetails, "WRS Rendering Completed with Warnings");
                        dao.LogReportStatusToDB(this._reportDetails, GeneralDAO.ReportStatus.CompletedWarnErr);
                    }
                    else if (this._reportDetails.HasCautions)
                    {
                        dao.LogComponentLogToDB(this._reportDetails, "WRS Rendering Completed with Cautions");
                        dao.LogReportStatusToDB(this._reportDetails, GeneralDAO.ReportStatus.CompletedCaution);
                    }
                    else
                    {
                        dao.LogComponentLogToDB(this._reportDetails, "WRS Rendering Completed");
                        dao.LogReportStatusToDB(this._reportDetails, GeneralDAO.ReportStatus.Completed);
                    }
                    MSMQHelper.RemoveMessageFromQueue("ProcessingQueueName", this._requestToSchedule.ReportID);
                    if (log.IsInfoEnabled) log.Info("Removed complete report from ProcQueue: " + this._reportDetails);
                }
                else
                {
                    if (log.IsWarnEnabled) log.Warn("Report Failed, resubmitting:" + this._reportDetails);

                    dao.LogComponentErrToDB(this._reportDetails, "WRS Rendering Aborted. Resubmitting.");
                    // The in-progress entry is removed before the message is re-sent; the listener
                    // records the message on the in-progress queue again when it arrives.
                    MSMQHelper.RemoveMessageFromQueue("ProcessingQueueName", this._requestToSchedule.ReportID);
                    if (log.IsInfoEnabled) log.Info("Removed failed report from ProcQueue: " + this._reportDetails);

                    MSMQHelper.SendMessageToQueue("InQueueName", this._requestToSchedule);
                    if (log.IsInfoEnabled) log.Info("Added failed report to InQueue: " + this._reportDetails);

                }

                dao.CloseConnection();
            }
        }

    }
}
