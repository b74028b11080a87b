using System;
using System.Xml;

namespace syleVel
{
    /// <summary>
    /// Stores the options for exporting the selected sounds as sound resources of a GameMaker project (.yyp).
    /// </summary>
    public class GameMakerOptions : Options
    {
        /// <summary>
        /// Write all options to the given xml writer.
        /// </summary>
        override public void Write(ref System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("Exporter");
            writer.WriteAttributeString("Name", "GameMaker");
            base.Write(ref writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Read all options from the given xml node.
        /// </summary>
        override public void Read(System.Xml.XmlNode node)
        {
            if (node.Attributes["Name"].Value == "GameMaker")
            {
                base.Read(node);
            }
        }
    }
}
