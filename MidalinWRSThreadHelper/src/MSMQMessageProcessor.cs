/*
 * Turns queued report requests into work on per-tenancy thread pools, and drains those pools at
 * shutdown. A single eagerly built instance reads the tenancy list and thread counts once. It
 * creates five render pools and five finaliser pools per tenancy, indexed by priority. Initialize
 * recovers messages left in the input and in-progress queues, starts the listener and feeds those
 * messages back in. Each received message is recorded on the in-progress queue and then scheduled
 * as a render request, which later schedules its finalise step through this same instance. Both
 * steps walk down from the requested priority to the nearest enabled pool, or up when none is
 * enabled below.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Messaging;
using System.Threading;
using log4net;
using Midalin.WRS.DAO;
using Midalin.WRS.Helper;
using Midalin.WRS.Helper.Data;
using Midalin.WRS.Helper.OfficeAutomation;
using static Midalin.WRS.ThreadHelper.ThreadPool;

namespace Midalin.WRS.ThreadHelper
{
    public class MSMQMessageProcessor
    {
    
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
  
        /// <summary>
        /// Created by the type initializer, so it exists before Initialize reads it and the pools
        /// are built before any queue is touched; an exception in the constructor, such as a
        /// missing or non-numeric thread count, surfaces as a TypeInitializationException on first
        /// use.
        /// </summary>
        private static readonly MSMQMessageProcessor _instance = new MSMQMessageProcessor();

        /// <summary>
        /// Keyed by the tenancy code as read from the database, or by ALL in single-pool mode; each
        /// array has five slots indexed by priority 0 to 4, left null where that priority's thread
        /// count is zero.
        /// </summary>
        private Dictionary<string , ThreadPoolFamily[]> _tenancyRenderThreadPools;
        /// <summary>
        /// Same layout as the render pools but sized from the finaliser counts, so a priority can
        /// be enabled here and disabled there.
        /// </summary>
        private Dictionary<string , ThreadPoolFamily[]> _tenancyFinaliserThreadPools;

        #region Constructor
        private MSMQMessageProcessor()
        {
            log.Debug(MethodBase.GetCurrentMethod().Name + " started");

            log.Info("Initialising Thread Pools");

            _tenancyRenderThreadPools = new Dictionary<string , ThreadPoolFamily[]>();
            _tenancyFinaliserThreadPools = new Dictionary<string , ThreadPoolFamily[]>();

            // Set when the database lists no tenancies; the pools are then stored under the key
            // ALL while their settings are read under MASTER.
            bool defaultPool = false;
            //Populate based on DB list
            List<string> tenancyList = new List<string>(DBCache.Instance.TenancyList);

            //If nothing exists, plug default pool in as tenancy "ALL"
            if (tenancyList.Count == 0)
            {
                defaultPool = true;
                log.Debug(MethodBase.GetCurrentMethod().Name + ". No tenancies specified, creating one pool for all");
                tenancyList.Add("ALL");
            }

            foreach (string tenancy in tenancyList)
            {
                log.Info("Initialising Thread Pools for tenancy: " + tenancy);

                string tenancyName = tenancy;
                if(defaultPool)
                {
                    tenancyName = "MASTER";
                }

                //Priority 0: Lowest.  4: Highest
                int[] maxRenderThreadCountPriorities = new int[5];
                // Int32.Parse throws on a missing or non-numeric value, so every tenancy needs all
                // five keys.
                maxRenderThreadCountPriorities[ 4 ] = Int32.Parse(ConfigurationHelper.GetLocalValue(tenancyName , "MaxThreadsTop"));
                maxRenderThreadCountPriorities[ 3 ] = Int32.Parse(ConfigurationHelper.GetLocalValue(tenancyName , "MaxThreadsHigh"));
                maxRenderThreadCountPriorities[ 2 ] = Int32.Parse(ConfigurationHelper.GetLocalValue(tenancyName , "MaxThreadsMedium"));
                maxRenderThreadCountPriorities[ 1 ] = Int32.Parse(ConfigurationHelper.GetLocalValue(tenancyName , "MaxThreadsLow"));
                maxRenderThreadCountPriorities[ 0 ] = Int32.Parse(ConfigurationHelper.GetLocalValue(tenancyName , "MaxThreadsBottom"));

                //Allows override of priority finaliser queues to >
                //reduce the number of threads awaiting activity at once
                //Priority 0: Lowest.  4: Highest
                int[] maxFinalThreadCountPriorities = new int[5];
                // Each call passes the matching render count as its third argument, so a priority
                // without its own finaliser setting keeps the render count.
                maxFinalThreadCountPriorities[ 4 ] = Int32.Parse(ConfigurationHelper.GetLocalValue(tenancyName , "MaxFinalThreadsTop" , maxRenderThreadCountPriorities[ 4 ].ToString()));
                maxFinalThreadCountPriorities[ 3 ] = Int32.Parse(ConfigurationHelper.GetLocalValue(tenancyName , "MaxFinalThreadsHigh" , maxRenderThreadCountPriorities[ 3 ].ToString()));
                maxFinalThreadCountPriorities[ 2 ] = Int32.Parse(ConfigurationHelper.GetLocalValue(tenancyName , "MaxFinalThreadsMedium" , maxRenderThreadCountPriorities[ 2 ].ToString()));
                maxFinalThreadCountPriorities[ 1 ] = Int32.Parse(ConfigurationHelper.GetLocalValue(tenancyName , "MaxFinalThreadsLow" , maxRenderThreadCountPriorities[ 1 ].ToString()));
                maxFinalThreadCountPriorities[ 0 ] = Int32.Parse(ConfigurationHelper.GetLocalValue(tenancyName , "MaxFinalThreadsBottom" , maxRenderThreadCountPriorities[ 0 ].ToString()));

                ThreadPoolFamily[] renderThreadPools = new ThreadPoolFamily[5];
                ThreadPoolFamily[] finaliserThreadPools = new ThreadPoolFamily[5];
                // Dictionary.Add throws on a repeated key, so a tenancy listed twice stops
                // construction.
                _tenancyRenderThreadPools.Add(tenancy, renderThreadPools);
                _tenancyFinaliserThreadPools.Add(tenancy, finaliserThreadPools);
                //Share a busy flag across all pools
                BusyFlag busyFlag = new BusyFlag();

                //First one has no parent
                int lastNonZeroedPool = -1;
                //Initialise renderer pools
                for (int priority = 0; priority < 5; priority++)
                {
                    //Create pool if Max Threads>0
                    if (maxRenderThreadCountPriorities[ priority ] > 0)
                    {
                        // The lowest enabled priority gets a pool with no link, and each higher
                        // enabled priority is handed the last enabled pool below it, skipping
                        // disabled slots. With render counts 2,0,3,0,1 for priorities 0 to 4, pool
                        // 0 stands alone, pool 2 is linked to pool 0 and pool 4 to pool 2, while
                        // slots 1 and 3 stay null. All render and finaliser pools of this tenancy
                        // share the one busy flag.
                        if (lastNonZeroedPool == -1)
                        {
                            log.Info("Initialising Renderer Thread Pool " + priority + " for tenancy " + tenancy + " with " + maxRenderThreadCountPriorities[ priority ] + " threads");
                            renderThreadPools[ priority ] = new ThreadPoolFamily(maxRenderThreadCountPriorities[ priority ], tenancy + "-RG Pool-Priority:" + priority, busyFlag);
                        }
                        else
                        {
                            log.Info("Initialising Renderer Thread Pool " + priority + " for tenancy " + tenancy + " with " + maxRenderThreadCountPriorities[ priority ] + " threads.  Child pool is #" + lastNonZeroedPool);
                            renderThreadPools[ priority ] = new ThreadPoolFamily(maxRenderThreadCountPriorities[ priority ], renderThreadPools[ lastNonZeroedPool ], tenancy + "-RG Pool-Priority:" + priority, busyFlag);
                        }
                        // Updated only for enabled priorities, which lets the next enabled pool
                        // skip null slots.
                        lastNonZeroedPool = priority;
                    }
                    else
                    {
                        log.Info("Renderer Thread Pool " + priority + " for tenancy " + tenancy + " is disabled.");
                    }
                }

                //First one has no parent
                lastNonZeroedPool = -1;
                //Initialise finaliser pools
                for (int priority = 0; priority < 5; priority++)
                {
                    //Create pool if Max Threads>0
                    if (maxFinalThreadCountPriorities[ priority ] > 0)
                    {
                        // Reset to -1 before this loop, so the finaliser chain never links to a
                        // render pool.
                        if (lastNonZeroedPool == -1)
                        {
                            log.Info("Initialising Finaliser Thread Pool " + priority + " for tenancy " + tenancy + " with " + maxFinalThreadCountPriorities[ priority ] + " threads");
                            finaliserThreadPools[ priority ] = new ThreadPoolFamily(maxFinalThreadCountPriorities[ priority ], tenancy + "-Final Pool-Priority:" + priority, busyFlag);
                        }
                        else
                        {
                            log.Info("Initialising Finaliser Thread Pool " + priority + " for tenancy " + tenancy + " with " + maxFinalThreadCountPriorities[ priority ] + " threads.  Child pool is #" + lastNonZeroedPool);
                            finaliserThreadPools[ priority ] = new ThreadPoolFamily(maxFinalThreadCountPriorities[ priority ], finaliserThreadPools[ lastNonZeroedPool ], tenancy + "-Final Pool-Priority:" + priority, busyFlag);
                        }
                        lastNonZeroedPool = priority;
                    }
                    else
                    {
                        log.Info("Finaliser Thread Pool " + priority + " for tenancy " + tenancy + " is disabled.");
                    }
                }
            }


        }

        #endregion Constructor
        /// <summary>
        /// Both queues are emptied before the listener starts, and their contents are sent to
        /// InQueueName only afterwards. Leftover requests, including those that were in progress,
        /// therefore re-enter through the input queue.
        /// </summary>
        public static void Initialize()
        {
            log.Info("Initialising message queues");
            MSMQListener listener = new MSMQListener();
            listener.MessageReceived += new MessageReceivedEventHandler(_instance.listener_MessageReceived);

            Message[] unprocessedMessages = listMessagesInQueue("InQueueName");
            Message[] processedMessages = listMessagesInQueue("ProcessingQueueName");

            listener.Start();

            moveMessagesToReceiveQueue(unprocessedMessages);
            moveMessagesToReceiveQueue(processedMessages);
        }
        
        /// <summary>
        /// Waits on every pool, tenancy by tenancy and from priority 0 upward, and only then closes
        /// the Word and Excel pools, so no running request has its Office application ended under
        /// it.
        /// </summary>
        public void ShutDown()
        {
            log.Debug(MethodBase.GetCurrentMethod().Name + " started");
            log.Info("Shutdown.  Instructing thread pools to stop.");

            //Wait for all threads to stop
            // Can't use foreach due to while loop inside the thing we're
            // waiting on.  See ThreadHelper.ThreadPoolFamily.waitForAll for more detail

            foreach (ThreadPoolFamily[] renderPoolFamilies in _tenancyRenderThreadPools.Values)
            {
                for (int priority = 0; priority < 5; priority++)
                {
                    // Disabled priorities have null slots and are skipped.
                    if (renderPoolFamilies[ priority ] != null)
                    {
                        renderPoolFamilies[ priority ].waitForAll();
                    }
                }
            }
            
            // Render pools are waited on first, so a render request finishing in that wait can
            // still queue finalise work, which this second pass then covers.
            foreach (ThreadPoolFamily[] finalPoolFamilies in _tenancyFinaliserThreadPools.Values)
            {
                for (int priority = 0; priority < 5; priority++)
                {
                    if (finalPoolFamilies[ priority ] != null)
                    {
                        finalPoolFamilies[ priority ].waitForAll();
                    }
                }
            }

            log.Info("Shutdown.  All thread pools stopped.");
            log.Info("Shutdown.  Instructing all Office Apps to end.");

            WordPoolManager.GetSingleInstance().CleanUp(true);
            ExcelPoolManager.GetSingleInstance().CleanUp(true);

            log.Info("Shutdown.  All Office apps should be closed.");
            log.Debug(MethodBase.GetCurrentMethod().Name + " finished");
        }

        /// <summary>
        /// Returns the eagerly built instance; render requests use it to schedule their finalise
        /// step.
        /// </summary>
        public static MSMQMessageProcessor GetInstance()
        {
            return _instance;
        }


        /// <summary>
        /// The body is read as a string and parsed into a ReportMsg. Any exception, including a
        /// body that fails to parse, is logged and swallowed, so that message is not scheduled.
        /// </summary>
        private void listener_MessageReceived(object sender , MessageEventArgs args)
        {
            log.Debug(MethodBase.GetCurrentMethod().Name + " started");

            try
            {
                Message msg = args.Message;
                log.Info("Message received: " + (string) msg.Body);
                ReportMsg reportMsg = ReportMsg.GetReportMsgObjectFrom((string) msg.Body);
                // Tenancy filtering applies only when the pools are per tenancy; in single-pool
                // mode every tenancy is accepted. A lone pool under a tenancy actually named ALL
                // is treated as single-pool mode too.
                if(_tenancyRenderThreadPools.Count != 1 || !_tenancyRenderThreadPools.ContainsKey("ALL"))
                {
                    //Only process messages for thread pools I have initialised if I have initialised anything
                    if (!_tenancyRenderThreadPools.ContainsKey(reportMsg.TenancyCd))
                    {
                        log.Error("Message discarded.  This WRS is not configured to receive messages for tenancy " + reportMsg.TenancyCd + ". Request=" + reportMsg.ReportID);
                        using (GeneralDAO dao = GeneralDAO.GetInstance())
                        {
                            // A rejected message gets status 4 in the database and is never placed
                            // on the in-progress queue.
                            dao.LogReportStatusToDB(reportMsg, GeneralDAO.ReportStatus.Aborted);
                            dao.CloseConnection();
                        }
                        return;
                    }
                }

                log.Debug("Putting Message in inProcess Queue: " + (string) msg.Body);

                //You shouldn't add the message to the queue until you've confirmed you'll schedule it.
                MSMQHelper.SendMessageToQueue("ProcessingQueueName" , reportMsg);

                // The message is already on the in-progress queue at this point, so if the process
                // stops, Initialize sends it back to the input queue at the next start.
                AddRenderRequestToThreadPool(reportMsg);
            }
            catch (Exception e)
            {
                log.Error(e.Message , e);
            }
        }

        /// <summary>
        /// Takes a snapshot with GetAllMessages, then receives each message by its Id so it is
        /// removed from the queue, and returns the snapshot; an empty queue gives an empty array.
        /// </summary>
        private static Message[] listMessagesInQueue(string queueName)
        {
            log.Debug(MethodBase.GetCurrentMethod().Name + " started");

            MessageQueue msgQ = MSMQHelper.GetQueueRef(queueName);
            Message[] messages = msgQ.GetAllMessages();

            log.Info("Found " + messages.Length + " on queue " + queueName);
            for (int i = 0; i < messages.Length; i++)
            {
                msgQ.ReceiveById(messages[ i ].Id);
            }

            return messages;
        }

        /// <summary>
        /// Re-sends the received Message objects to InQueueName in snapshot order.
        /// </summary>
        private static void moveMessagesToReceiveQueue(Message[] messages)
        {
            log.Debug(MethodBase.GetCurrentMethod().Name + " started");

            log.Info("Moving  " + messages.Length + " to InQueueName");

            MessageQueue receiveQ = MSMQHelper.GetQueueRef("InQueueName");

            for (int i = 0; i < messages.Length; i++)
            {
                receiveQ.Send(messages[ i ]);
            }
        }

        public void AddRenderRequestToThreadPool(ReportMsg requestToSchedule)
        {
            ReportGeneratorThread reportGeneratorThread = new ReportGeneratorThread(requestToSchedule);

            ThreadPoolFamily[] threadPoolFamily = GetThreadPoolFamilyForTenancy(_tenancyRenderThreadPools,requestToSchedule.TenancyCd);

            AddRequestToThreadPool(requestToSchedule , reportGeneratorThread , threadPoolFamily);
        }

        /// <summary>
        /// Called by a render request after a basic render without errors; carries both the render
        /// result and the original message, which is needed for resubmission.
        /// </summary>
        public void AddFinaliseRequestToThreadPool(ReportDetails reportDetails, ReportMsg requestToSchedule)
        {
            ReportFinaliserThread reportFinaliserThread = new ReportFinaliserThread(reportDetails, requestToSchedule);

            ThreadPoolFamily[] threadPoolFamily = GetThreadPoolFamilyForTenancy(_tenancyFinaliserThreadPools,requestToSchedule.TenancyCd);

            AddRequestToThreadPool(requestToSchedule , reportFinaliserThread , threadPoolFamily);
        }

        /// <summary>
        /// In single-pool mode the ALL entry is returned whatever the tenancy code; otherwise the
        /// indexer throws KeyNotFoundException for a tenancy without pools.
        /// </summary>
        private ThreadPoolFamily[] GetThreadPoolFamilyForTenancy(Dictionary<string, ThreadPoolFamily[]> allPoolFamilies, string tenancyCd)
        {
            ThreadPoolFamily[] threadPoolFamilies;
            if (allPoolFamilies.Count == 1 && allPoolFamilies.ContainsKey("ALL"))
            {
                threadPoolFamilies = allPoolFamilies["ALL"];
            }
            else
            {
                threadPoolFamilies = allPoolFamilies[tenancyCd];
            }
            return threadPoolFamilies;
        }

        /// <summary>
        /// Out-of-range priorities fall back to 0. The loop then walks down from the requested
        /// priority and uses the first enabled pool: with pools only at 0, 2 and 4, priority 3 goes
        /// to pool 2 and priority 9 to pool 0. If no pool is enabled at or below the priority, such
        /// as priority 1 with pools only at 2 and 4, the nearest enabled pool above takes it.
        /// </summary>
        private void AddRequestToThreadPool(ReportMsg requestToSchedule, ThreadPoolRequest request, ThreadPoolFamily[] threadPoolFamily)
        {
            int priority = requestToSchedule.Priority;

            if (priority < 0 || priority > 4)
            {
                log.Warn("Unknown prioity " + priority + " for Request " + requestToSchedule.ReportID);
                priority = 0;
            }

            // Below the lowest enabled pool, the request goes to that pool.
            int lowestPool = Array.FindIndex(threadPoolFamily, pool => pool != null);
            if (priority < lowestPool)
            {
                priority = lowestPool;
            }

            for (int testPriority = priority; testPriority >= 0; testPriority--)
            {
                if (threadPoolFamily[testPriority] != null)
                {
                    log.Info("Adding request to thread pool " + testPriority + ": " + requestToSchedule.Serialize2String());
                    threadPoolFamily[testPriority].addRequestToPoolFamily(request);
                    return;
                }
            }
            log.Error("No thread pool is enabled for Request " + requestToSchedule.ReportID);
        }
   
    }
}
