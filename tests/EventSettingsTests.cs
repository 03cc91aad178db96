/*
 * Checks how EventSettings fills each property from an XML element: attributes on the element win,
 * missing ones fall back to a defaults instance, and with no defaults built-in values apply. Node
 * parses a string and returns its root element for the constructor.
 */
using System.Xml;
using Xunit;

namespace NorveNex.Tests
{
    public class EventSettingsTests
    {
        static XmlNode Node(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Fact]
        public void FallbackRules()
        {
            var defaults = new EventSettings(Node(@"<D Id=""d"" SMTPServer=""mail.example.com"" SMTPPort=""587"" EnableSSL=""True"" Subject=""Default"">default text</D>"), null);
            var settings = new EventSettings(Node(@"<E Id=""e"" Subject=""Own"" />"), defaults);

            Assert.Equal("Own", settings.Subject);
            Assert.Equal("mail.example.com", settings.SMTPServer);
            Assert.Equal(587, settings.SMTPPort);
            Assert.True(settings.EnableSSL);
            Assert.Equal("default text", settings.Message);

            // Id does not fall back: the defaults' Id of d is not inherited, so EventId stays
            // empty.
            var noId = new EventSettings(Node("<E />"), defaults);
            Assert.Equal("", noId.EventId);

            var bare = new EventSettings(Node("<E />"), null);
            Assert.Equal(25, bare.SMTPPort);
            Assert.False(bare.EnableSSL);
            Assert.Equal("", bare.From);
            Assert.Equal("", bare.Message);
        }
    }
}
