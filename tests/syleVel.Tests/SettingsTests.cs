using System.IO;
using System.Text;
using System.Xml;

namespace syleVel.Tests
{
    public class SettingsTests
    {
        /// <summary>Writes the options as a caller does and returns the written Exporter node.</summary>
        public static XmlNode RoundTrip(Options options)
        {
            StringWriter text = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(text);
            writer.WriteStartElement("Settings");
            options.Write(ref writer);
            writer.WriteEndElement();
            writer.Flush();
            XmlDocument document = new XmlDocument();
            document.LoadXml(text.ToString());
            return document.DocumentElement.FirstChild;
        }
    }
}
