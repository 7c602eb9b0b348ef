/*
 * Tests the thread pool family: chained pools where a busy pool hands requests to the one below,
 * waitForAll, the demo main, and the reentrant BusyFlag lock with its condition variable. Blocking
 * Job requests make the timing visible. Each Job records its thread, sets Started and blocks until
 * Release is set. Waits use five-second timeouts, so a hang fails the test instead of stalling it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Midalin.WRS.ThreadHelper;
using Xunit;

namespace MidalinWRS.Tests
{
    public class PoolTests
    {
        /// <summary>
        /// Records the thread it ran on, then waits until released.
        /// </summary>
        private class Job : Midalin.WRS.ThreadHelper.ThreadPool.ThreadPoolRequest
        {
            public readonly ManualResetEvent Started = new ManualResetEvent(false);
            public readonly ManualResetEvent Release = new ManualResetEvent(false);
            public Thread RanOn;

            public override void Invoke()
            {
                RanOn = Thread.CurrentThread;
                Started.Set();
                Release.WaitOne();
            }
        }

        /// <summary>
        /// Returns only once a worker is inside Invoke, so the caller knows that worker is
        /// occupied.
        /// </summary>
        private static Job Started(ThreadPoolFamily pool)
        {
            Job job = new Job();
            pool.addRequestToPoolFamily(job);
            Assert.True(job.Started.WaitOne(5000));
            return job;
        }

        [Fact]
        public void Family_PassesRequestsDownAndLowerWorkersTakeQueuedRequestsFromAbove()
        {
            // The two one-worker pools share one flag, with low chained below top.
            BusyFlag flag = new BusyFlag();
            ThreadPoolFamily low = new ThreadPoolFamily(1, "low", flag);
            ThreadPoolFamily top = new ThreadPoolFamily(1, low, "top", flag);

            Job onTop = Started(top);
            // Top's only worker is blocked, so the second request is expected to run on low's
            // worker.
            Job passedDown = Started(top);
            Assert.NotSame(onTop.RanOn, passedDown.RanOn);

            Job queued = new Job();
            // Both workers are busy, so the request must wait. It is expected to start only when
            // low's worker frees and takes it from top, on that same thread.
            top.addRequestToPoolFamily(queued);
            Assert.False(queued.Started.WaitOne(300));
            passedDown.Release.Set();
            Assert.True(queued.Started.WaitOne(5000));
            Assert.Same(passedDown.RanOn, queued.RanOn);

            onTop.Release.Set();
            queued.Release.Set();
            // After waitForAll the pools are shut down, so a further request is rejected.
            top.waitForAll();
            low.waitForAll();
            Exception e = Assert.Throws<Exception>(() => top.addRequestToPoolFamily(new Job()));
            Assert.StartsWith("Thread Pool has shut down", e.Message);
        }

        [Fact]
        public void WaitForAll_ReturnsToEveryWaiterWhenTheLastRequestEnds()
        {
            ThreadPoolFamily pool = new ThreadPoolFamily(1, "one", new BusyFlag());
            Job job = Started(pool);
            // Two waiters block on the same running request; the sleep lets both start waiting
            // before it is released.
            Thread[] waiters = { new Thread(() => pool.waitForAll(false)), new Thread(() => pool.waitForAll(false)) };
            foreach (Thread waiter in waiters)
            {
                waiter.IsBackground = true;
                waiter.Start();
            }
            Thread.Sleep(300);
            job.Release.Set();
            foreach (Thread waiter in waiters)
                Assert.True(waiter.Join(5000));
            pool.waitForAll();
        }

        [Fact]
        public void Main_RunsTheHarnessWithTheMasterSizes()
        {
            TestRoot root = new TestRoot(new Dictionary<string, string>());
            // Sizes for the five levels, with High and Low given no workers.
            root.WriteConfig("MASTER/Local.config", new Dictionary<string, string> {
                { "MaxThreadsTop", "1" }, { "MaxThreadsHigh", "0" }, { "MaxThreadsMedium", "1" },
                { "MaxThreadsLow", "0" }, { "MaxThreadsBottom", "25" } });
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured to read the harness's trace and is restored in finally
            // even if main throws.
            Console.SetOut(output);
            try
            {
                ThreadPoolFamily.main(new string[0]);
            }
            finally
            {
                Console.SetOut(console);
            }
            // Levels without a pool step down: requests land on pools 0, 2 and 4 only.
            string text = output.ToString();
            // Request 99 is expected to finish, and to land on pools 0 and 4 but never on the
            // empty levels 1 and 3.
            Assert.Contains("Finishing 99 p=", text);
            Assert.Contains(" p=0", text);
            Assert.Contains(" p=4", text);
            Assert.DoesNotContain(" p=1", text);
            Assert.DoesNotContain(" p=3", text);
            Assert.DoesNotContain("This is bad", text);
        }

        [Fact]
        public void BusyFlag_IsReentrantAndOwnedByOneThread()
        {
            BusyFlag flag = new BusyFlag();
            // The flag is taken twice by one thread and freed once, so it is still held and
            // another thread's try fails.
            flag.getBusyFlag();
            flag.getBusyFlag();
            flag.freeBusyFlag();
            bool other = true;
            Thread t = new Thread(() => other = flag.tryGetBusyFlag());
            t.Start();
            t.Join();
            Assert.False(other);

            // The second free releases it, so another thread can now take it.
            flag.freeBusyFlag();
            t = new Thread(() => other = flag.tryGetBusyFlag());
            t.Start();
            t.Join();
            Assert.True(other);
        }

        [Fact]
        public void CondVar_NeedsTheFlagAndWakesAWaiter()
        {
            BusyFlag flag = new BusyFlag();
            CondVar cv = new CondVar(flag);
            // Waiting or signalling without holding the flag is expected to throw.
            Assert.Throws<Exception>(() => cv.cvWait());
            Assert.Throws<Exception>(() => cv.cvSignal());

            bool woken = false;
            ManualResetEvent owning = new ManualResetEvent(false);
            Thread waiter = new Thread(() =>
            {
                flag.getBusyFlag();
                owning.Set();
                cv.cvWait();
                woken = true;
                flag.freeBusyFlag();
            });
            waiter.Start();
            owning.WaitOne();
            // Taken only once cvWait has freed it; the signal then waits for the waiter's monitor.
            flag.getBusyFlag();
            // The signal is sent while holding the flag. The waiter can only resume, and set
            // woken, after the flag is freed next.
            cv.cvSignal();
            flag.freeBusyFlag();
            // Join also makes the waiter's write to woken visible to this thread.
            Assert.True(waiter.Join(5000));
            Assert.True(woken);
        }
    }
}
