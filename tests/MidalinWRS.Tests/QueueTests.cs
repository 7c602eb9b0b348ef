/*
 * Exercises the queue helper against queues kept under a fresh test root. It covers sending,
 * listing, removing by report id, transactional and asynchronous receives, queue creation and the
 * service-process check. Each test first calls Root, which writes new settings and points the
 * queue store at a new folder, so queues from earlier tests are not seen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Messaging;
using System.Threading;
using Midalin.WRS.Helper;
using Midalin.WRS.Helper.Data;
using Xunit;

namespace MidalinWRS.Tests
{
    public class QueueTests
    {
        /// <summary>
        /// The default process name matches no running process, so CheckIfServiceRunning reports
        /// false unless a caller passes a real name.
        /// </summary>
        private static TestRoot Root(string processName = "no-such-process")
        {
            return new TestRoot(new Dictionary<string, string> {
                { "InQueueName", @".\private$\wrsin" }, { "ProcessingQueueName", @".\private$\wrsproc" },
                { "WRSServiceProcessName", processName } });
        }

        private static ReportMsg Request(int reportId)
        {
            return new ReportMsg(1, "ACME", reportId, 2, 1, 0, true);
        }

        [Fact]
        public void SendListRemoveAndReceiveInATransaction()
        {
            Root();
            Assert.True(MSMQHelper.SendMessageToQueue("InQueueName", Request(41)));
            Assert.True(MSMQHelper.SendMessageToQueue("InQueueName", Request(42)));

            MessageQueue queue = MSMQHelper.GetQueueRef("InQueueName");
            Message[] all = queue.GetAllMessages();
            Assert.Equal(2, all.Length);
            // Messages keep their send order, and SendMessageToQueue labels each one with its
            // report id as text and stores the request's Serialize2String output as a string body.
            Assert.Equal("41", all[0].Label);
            Assert.Equal(Request(41).Serialize2String(), (string)all[0].Body);

            // Removal goes by the report id carried in the label, so 41 goes and 42 stays.
            MSMQHelper.RemoveMessageFromQueue("InQueueName", 41);
            Assert.Equal("42", Assert.Single(queue.GetAllMessages()).Label);

            MessageQueueTransaction tx = new MessageQueueTransaction();
            tx.Begin();
            // A receive inside an open transaction hides the message at once; Abort puts it back,
            // and only Commit removes it for good.
            Assert.Equal(42, ReportMsg.GetReportMsgObjectFrom((string)queue.Receive(tx).Body).ReportID);
            Assert.Empty(queue.GetAllMessages());
            tx.Abort();
            Assert.Single(queue.GetAllMessages());

            tx.Begin();
            queue.Receive(tx);
            tx.Commit();
            Assert.Empty(queue.GetAllMessages());
        }

        [Fact]
        public void BeginReceiveRaisesItsEventForALaterMessage()
        {
            Root();
            MessageQueue queue = MSMQHelper.GetQueueRef("InQueueName");
            Message received = null;
            ManualResetEvent done = new ManualResetEvent(false);
            queue.ReceiveCompleted += delegate(object sender, ReceiveCompletedEventArgs e)
            {
                received = queue.EndReceive(e.AsyncResult);
                done.Set();
            };
            queue.BeginReceive();
            // The 300 ms pause shows that the callback does not fire while the queue is still
            // empty.
            Thread.Sleep(300);
            Assert.Null(received);

            MSMQHelper.SendMessageToQueue("InQueueName", Request(43));
            Assert.True(done.WaitOne(5000));
            Assert.Equal("43", received.Label);
            // EndReceive in the callback consumes the message, so nothing is left to list.
            Assert.Empty(queue.GetAllMessages());
        }

        [Fact]
        public void MissingQueuesAndGoneMessages()
        {
            Root();
            Assert.False(MSMQHelper.CheckIfQueueExists("ProcessingQueueName"));
            // GetQueueRef creates a queue that does not exist yet, as the next check shows.
            MessageQueue queue = MSMQHelper.GetQueueRef("ProcessingQueueName");
            Assert.True(MSMQHelper.CheckIfQueueExists("ProcessingQueueName"));

            MSMQHelper.SendMessageToQueue("ProcessingQueueName", Request(44));
            string id = queue.GetAllMessages()[0].Id;
            queue.ReceiveById(id);
            // ReceiveById throws InvalidOperationException for an id that has already been
            // received.
            Assert.Throws<InvalidOperationException>(() => queue.ReceiveById(id));
        }

        [Fact]
        public void CheckIfServiceRunningLooksUpTheProcessName()
        {
            Root();
            Assert.False(MSMQHelper.CheckIfServiceRunning());
            // A second root replaces the settings and names the test runner's own process.
            Root(Process.GetCurrentProcess().ProcessName);
            Assert.True(MSMQHelper.CheckIfServiceRunning());
        }
    }
}
