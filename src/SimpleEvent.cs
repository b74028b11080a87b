/*
 * Holds the property values of a default simple event and converts them to and from XML
 * attributes. Write appends one attribute per field to whatever element the writer has open, each
 * name prefixed with SimpleEvent_. Read looks up the same names on a node, so the two must be
 * changed together when a field is added or renamed. Floats are written and parsed with the
 * invariant culture, while integers and enum values are stored as plain decimal text. Read needs
 * every attribute to be present.
 */
using System;
using System.Globalization;
using System.Xml;

namespace syleVel
{
    public class SimpleEvent
    {
        /// <summary>
        /// Saved by numeric value, x_2d as 0 and x_3d as 1, so reordering or inserting members
        /// changes how saved files load.
        /// </summary>
        public enum SpatialMode
        {
            x_2d,
            x_3d
        }

        /// <summary>
        /// Also saved by position, from Steal_oldest at 0 to Just_fail_if_quietest at 4; appending
        /// a member keeps older files valid, inserting one in the middle does not.
        /// </summary>
        public enum MaxPlaybackBehaviour
        {
            Steal_oldest,                //  Steal oldest simple event
            Steal_newest,                //  Steal newest simple event
            Steal_quietest,              //  Steal quietest simple event
            Just_fail,                   //  Just fail
            Just_fail_if_quietest        //  Just fail if quietest
        }

        private float m_volume;
        private float m_volumeRnd;
        /// <summary>
        /// Defaults to 128 within the commented range, but the field is a ushort and nothing in
        /// this class clamps it, so values up to 65535 pass through.
        /// </summary>
        private ushort m_priority = 128; //0 - 255
        private float m_reverbDryLevel;
        private float m_reverbWetLevel;
        private float m_pitch;
        private float m_pitchRnd;
        /// <summary>
        /// Fade times are ushort, so the saved value must fit 0 to 65535 or Read throws an
        /// OverflowException.
        /// </summary>
        private ushort m_fadeInTime;
        private ushort m_fadeOutTime;
        private uint m_maxPlaybacks = 1;//max number of simultaneous playbacks.
        private ushort m_stealPriority = 10000;
        private MaxPlaybackBehaviour m_maxPlaybackBehavior;
        private string m_notes = "";
        private SpatialMode m_mode;
        /// <summary>
        /// Both spawn intensity fields start at 1, unlike most numeric fields here, which start at
        /// 0.
        /// </summary>
        private uint m_spawnIntensity = 1;
        private uint m_spawnIntensityRnd = 1;
        /// <summary>
        /// L and R start at 0, while the remaining six speaker fields start at -60.0.
        /// </summary>
        private float m_2DSpeakerL;
        private float m_2DSpeakerR;
        private float m_2DSpeakerC = -60.0f;
        private float m_2DSpeakerLR = -60.0f;
        private float m_2DSpeakerRR = -60.0f;
        private float m_2DSpeakerLS = -60.0f;
        private float m_2DSpeakerRS = -60.0f;
        private float m_speakerLFE = -60.0f;
        
     
        /// <summary>
        /// The properties pass values straight through without range checks; the only limits come
        /// from the field types.
        /// </summary>
        public MaxPlaybackBehaviour MaxPlaybackMode
        {
            get { return m_maxPlaybackBehavior; }
            set { m_maxPlaybackBehavior = value; }
        }

        public float Volume
        {
            get { return m_volume; }
            set { m_volume = value; }
        }

        public float VolumeRnd
        {
            get { return m_volumeRnd; }
            set { m_volumeRnd = value; }
        }

        public float ReverbWetLevel
        {
            get { return m_reverbWetLevel; }
            set { m_reverbWetLevel = value; }
        }

        public float ReverbDryLevel
        {
            get { return m_reverbDryLevel; }
            set { m_reverbDryLevel = value; }
        }

        public float Pitch
        {
            get { return m_pitch; }
            set { m_pitch = value; }
        }

        public float PitchRnd
        {
            get { return m_pitchRnd; }
            set { m_pitchRnd = value; }
        }

        public ushort FadeInTime
        {
            get { return m_fadeInTime; }
            set { m_fadeInTime = value; }
        }

        public ushort FadeOutTime
        {
            get { return m_fadeOutTime; }
            set { m_fadeOutTime = value; }
        }

        public ushort Priority
        {
            get { return m_priority; }
            set { m_priority = value; }
        }

