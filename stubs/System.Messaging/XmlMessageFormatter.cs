/*
 * Replaces MSMQ's XmlMessageFormatter on this machine (see MessageQueue): bodies are written with
 * XmlSerializer and read back as the first target type that fits.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace System.Messaging
{
    /// <summary>
    /// Unlike System.Messaging's IMessageFormatter, whose Read and Write take a Message, this
    /// stub's formatter works on body text alone.
    /// </summary>
    public interface IMessageFormatter
    {
        string Write(object body);
        object Read(string bodyText);
    }

    public class XmlMessageFormatter : IMessageFormatter
    {
        private readonly Type[] _targetTypes;

        public XmlMessageFormatter(Type[] targetTypes)
        {
            _targetTypes = targetTypes;
        }

        public string Write(object body)
        {
            StringWriter text = new StringWriter();
            new XmlSerializer(body.GetType()).Serialize(text, body);
            return text.ToString();
        }

        public object Read(string bodyText)
        {
            foreach (Type type in _targetTypes)
            {
                XmlSerializer serializer = new XmlSerializer(type);
                using (XmlReader reader = XmlReader.Create(new StringReader(bodyText)))
                {
                    if (serializer.CanDeserialize(reader))
                        return serializer.Deserialize(reader);
                }
            }
            throw new InvalidOperationException("Cannot deserialize the message passed as an argument. Cannot recognize the serialization format.");
        }
    }
}
