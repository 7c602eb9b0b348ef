/*
 * Signature for handlers of messages raised by the queue listener.
 */
using System.Messaging;

namespace Midalin.WRS.ThreadHelper
{
    public delegate void MessageReceivedEventHandler(object sender , MessageEventArgs args);
}
