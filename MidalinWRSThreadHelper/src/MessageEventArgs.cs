/*
 * Event data that gives MessageReceived handlers the message just taken from the queue.
 */
using System;
using System.Messaging;

namespace Midalin.WRS.ThreadHelper
{
	/// <summary>
	/// Event data carrying a received queue message.
	/// </summary>
	public class MessageEventArgs:EventArgs
	{

		private Message _message;

		public Message Message{get{return this._message;}}

		public MessageEventArgs(Message msg)
		{
			this._message = msg;
		}
	}
}
