/*
 * Replaces MSMQ's Message on this machine (see MessageQueue): a body, a label and the id that
 * ReceiveById takes.
 */
namespace System.Messaging
{
    public class Message
    {
        private object _body;
        private readonly string _bodyText;
        private readonly IMessageFormatter _formatter;
        internal readonly string TakenFile;
        internal readonly string OriginalFile;

        internal Message(string id, string label, string bodyText, IMessageFormatter formatter, string takenFile, string originalFile)
        {
            Id = id;
            Label = label;
            _bodyText = bodyText;
            _formatter = formatter;
            TakenFile = takenFile;
            OriginalFile = originalFile;
        }

        public string Id { get; private set; }

        public string Label { get; set; }

        /// <summary>
        /// A received body is read back by the queue's formatter, as MSMQ does.
        /// </summary>
        public object Body
        {
            get
            {
                if (_body == null && _bodyText != null)
                {
                    if (_formatter == null)
                        throw new InvalidOperationException("Cannot find a formatter capable of reading this message.");
                    _body = _formatter.Read(_bodyText);
                }
                return _body;
            }
            set { _body = value; }
        }

        internal string BodyText(IMessageFormatter formatter)
        {
            return _bodyText ?? Write(formatter, _body);
        }

        internal static string Write(IMessageFormatter formatter, object body)
        {
            return (formatter ?? new XmlMessageFormatter(new Type[0])).Write(body);
        }
    }
}
