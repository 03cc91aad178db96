/*
 * Reads one event's mail settings from the attributes of an XML element, and each property falls
 * back to a second settings object when its attribute is absent, or to a built-in value (empty
 * string, port 25, SSL off) when there is no such object. The message body comes from the
 * element's inner text rather than an attribute. Values are read from the node on every property
 * access and are not cached.
 */
using System.Xml;

namespace NorveNex
{
    public class EventSettings
    {

        XmlNode _node;
        /// <summary>
        /// Fallback for missing values; may be null. Lookups recurse through it, so a fallback with
        /// its own fallback would keep searching down the chain.
        /// </summary>
        EventSettings _default;

        public EventSettings(XmlNode SettingsNode, EventSettings DefaultSettings)
        {
            _node = SettingsNode;
            _default = DefaultSettings;
        }

        public string EventId
        {
            // Unlike the other properties, the id never consults the fallback, so an element
            // without Id yields "" and matches only an empty event id.
            get { return (_node.Attributes["Id"] == null) ? "" : _node.Attributes["Id"].Value; }
        }

        public string SMTPServer
        {
            // Only a missing attribute falls back; an attribute present with an empty value
            // returns "".
            get { return (_node.Attributes["SMTPServer"] == null) ? ((_default == null) ? "" : _default.SMTPServer) : _node.Attributes["SMTPServer"].Value; }
        }
        public int SMTPPort
        {
            // A present attribute goes through int.Parse, so non-numeric text throws
            // FormatException when the property is read.
            get { return (_node.Attributes["SMTPPort"] == null) ? ((_default == null) ? 25 : _default.SMTPPort) : int.Parse(_node.Attributes["SMTPPort"].Value); }
        }

        public string From
        {
            get { return (_node.Attributes["From"] == null) ? ((_default == null) ? "" : _default.From) : _node.Attributes["From"].Value; }
        }
        public string To
        {
            get { return (_node.Attributes["To"] == null) ? ((_default == null) ? "" : _default.To) : _node.Attributes["To"].Value; }
        }
        public string CC
        {
            get { return (_node.Attributes["CC"] == null) ? ((_default == null) ? "" : _default.CC) : _node.Attributes["CC"].Value; }
        }
        public string Subject
        {
            get { return (_node.Attributes["Subject"] == null) ? ((_default == null) ? "" : _default.Subject) : _node.Attributes["Subject"].Value; }
        }

        public string Username
        {
            get { return (_node.Attributes["Username"] == null) ? ((_default == null) ? "" : _default.Username) : _node.Attributes["Username"].Value; }
        }
        public bool EnableSSL
        {
            // bool.Parse accepts "true" or "false" in any letter case; any other text throws.
            get { return (_node.Attributes["EnableSSL"] == null) ? ((_default == null) ? false : _default.EnableSSL) : bool.Parse(_node.Attributes["EnableSSL"].Value); }
        }

        public string Password
        {
            get { return (_node.Attributes["Password"] == null) ? ((_default == null) ? "" : _default.Password) : _node.Attributes["Password"].Value; }
        }

        public string Message
        {
            get { 
                string msg = _node.InnerText;
                // Empty inner text counts as missing here, unlike empty attributes, but
                // whitespace-only text is kept as the message.
                if (string.IsNullOrEmpty(msg))
                {
                    return (_default == null) ? "" : _default.Message;
                }
                return msg;
            }
        }


    }
}
