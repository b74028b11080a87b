/*
 * Small XML helpers: one writes a value as an element's only attribute, the other collects an
 * attribute's values from a document.
 */
using System.Xml;
using System.Collections.Generic;

namespace syleVel
{
    class XmlUtils
    {
        /// <summary>
        /// Produces an empty element, for example fileSize with a value attribute of 1024, rather
        /// than element text.
        /// </summary>
        public static void WriteElement(ref XmlTextWriter writer, string name, string value)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("value", value);
            writer.WriteEndElement();
        }

        public static List<string> RetrieveValuesForAttribute(ref XmlDocument document, string attributeName)
        {
            List<string> strings = new List<string>();

            // The name goes into the XPath unescaped, so it must be a valid XPath name. Matches
            // come from the whole document, in document order.
            string XPathToSelect = "//*[@" + attributeName + "]";
            XmlNodeList nodeList = document.SelectNodes(XPathToSelect);

            foreach (XmlNode node in nodeList)
            {
                strings.Add(node.Attributes[attributeName].InnerText);
            }

            return strings;
        }
    }
}
