using System;
using System.Collections.Generic;

namespace syleVel
{
    /// <summary>
    /// One cc.AudioSource component entry written into a Cocos scene's JSON array.
    /// </summary>
    public class AudioSource
    {
        /// <summary>
        /// Index of the owning node in the scene's object array, used as its "__id__" reference.
        /// </summary>
        private uint          m_nodeID;    // reference to the node referred to by this audio source.
        /// <summary>
        /// Must equal the uuid written in the audio file's .meta file, or the clip reference points
        /// at nothing.
        /// </summary>
        private Guid          m_uuID;      // unique ID of the asset.
        private string        m_ID;        // 16 character id...

        /// <summary>
        /// ID of the node this audio source is attached to.
        /// </summary>
        public uint NodeID
        {
            get { return m_nodeID; }
            set { m_nodeID = value; }
        }

        /// <summary>
        /// Unique ID of the asset this audio source refers to.
        /// </summary>
        public Guid UUID
        {
            get { return m_uuID; }
            set { m_uuID = value; }
        }

        /// <summary>
        /// Unique 16 character id.
        /// </summary>
        public string ID
        {
            get { return m_ID; }
            set { m_ID = value; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nodeID">ID of the node the source references.</param>
        /// <param name="uuID">UUID of the audio file the source references.</param>
        /// <param name="ID">16 character id.</param>
        public AudioSource(uint nodeID, Guid uuID, string ID)
        {
            m_nodeID   = nodeID;
            m_uuID     = uuID;
            m_ID       = ID;
        }

        /// <summary>
        /// Write the audio source element to the lines at the given position.
        /// </summary>
        /// <param name="lines">List of lines to write element to.</param>
        /// <param name="pos">Position in list of lines.</param>
        /// <param name="options">Options structure.</param>
        public void Write(ref List<string> lines, ref int pos, ref CocosOptions options, bool bLastNode)
        {
            lines.Insert(pos++, "  {");
            lines.Insert(pos++, "    \"__type__\": \"cc.AudioSource\",");
            lines.Insert(pos++, "    \"_name\": \"\",");
            lines.Insert(pos++, "    \"_objFlags\": 0,");
            lines.Insert(pos++, "    \"node\": {");
            lines.Insert(pos++, "      \"__id__\": " + m_nodeID.ToString());
            lines.Insert(pos++, "    },");
            lines.Insert(pos++, "    \"_enabled\": true,");
            lines.Insert(pos++, "    \"_clip\": {");
            lines.Insert(pos++, "      \"__uuid__\": \"" + m_uuID.ToString() + "\"");
            lines.Insert(pos++, "    },");
            // Volume is formatted with the invariant culture, so JSON gets "0.5" on any locale.
            lines.Insert(pos++, "    \"_volume\": " + options.Volume.ToString(System.Globalization.CultureInfo.InvariantCulture).ToLower() + ",");
            // bool.ToString gives "True"/"False"; lowering gives the JSON literals true/false.
            lines.Insert(pos++, "    \"_mute\": " + options.Muted.ToString().ToLower() + ",");
            lines.Insert(pos++, "    \"_loop\": " + options.Looped.ToString().ToLower() + ",");
            lines.Insert(pos++, "    \"playOnLoad\": " + options.PlayOnLoad.ToString().ToLower() + ",");
            lines.Insert(pos++, "    \"preload\": " + options.Preload.ToString().ToLower() + ",");
            lines.Insert(pos++, "    \"_id\": \"" + m_ID + "\"");

            if(bLastNode)
                lines.Insert(pos++, "  }");
            else
                lines.Insert(pos++, "  },");
        }
    }
}