        public uint MaxPlaybacks
        {
            get { return m_maxPlaybacks; }
            set { m_maxPlaybacks = value; }
        }

        public ushort StealPriority
        {
            get { return m_stealPriority; }
            set { m_stealPriority = value; }
        }
        
        public string Notes
        {
            get { return m_notes; }
            set { m_notes = value; }
        }

        public SpatialMode Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }

        public uint SpawnIntensity
        {
            get { return m_spawnIntensity; }
            set { m_spawnIntensity = value; }
        }

        public uint SpawnIntensityRnd
        {
            get { return m_spawnIntensityRnd; }
            set { m_spawnIntensityRnd = value; }
        }
        
        public float SpeakerL
        {
            get { return m_2DSpeakerL; }
            set { m_2DSpeakerL = value; }
        }

        public float SpeakerR
        {
            get { return m_2DSpeakerR; }
            set { m_2DSpeakerR = value; }
        } 
        
        public float SpeakerC
        {
            get { return m_2DSpeakerC; }
            set { m_2DSpeakerC = value; }
        }

        public float SpeakerLR
        {
            get { return m_2DSpeakerLR; }
            set { m_2DSpeakerLR = value; }
        }

        public float SpeakerRR
        {
            get { return m_2DSpeakerRR; }
            set { m_2DSpeakerRR = value; }
        }

        public float SpeakerLS
        {
            get { return m_2DSpeakerLS; }
            set { m_2DSpeakerLS = value; }
        }

        public float SpeakerRS
        {
            get { return m_2DSpeakerRS; }
            set { m_2DSpeakerRS = value; }
        }

        public float SpeakerLFE
        {
            get { return m_speakerLFE; }
            set { m_speakerLFE = value; }
        }

