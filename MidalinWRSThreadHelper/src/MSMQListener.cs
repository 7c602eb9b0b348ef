/*
 * Listens on the queue that MSMQHelper returns for "InQueueName" and raises MessageReceived once
 * for each message. Start hooks both completion handlers and begins one asynchronous operation.
 * Each completion begins the next operation before raising the event, so listening continues until
 * Stop clears the flag. A transactional queue is read with an asynchronous peek followed by a
 * synchronous receive inside a MessageQueueTransaction, because BeginReceive takes no transaction.
 * A non-transactional queue is read directly with BeginReceive.
 */
using System;
using System.Messaging;
using System.Reflection;

using log4net;

using Midalin.WRS.Helper;

namespace Midalin.WRS.ThreadHelper
{
	/// <summary>
	/// Listens on the incoming message queue and raises an event for each message received.
	/// </summary>
	public class MSMQListener
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Checked by StartListening before each new asynchronous operation. Clearing it stops the
		/// loop from beginning another one.
		/// </summary>
		private bool _listen;

		//vars
		private MessageQueue _InQueue;

		public event MessageReceivedEventHandler MessageReceived;

		public MSMQListener()
		{
			this._InQueue = MSMQHelper.GetQueueRef("InQueueName");
		}

		public void Start()
		{
			log.Info("Starting Message Listener on " + this._InQueue.QueueName);
			_listen = true;
			this._InQueue.PeekCompleted+=new PeekCompletedEventHandler(OnPeekCompleted);
			this._InQueue.ReceiveCompleted+=new ReceiveCompletedEventHandler(OnReceiveCompleted);
			// Begins the first operation; each completion handler then begins the next.
			StartListening();
		
		}

		public void Stop()
		{
			log.Info("Stopping Message Listener on " + this._InQueue.QueueName);
			_listen = false;
			this._InQueue.PeekCompleted-=new PeekCompletedEventHandler(OnPeekCompleted);
			this._InQueue.ReceiveCompleted-=new ReceiveCompletedEventHandler(OnReceiveCompleted);
		}

		private void StartListening()
		{

			if(!_listen)
			{
				return;
			}

			if(this._InQueue.Transactional)
			{
				this._InQueue.BeginPeek();
			}
			else
			{
				this._InQueue.BeginReceive();
			}
		}

		private void OnPeekCompleted(object sender, PeekCompletedEventArgs e)
		{
			this._InQueue.EndPeek(e.AsyncResult);
			MessageQueueTransaction tx = new MessageQueueTransaction();
			Message m = null;
			bool committed = false;
			try
			{
				tx.Begin();
				// The peek only shows that a message is waiting. Receive takes it inside the
				// transaction, and the message leaves the queue only when Commit succeeds.
				m = this._InQueue.Receive(tx);
				tx.Commit();
				committed = true;
				// The next peek is begun before handlers run, so a slow handler does not delay
				// noticing the next message.
				this.StartListening();
				this.FireReceiveEvent(m);
			}
			catch(Exception ex)
			{
				log.Error("Error receiving from " + this._InQueue.QueueName, ex);
				// A failed receive or commit is aborted and listening begins again; a committed
				// transaction is left as it is.
				if(!committed)
				{
					tx.Abort();
					this.StartListening();
				}
			}
			finally
			{
				tx.Dispose();
			}
		}

		private void FireReceiveEvent(Message msg)
		{
			// The event is null when nothing has subscribed; handlers run on the thread that
			// completed the asynchronous operation.
			if(this.MessageReceived != null)
			{
				this.MessageReceived(this, new MessageEventArgs(msg));
			}
		}

		private void OnReceiveCompleted(object sender, ReceiveCompletedEventArgs e)
		{
			// Ends the asynchronous receive and returns the message it removed from the queue.
			Message m = this._InQueue.EndReceive(e.AsyncResult);
			this.StartListening();
			this.FireReceiveEvent(m);
		}
	}
}
