using System;
using System.Globalization;
using System.Xml;

namespace syleVel
{
    /// <summary>
    /// Contains all the export options for creating an audio-structure inside a Cocos project.
    /// </summary>
    public class CocosOptions: Options
    {
        /// <summary>
        /// Stored as a number in audio .meta files: WebAudio is 0, DomAudio is 1.
        /// </summary>
        public enum Download
        {
            WebAudio,
            DomAudio,
        }

        /// <summary>
        /// AudioAssetsOnly skips every scene edit; the other two choose how nodes are laid out.
        /// </summary>
        public enum Objects
        {
            AudioAssetsOnly,
            OneNodePerAudioAsset,
            OneNodeForAllAudioAssets
        }

        private Version         m_version;
        private string          m_resourcesFolder = "";
        /// <summary>
        /// Stored relative to the project; Export turns it into an absolute path on the options
        /// instance.
        /// </summary>
        private string          m_sceneFile = "";
        private string          m_nodeName = "";
        private Objects         m_objectsCreated  = Objects.OneNodePerAudioAsset;
        private Download        m_downloadMode;
        private float           m_volume = 1.0f;
        private bool            m_bMuted;
        private bool            m_bLooped;
        private bool            m_bPlayOnLoad;
        private bool            m_bPreload;


        /// <summary>
        /// Returns/sets version number of Cocos project.
        /// </summary>
        public Version Version             { get { return m_version; } set { m_version = value; } }

        /// <summary>
        /// Returns/sets target folder for audio files.
        /// </summary>
        public string ResourcesFolder      { get { return m_resourcesFolder; } set { m_resourcesFolder = value; } }

        /// <summary>
        /// Returns/sets which scene file to use.
        /// </summary>
        public string SceneFile            { get { return m_sceneFile; } set { m_sceneFile = value; } }

        /// <summary>
        /// Determines whether any objects are being created while exporting, and how.
        /// </summary>
        public Objects ObjectsCreated      { get { return m_objectsCreated; } set {m_objectsCreated = value; } }

        /// <summary>
        /// Returns/sets the name of the new node (if such is to be created).
        /// </summary>
        public string NodeName             { get { return m_nodeName; } set { m_nodeName = value; } }

        /// <summary>
        /// Returns/sets the mode for the download mod.
        /// </summary>
        public Download DownloadMode       { get{ return m_downloadMode; } set { m_downloadMode = value; } }

        /// <summary>
        /// Returns/sets the default value for the volume AudioSource components.
        /// </summary>
        public float Volume                { get{ return m_volume; } set { m_volume = value; } }

        /// <summary>
        /// Returns/sets the default value for the mute AudioSource components.
        /// </summary>
        public bool Muted                  { get{ return m_bMuted; } set { m_bMuted = value; } }

        /// <summary>
        /// Returns/sets the default value for the looped AudioSource components.
        /// </summary>
        public bool Looped                 { get{ return m_bLooped; } set { m_bLooped = value; } }

        /// <summary>
        /// Returns/sets the default value for the play on load AudioSource components.
        /// </summary>
        public bool PlayOnLoad             { get{ return m_bPlayOnLoad; } set { m_bPlayOnLoad = value; } }

        /// <summary>
        /// Returns/sets the default value for the preload AudioSource components.
        /// </summary>
        public bool Preload                { get{ return m_bPreload; } set { m_bPreload = value; } }


        /// <summary>
        /// Write all options to the given xml writer.
        /// </summary>
        /// <param name="writer"></param>
        override public void Write(ref System.Xml.XmlTextWriter writer)
        {
            // the exporter element.
            writer.WriteStartElement("Exporter");
            // Must stay "Cocos" to match the name check in Read.
            writer.WriteAttributeString("Name", "Cocos");

            // common elements.
            base.Write(ref writer);

            // attributes.
            writer.WriteAttributeString("Version",         m_version.ToString());
            writer.WriteAttributeString("ObjectsCreated",  m_objectsCreated.ToString());
            writer.WriteAttributeString("DownloadMode",    m_downloadMode.ToString());
            writer.WriteAttributeString("ResourcesFolder", m_resourcesFolder);
            writer.WriteAttributeString("SceneFile",       m_sceneFile);
            writer.WriteAttributeString("NodeName",        m_nodeName);
            // Volume is written and read with the invariant culture, so settings load under any
            // locale.
            writer.WriteAttributeString("Volume",          m_volume.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Muted",           m_bMuted.ToString());
            writer.WriteAttributeString("Looped",          m_bLooped.ToString());
            writer.WriteAttributeString("PlayOnLoad",      m_bPlayOnLoad.ToString());
            writer.WriteAttributeString("Preload",         m_bPreload.ToString());

            writer.WriteEndElement();
        }

        /// <summary>
        /// Read all options from the given xml node.
        /// </summary>
        /// <param name="node"></param>
        override public void Read(System.Xml.XmlNode node)
        {
            // only read if this refers to the right exporter.
            if (node.Attributes["Name"].Value == "Cocos")
            {
                // parse base info.
                base.Read(node);

                // parse all attributes.
                try
                {
                    // A failing attribute stops parsing; later fields keep their old values with
                    // no error shown.
                    m_version         = new Version(node.Attributes["Version"].Value);
                    m_objectsCreated  = (Objects)Enum.Parse(typeof(Objects), node.Attributes["ObjectsCreated"].Value);
                    m_downloadMode    = (Download)Enum.Parse(typeof(Download), node.Attributes["DownloadMode"].Value);
                    m_resourcesFolder = node.Attributes["ResourcesFolder"].Value;
                    m_sceneFile       = node.Attributes["SceneFile"].Value;
                    m_nodeName        = node.Attributes["NodeName"].Value;
                    m_volume          = Convert.ToSingle(node.Attributes["Volume"].Value, CultureInfo.InvariantCulture);
                    m_bMuted          = Convert.ToBoolean(node.Attributes["Muted"].Value);
                    m_bLooped         = Convert.ToBoolean(node.Attributes["Looped"].Value);
                    m_bPlayOnLoad     = Convert.ToBoolean(node.Attributes["PlayOnLoad"].Value);
                    m_bPreload        = Convert.ToBoolean(node.Attributes["Preload"].Value);
                }
                catch(Exception)
                    { }
            }
        }
    }
}
