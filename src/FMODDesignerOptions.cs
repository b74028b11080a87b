/*
 * Holds the settings of the FMODDesigner exporter and saves them as attributes of a single
 * Exporter element. Write and Read handle the base Options attributes, this class's own fields,
 * and the attributes of the default SoundDef and SimpleEvent on that same element. This works
 * because those two types prefix every attribute name they use. Read only acts when the element's
 * Name is FMODDesigner.
 */
using System;
using System.Xml;

namespace syleVel
{
    public class FMODDesignerOptions : Options
    {
        /// <summary>
        /// Version strings this exporter lists; nothing in this class checks the Version property
        /// against them.
        /// </summary>
        public static readonly string[] SupportedVersions = 
        { 
            "4.xx" 
        };

        private string m_version = "";

        private bool m_bCreateSimpleEvents = true;

        private bool m_bCreateSoundDefs;

        private string m_soundBankName = "cylerel bank";

        private string m_eventGroupName = "cylerel event group";

        /// <summary>
        /// Both defaults are created up front, so Write and Read can call into them without a null
        /// check unless a caller assigns null through the setters.
        /// </summary>
        private SoundDef m_defaultSoundDef = new SoundDef();

        private SimpleEvent m_defaultSimpleEvent = new SimpleEvent();          

        public string Version
        {
            get { return m_version; }
            set { m_version = value; }
        }  
    
        public SimpleEvent DefaultSimpleEvent
        {
            get { return m_defaultSimpleEvent; }
            set { m_defaultSimpleEvent = value; }
        }
        public SoundDef DefaultSoundDef
        {
            get { return m_defaultSoundDef; }
            set { m_defaultSoundDef = value; }
        }

        public bool CreateSimpleEvents
        {
            get {return m_bCreateSimpleEvents;}
            set{m_bCreateSimpleEvents = value;}
        }
        
        public bool CreateSoundDefs
        {
            get { return m_bCreateSoundDefs; }
            set { m_bCreateSoundDefs = value; }
        }

        public string SoundBankName
        {
            get { return m_soundBankName; }
            set { m_soundBankName = value; }
        }

        public string EventGroupName
        {
            get { return m_eventGroupName; }
            set { m_eventGroupName = value; }
        }

        public override void Write(ref XmlTextWriter writer)
        {
            writer.WriteStartElement("Exporter");
            // Name is written first, and Read uses it to decide whether an element belongs to this
            // exporter.
            writer.WriteAttributeString("Name", "FMODDesigner");
            base.Write(ref writer);  
            
            writer.WriteAttributeString("Version", m_version);

            writer.WriteAttributeString("CreateSimpleEvents", m_bCreateSimpleEvents.ToString());
            writer.WriteAttributeString("CreateSoundDefs", m_bCreateSoundDefs.ToString());
                                    
            writer.WriteAttributeString("SoundBankName", m_soundBankName);
            writer.WriteAttributeString("EventGroupName", m_eventGroupName);

            m_defaultSoundDef.Write(ref writer);
            m_defaultSimpleEvent.Write(ref writer);

            writer.WriteEndElement();
        }

        public override void Read(XmlNode node)
        {
            // An element naming another exporter is ignored and every field keeps its value. If
            // the Name attribute is missing, the lookup returns null and this line throws.
            if (node.Attributes["Name"].Value == "FMODDesigner")
            {
                base.Read(node);

                // Version is optional: if the attribute is missing, the exception is swallowed and
                // m_version keeps its previous value, so files saved without it still load.
                try 
                {
                    m_version = node.Attributes["Version"].Value;  
                }
                catch (Exception ){   }

                // These attributes are required: a missing one throws, leaving the fields assigned
                // before it already changed. Convert.ToBoolean accepts the True/False text that
                // bool.ToString wrote.
                m_bCreateSimpleEvents = Convert.ToBoolean(node.Attributes["CreateSimpleEvents"].Value);
                m_bCreateSoundDefs = Convert.ToBoolean(node.Attributes["CreateSoundDefs"].Value);

                m_soundBankName = node.Attributes["SoundBankName"].Value;
                m_eventGroupName = node.Attributes["EventGroupName"].Value;

                // Both defaults read their own prefixed attributes from this same node.
                m_defaultSoundDef.Read(node);                
                m_defaultSimpleEvent.Read(node);
            }
        }
    }
}
