// Stand-in for the maker's CSTA message library (outside code that can't be had): the XML codec of the messages.

using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Renrodor_CSTA2OAI
{
    /// <summary>
    /// Writes a message object as XML whose root element is its class name, and reads such XML back into an
    /// instance of the class of that name in this namespace. Stateless: the XmlSerializer of each type (and
    /// namespace) is built once on first use and shared by every instance and thread.
    /// </summary>
    public class Serializer
    {
        private const string MessageNamespace = "Renrodor_CSTA2OAI";
        private const string MessageIdAttribute = "messageID";

        private static readonly ConcurrentDictionary<string, Lazy<XmlSerializer>> serializers__ =
            new ConcurrentDictionary<string, Lazy<XmlSerializer>>();

        private static readonly ConcurrentDictionary<string, Type> messageTypes__ = new ConcurrentDictionary<string, Type>();

        public Serializer()
        {
        }

        /// <summary>
        /// An empty xmlNamespace gives a root with no namespace; otherwise it becomes the default namespace. An
        /// empty messageId is left out; otherwise it goes in as the root attribute messageID. No XML declaration,
        /// no xsi/xsd declarations, no indentation; null members and absent optional enums are left out.
        /// </summary>
        public string Serialize(object request, string xmlNamespace, string messageId)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            string ns = xmlNamespace ?? string.Empty;
            XmlSerializer serializer = GetSerializer(request.GetType(), ns);

            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, ns);

            XmlWriterSettings settings = new XmlWriterSettings()
            {
                OmitXmlDeclaration = true,
                Indent = false,
                NewLineHandling = NewLineHandling.Entitize
            };

            string xml;
            using (StringWriter text = new StringWriter(CultureInfo.InvariantCulture))
            {
                using (XmlWriter writer = XmlWriter.Create(text, settings))
                {
                    serializer.Serialize(writer, request, namespaces);
                }
                xml = text.ToString();
            }

            if (!string.IsNullOrEmpty(messageId))
            {
                XElement root = XElement.Parse(xml, LoadOptions.PreserveWhitespace);
                root.SetAttributeValue(MessageIdAttribute, messageId);
                xml = root.ToString(SaveOptions.DisableFormatting);
            }

            return xml;
        }

        /// <summary>
        /// Returns an instance of the class named by the root element, whatever namespace the XML uses, or null
        /// when the text is not XML, names no message class, or does not fit that class.
        /// </summary>
        public object decode(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
                return null;

            try
            {
                XElement root = XElement.Parse(message, LoadOptions.PreserveWhitespace);

                Type type = FindMessageType(root.Name.LocalName);
                if (type == null)
                    return null;

                StripNamespaces(root);

                using (XmlReader reader = root.CreateReader())
                {
                    return GetSerializer(type, string.Empty).Deserialize(reader);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static XmlSerializer GetSerializer(Type type, string xmlNamespace)
        {
            Lazy<XmlSerializer> entry = serializers__.GetOrAdd(type.FullName + "|" + xmlNamespace,
                key => new Lazy<XmlSerializer>(() => string.IsNullOrEmpty(xmlNamespace)
                    ? new XmlSerializer(type)
                    : new XmlSerializer(type, xmlNamespace)));
            return entry.Value;
        }

        // Only hits are cached, so unknown names sent by a peer don't fill the cache.
        private static Type FindMessageType(string name)
        {
            Type type;
            if (messageTypes__.TryGetValue(name, out type))
                return type;

            if (string.IsNullOrEmpty(name) || name.IndexOf('.') >= 0)
                return null;

            type = typeof(Serializer).Assembly.GetType(MessageNamespace + "." + name, false);
            if (type == null || type == typeof(Serializer) || !type.IsClass || !type.IsPublic || type.IsAbstract ||
                type.Namespace != MessageNamespace || type.GetConstructor(Type.EmptyTypes) == null)
                return null;

            return messageTypes__.GetOrAdd(name, type);
        }

        // Puts every element in no namespace, so the XML reads the same whatever namespace it was written with.
        private static void StripNamespaces(XElement root)
        {
            foreach (XElement element in root.DescendantsAndSelf())
            {
                element.Name = element.Name.LocalName;
                element.Attributes().Where(a => a.IsNamespaceDeclaration).ToList().ForEach(a => a.Remove());
            }
        }
    }
}
