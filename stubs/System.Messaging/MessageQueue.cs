/*
 * Replaces MSMQ's MessageQueue on this machine, where MSMQ does not run. Each queue is a folder in
 * one store folder shared by every process on the machine (MSMQ_STORE_PATH, or "msmq" in the
 * system temp folder), holding one file per message, named so that they sort in send order. A
 * message is taken by renaming its file, so only one receiver gets it.
 */
using System.IO;
using System.Threading;

namespace System.Messaging
{
    public class MessageQueue
    {
        private const int PollMillis = 100;
        private readonly string _path;
        private readonly string _folder;

        public event PeekCompletedEventHandler PeekCompleted;
        public event ReceiveCompletedEventHandler ReceiveCompleted;

        public MessageQueue(string path)
        {
            _path = path;
            _folder = FolderOf(path);
        }

        public string QueueName { get { return _path; } }

        /// <summary>
        /// Queues made by Create(path) are not transactional.
        /// </summary>
        public bool Transactional { get { return false; } }

        public IMessageFormatter Formatter { get; set; }

        public static bool Exists(string path)
        {
            return Directory.Exists(FolderOf(path));
        }

        public static MessageQueue Create(string path)
        {
            Directory.CreateDirectory(FolderOf(path));
            return new MessageQueue(path);
        }

        private static string FolderOf(string path)
        {
            string store = Environment.GetEnvironmentVariable("MSMQ_STORE_PATH");
            if (string.IsNullOrEmpty(store))
                store = Path.Combine(Path.GetTempPath(), "msmq");
            string name = path.ToLowerInvariant();
            foreach (char c in new[] { '\\', '/', ':', '$' })
                name = name.Replace(c, '_');
            return Path.Combine(store, name);
        }

        /// <summary>
        /// Sends a Message as it is, any other object as the body of a new Message.
        /// </summary>
        public void Send(object obj)
        {
            Message msg = obj as Message;
            Send(obj, msg != null ? msg.Label : null);
        }

        public void Send(object obj, string label)
        {
            Message msg = obj as Message;
            string text = msg != null ? msg.BodyText(Formatter) : Message.Write(Formatter, obj);
            string id = DateTime.UtcNow.Ticks.ToString("D19") + "-" + Guid.NewGuid().ToString("N");
            string tmp = Path.Combine(_folder, id + ".tmp");
            File.WriteAllText(tmp, (label ?? "") + "\n" + text);
            File.Move(tmp, Path.Combine(_folder, id + ".msg"));
        }

        /// <summary>
        /// The messages waiting, in send order, left on the queue.
        /// </summary>
        public Message[] GetAllMessages()
        {
            string[] files = MessageFiles();
            Message[] messages = new Message[files.Length];
            int count = 0;
            foreach (string file in files)
            {
                try
                {
                    messages[count] = Read(file, file);
                    count++;
                }
                catch (IOException)
                {
                    // taken by another receiver meanwhile
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            Array.Resize(ref messages, count);
            return messages;
        }

        public Message ReceiveById(string id)
        {
            Message msg = Take(Path.Combine(_folder, id + ".msg"), ".taken");
            if (msg == null)
                throw new InvalidOperationException("Message requested was not found in the queue specified.");
            Finish(msg, true);
            return msg;
        }

        /// <summary>
        /// Waits for the first message and takes it; it leaves the queue on the transaction's
        /// Commit, and Abort puts it back.
        /// </summary>
        public Message Receive(MessageQueueTransaction transaction)
        {
            Message msg;
            while ((msg = TakeFirst(".tx")) == null)
                Thread.Sleep(PollMillis);
            transaction.Enlist(msg);
            return msg;
        }

        public IAsyncResult BeginPeek()
        {
            return Begin(false);
        }

        public IAsyncResult BeginReceive()
        {
            return Begin(true);
        }

        public Message EndPeek(IAsyncResult asyncResult)
        {
            return ((QueueAsyncResult)asyncResult).Message;
        }

        public Message EndReceive(IAsyncResult asyncResult)
        {
            return ((QueueAsyncResult)asyncResult).Message;
        }

        /// <summary>
        /// Completes on a background thread once a message is there, and raises the event.
        /// </summary>
        private IAsyncResult Begin(bool receive)
        {
            QueueAsyncResult result = new QueueAsyncResult();
            Thread waiter = new Thread(delegate()
            {
                Message msg = null;
                while (msg == null)
                {
                    if (receive)
                    {
                        msg = TakeFirst(".taken");
                        if (msg != null)
                            Finish(msg, true);
                    }
                    else
                    {
                        Message[] all = GetAllMessages();
                        if (all.Length > 0)
                            msg = all[0];
                    }
                    if (msg == null)
                        Thread.Sleep(PollMillis);
                }
                result.Complete(msg);
                if (receive && ReceiveCompleted != null)
                    ReceiveCompleted(this, new ReceiveCompletedEventArgs(result));
                if (!receive && PeekCompleted != null)
                    PeekCompleted(this, new PeekCompletedEventArgs(result));
            });
            waiter.IsBackground = true;
            waiter.Start();
            return result;
        }

        /// <summary>
        /// The files of the messages waiting, in send order.
        /// </summary>
        private string[] MessageFiles()
        {
            string[] files = Directory.GetFiles(_folder, "*.msg");
            Array.Sort(files, StringComparer.Ordinal);
            return files;
        }

        private Message TakeFirst(string suffix)
        {
            foreach (string file in MessageFiles())
            {
                Message msg = Take(file, suffix);
                if (msg != null)
                    return msg;
            }
            return null;
        }

        /// <summary>
        /// Renames the message file so no one else takes it; null when it is gone.
        /// </summary>
        private Message Take(string file, string suffix)
        {
            string taken = file + suffix;
            try
            {
                File.Move(file, taken);
            }
            catch (IOException)
            {
                return null;
            }
            return Read(taken, file);
        }

        private Message Read(string file, string original)
        {
            string text = File.ReadAllText(file);
            int newline = text.IndexOf('\n');
            return new Message(Path.GetFileNameWithoutExtension(original), text.Substring(0, newline),
                text.Substring(newline + 1), Formatter, file, original);
        }

        /// <summary>
        /// Removes a taken message for good, or puts it back on the queue.
        /// </summary>
        internal static void Finish(Message msg, bool remove)
        {
            if (remove)
                File.Delete(msg.TakenFile);
            else
                File.Move(msg.TakenFile, msg.OriginalFile);
        }
    }
}
