using System;
using System.Xml;

namespace syleVel
{
    /// <summary>
    /// Stores the options for exporting the selected sounds as tracks of a Reaper project (.RPP).
    /// </summary>
    public class ReaperOptions : Options
    {
        /// <summary>
        /// Write all options to the given xml writer.
        /// </summary>
        override public void Write(ref System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("Exporter");
            writer.WriteAttributeString("Name", "Reaper");
            base.Write(ref writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Read all options from the given xml node.
        /// </summary>
        override public void Read(System.Xml.XmlNode node)
        {
            if (node.Attributes["Name"].Value == "Reaper")
            {
                base.Read(node);
            }
        }
    }
}
