/*
 * Replaces MSMQ's asynchronous peek and receive types on this machine (see MessageQueue).
 */
using System.Threading;

namespace System.Messaging
{
    public delegate void PeekCompletedEventHandler(object sender, PeekCompletedEventArgs e);

    public delegate void ReceiveCompletedEventHandler(object sender, ReceiveCompletedEventArgs e);

    /// <summary>
    /// Unlike System.Messaging, whose completed-event arguments also carry the message, these give
    /// only AsyncResult, so handlers call EndPeek or EndReceive.
    /// </summary>
    public class PeekCompletedEventArgs : EventArgs
    {
        internal PeekCompletedEventArgs(IAsyncResult result) { AsyncResult = result; }

        public IAsyncResult AsyncResult { get; private set; }
    }

    public class ReceiveCompletedEventArgs : EventArgs
    {
        internal ReceiveCompletedEventArgs(IAsyncResult result) { AsyncResult = result; }

        public IAsyncResult AsyncResult { get; private set; }
    }

    internal class QueueAsyncResult : IAsyncResult
    {
        private readonly ManualResetEvent _done = new ManualResetEvent(false);

        internal Message Message { get; private set; }

        internal void Complete(Message msg)
        {
            Message = msg;
            _done.Set();
        }

        public bool IsCompleted { get { return Message != null; } }
        public WaitHandle AsyncWaitHandle { get { return _done; } }
        public object AsyncState { get { return null; } }
        public bool CompletedSynchronously { get { return false; } }
    }
}
