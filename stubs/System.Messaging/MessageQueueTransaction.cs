/*
 * Replaces MSMQ's MessageQueueTransaction on this machine (see MessageQueue): messages received in
 * it leave their queue on Commit and go back on Abort, or on Dispose before either.
 */
using System.Collections.Generic;

namespace System.Messaging
{
    public class MessageQueueTransaction : IDisposable
    {
        private readonly List<Message> _received = new List<Message>();

        public void Begin()
        {
            _received.Clear();
        }

        internal void Enlist(Message msg)
        {
            _received.Add(msg);
        }

        public void Commit()
        {
            End(true);
        }

        public void Abort()
        {
            End(false);
        }

        public void Dispose()
        {
            End(false);
        }

        private void End(bool remove)
        {
            foreach (Message msg in _received)
                MessageQueue.Finish(msg, remove);
            _received.Clear();
        }
    }
}