        /// <summary>
        /// Adds attributes only, never starting or ending an element, so it has to run while the
        /// caller's element is still open for attributes; FMODDesignerOptions calls it inside its
        /// Exporter element.
        /// </summary>
        public void Write(ref XmlTextWriter writer)
        {
            // Floats use the invariant culture, so a value saved on one machine reads the same on
            // a machine with a different decimal separator.
            writer.WriteAttributeString("SimpleEvent_Volume", m_volume.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SimpleEvent_VolumeRnd", m_volumeRnd.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SimpleEvent_ReverbWetLevel", m_reverbWetLevel.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SimpleEvent_ReverbDryLevel", m_reverbDryLevel.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SimpleEvent_Pitch", m_pitch.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SimpleEvent_PitchRnd", m_pitchRnd.ToString(CultureInfo.InvariantCulture));
            // Integer fields use the default ToString, which gives plain digits for unsigned
            // types; for example, 128 is written as "128".
            writer.WriteAttributeString("SimpleEvent_FadeInTime", m_fadeInTime.ToString());
            writer.WriteAttributeString("SimpleEvent_FadeOutTime", m_fadeOutTime.ToString());
            writer.WriteAttributeString("SimpleEvent_Priority", m_priority.ToString());
            writer.WriteAttributeString("SimpleEvent_MaxPlaybacks", m_maxPlaybacks.ToString());
            writer.WriteAttributeString("SimpleEvent_StealPriority", m_stealPriority.ToString());
            // Enums are written as their number, so Just_fail, for example, is saved as "3" rather
            // than by name.
            writer.WriteAttributeString("SimpleEvent_MaxPlaybackBehaviour", ((int)m_maxPlaybackBehavior).ToString());
            // Notes are written as raw text; the writer escapes characters such as quotes and
            // ampersands, and reading the attribute back returns the original text.
            writer.WriteAttributeString("SimpleEvent_Notes", m_notes);
            writer.WriteAttributeString("SimpleEvent_Mode", ((int)m_mode).ToString());
            writer.WriteAttributeString("SimpleEvent_SpawnIntensity", m_spawnIntensity.ToString());
            writer.WriteAttributeString("SimpleEvent_SpawnIntensityRnd", m_spawnIntensityRnd.ToString());
            writer.WriteAttributeString("SimpleEvent_2DSpeakerL", m_2DSpeakerL.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SimpleEvent_2DSpeakerR", m_2DSpeakerR.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SimpleEvent_2DSpeakerC", m_2DSpeakerC.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SimpleEvent_2DSpeakerLR", m_2DSpeakerLR.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SimpleEvent_2DSpeakerRR", m_2DSpeakerRR.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SimpleEvent_2DSpeakerLS", m_2DSpeakerLS.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SimpleEvent_2DSpeakerRS", m_2DSpeakerRS.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SimpleEvent_SpeakerLFE", m_speakerLFE.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Each line reads one attribute by exact name. If an attribute is missing, the indexer
        /// returns null and the .Value access throws, so the fields read before it are already
        /// changed and the later ones are untouched.
        /// </summary>
        public void Read(XmlNode node)
        {
            // Parsing with the invariant culture matches Write, so "0.5" loads as 0.5 even where
            // the current culture uses a comma as the decimal separator.
            m_volume = Convert.ToSingle(node.Attributes["SimpleEvent_Volume"].Value, CultureInfo.InvariantCulture);
            m_volumeRnd = Convert.ToSingle(node.Attributes["SimpleEvent_VolumeRnd"].Value, CultureInfo.InvariantCulture);
            m_reverbWetLevel = Convert.ToSingle(node.Attributes["SimpleEvent_ReverbWetLevel"].Value, CultureInfo.InvariantCulture);
            m_reverbDryLevel = Convert.ToSingle(node.Attributes["SimpleEvent_ReverbDryLevel"].Value, CultureInfo.InvariantCulture);
            m_pitch = Convert.ToSingle(node.Attributes["SimpleEvent_Pitch"].Value, CultureInfo.InvariantCulture);
            m_pitchRnd = Convert.ToSingle(node.Attributes["SimpleEvent_PitchRnd"].Value, CultureInfo.InvariantCulture);
            // Integer text is parsed with the current culture; a value too large for the field,
            // such as 70000 for a ushort, throws an OverflowException.
            m_fadeInTime = Convert.ToUInt16(node.Attributes["SimpleEvent_FadeInTime"].Value);
            m_fadeOutTime = Convert.ToUInt16(node.Attributes["SimpleEvent_FadeOutTime"].Value);
            m_priority = Convert.ToUInt16(node.Attributes["SimpleEvent_Priority"].Value);
            m_maxPlaybacks = Convert.ToUInt32(node.Attributes["SimpleEvent_MaxPlaybacks"].Value);
            m_stealPriority = Convert.ToUInt16(node.Attributes["SimpleEvent_StealPriority"].Value);
            // The enum value is parsed as a ushort and then cast. A negative number throws, while
            // a number with no matching member, such as 9, is accepted and stored as an undefined
            // value.
            m_maxPlaybackBehavior = (MaxPlaybackBehaviour)Convert.ToUInt16(node.Attributes["SimpleEvent_MaxPlaybackBehaviour"].Value);
            // Notes may be empty, but the attribute itself must exist.
            m_notes = node.Attributes["SimpleEvent_Notes"].Value;
            m_mode = (SpatialMode)Convert.ToUInt16(node.Attributes["SimpleEvent_Mode"].Value);
            m_spawnIntensity = Convert.ToUInt32(node.Attributes["SimpleEvent_SpawnIntensity"].Value);
            m_spawnIntensityRnd = Convert.ToUInt32(node.Attributes["SimpleEvent_SpawnIntensityRnd"].Value);
            m_2DSpeakerL = Convert.ToSingle(node.Attributes["SimpleEvent_2DSpeakerL"].Value, CultureInfo.InvariantCulture);
            m_2DSpeakerR = Convert.ToSingle(node.Attributes["SimpleEvent_2DSpeakerR"].Value, CultureInfo.InvariantCulture); 
            m_2DSpeakerC = Convert.ToSingle(node.Attributes["SimpleEvent_2DSpeakerC"].Value, CultureInfo.InvariantCulture);
            m_2DSpeakerLR = Convert.ToSingle(node.Attributes["SimpleEvent_2DSpeakerLR"].Value, CultureInfo.InvariantCulture);
            m_2DSpeakerRR = Convert.ToSingle(node.Attributes["SimpleEvent_2DSpeakerRR"].Value, CultureInfo.InvariantCulture);
            m_2DSpeakerLS = Convert.ToSingle(node.Attributes["SimpleEvent_2DSpeakerLS"].Value, CultureInfo.InvariantCulture);
            m_2DSpeakerRS = Convert.ToSingle(node.Attributes["SimpleEvent_2DSpeakerRS"].Value, CultureInfo.InvariantCulture);
            m_speakerLFE = Convert.ToSingle(node.Attributes["SimpleEvent_SpeakerLFE"].Value, CultureInfo.InvariantCulture);
        }
    }
}
