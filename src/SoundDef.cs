/*
 * Holds the property values of a default sound definition. It writes them as SoundDef_-prefixed
 * attributes on whatever element the writer has open and reads them back by the same names. The
 * prefix keeps these names apart from SimpleEvent's when both share one element, as they do under
 * FMODDesignerOptions. Floats use the invariant culture, and integers and enums are stored as
 * decimal text, with enums saved by their numeric value.
 */
using System;
using System.Globalization;
using System.Xml;

namespace syleVel
{
    public class SoundDef
    {
        /// <summary>
        /// Saved by numeric position, from sequentialnoeventrestart at 0 to sequentialglobal at 7;
        /// for example, randomnorepeat is stored as "3", so reordering members changes what
        /// existing files mean.
        /// </summary>
        public enum PlayMode
        {
            sequentialnoeventrestart,
            sequential,
            random,
            randomnorepeat,
            shuffle,
            programmerselected,
            shuffleglobal,
            sequentialglobal
        }

        /// <summary>
        /// Also stored by position, 0 to 2; a new object starts at RandomizeEverySpawn because it
        /// is the zero member.
        /// </summary>
        public enum PitchRndBehaviour
        {
            RandomizeEverySpawn,
            RandomizeWhenTriggered,
            RandomizeWhenEventStarts
        }
               
        private PlayMode m_playmode;
        private float m_volume;
        private float m_volumeRnd;
        private float m_pitch;
        private float m_pitchRnd;
        /// <summary>
        /// Spawn times are uint and trigger delays ushort, so each pair has a different largest
        /// value Read accepts; nothing here keeps each Min at or below its Max.
        /// </summary>
        private uint m_spawnTimeMin;
        private uint m_spawnTimeMax;
        private PitchRndBehaviour m_pitchRecalculate;
        private ushort m_playCount;
        /// <summary>
        /// SpawnMax starts at 1, while PlayCount and the other numeric fields start at 0.
        /// </summary>
        private uint m_spawnMax = 1;
        private ushort m_triggerDelayMin;
        private ushort m_triggerDelayMax;
        private float m_positionRndMin;
        private float m_positionRndMax;
        private string m_notes = "";

        public PlayMode PlayingMode
        {
            get { return m_playmode; }
            set { m_playmode = value; }
        }

        public PitchRndBehaviour PitchRecalculate
        {
            get { return m_pitchRecalculate; }
            set { m_pitchRecalculate = value; }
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

        public float PositionRndMin
        {
            get { return m_positionRndMin; }
            set { m_positionRndMin = value; }
        }

        public float PositionRndMax
        {
            get { return m_positionRndMax; }
            set { m_positionRndMax = value; }
        }

        public uint SpawnTimeMin
        {
            get { return m_spawnTimeMin; }
            set { m_spawnTimeMin = value; }
        }

        public uint SpawnTimeMax
        {
            get { return m_spawnTimeMax; }
            set { m_spawnTimeMax = value; }
        }

        public ushort TriggerDelayMin
        {
            get { return m_triggerDelayMin; }
            set { m_triggerDelayMin = value; }
        }

        public ushort TriggerDelayMax
        {
            get { return m_triggerDelayMax; }
            set { m_triggerDelayMax = value; }
        }

        public string Notes
        {
            get { return m_notes; }
            set { m_notes = value; }
        }

        public ushort PlayCount
        {
            get { return m_playCount; }
            set { m_playCount = value; }
        }

        public uint SpawnMax
        {
            get { return m_spawnMax; }
            set { m_spawnMax = value; }
        }

        /// <summary>
        /// Like SimpleEvent.Write, this only adds attributes, so it must run while the caller's
        /// element can still take attributes.
        /// </summary>
        public void Write(ref XmlTextWriter writer)
        {
            // Floats are written with the invariant culture, so files move between locales.
            writer.WriteAttributeString("SoundDef_Volume", m_volume.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SoundDef_VolumeRnd", m_volumeRnd.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SoundDef_Pitch", m_pitch.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SoundDef_PitchRnd", m_pitchRnd.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SoundDef_SpawnTimeMin", m_spawnTimeMin.ToString());
            writer.WriteAttributeString("SoundDef_SpawnTimeMax", m_spawnTimeMax.ToString());
            writer.WriteAttributeString("SoundDef_TriggerDelayMin", m_triggerDelayMin.ToString());
            writer.WriteAttributeString("SoundDef_TriggerDelayMax", m_triggerDelayMax.ToString());
            writer.WriteAttributeString("SoundDef_PositionRndMin", m_positionRndMin.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SoundDef_PositionRndMax", m_positionRndMax.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("SoundDef_PlayCount", m_playCount.ToString());
            writer.WriteAttributeString("SoundDef_SpawnMax", m_spawnMax.ToString());
            // Enum fields are cast to int before ToString so the number, not the member name, is
            // saved.
            writer.WriteAttributeString("SoundDef_PlayMode", ((int)m_playmode).ToString());
            writer.WriteAttributeString("SoundDef_PitchRecalculate", ((int)m_pitchRecalculate).ToString());
            writer.WriteAttributeString("SoundDef_Notes", m_notes);
        }

        /// <summary>
        /// Every attribute is required: a missing one throws at its .Value access, after the
        /// earlier fields have already been overwritten. Lookups are by name, so attribute order in
        /// the file does not matter.
        /// </summary>
        public void Read(XmlNode node)
        {           
            m_volume = Convert.ToSingle(node.Attributes["SoundDef_Volume"].Value, CultureInfo.InvariantCulture);
            m_volumeRnd = Convert.ToSingle(node.Attributes["SoundDef_VolumeRnd"].Value, CultureInfo.InvariantCulture);
            m_pitch = Convert.ToSingle(node.Attributes["SoundDef_Pitch"].Value, CultureInfo.InvariantCulture);
            m_pitchRnd = Convert.ToSingle(node.Attributes["SoundDef_PitchRnd"].Value, CultureInfo.InvariantCulture);
            // Unsigned parsing throws on negative text and on values beyond the field's range, for
            // example "70000" for TriggerDelayMin.
            m_spawnTimeMin = Convert.ToUInt32(node.Attributes["SoundDef_SpawnTimeMin"].Value);
            m_spawnTimeMax = Convert.ToUInt32(node.Attributes["SoundDef_SpawnTimeMax"].Value);
            m_triggerDelayMin = Convert.ToUInt16(node.Attributes["SoundDef_TriggerDelayMin"].Value);
            m_triggerDelayMax = Convert.ToUInt16(node.Attributes["SoundDef_TriggerDelayMax"].Value);
            m_positionRndMin = Convert.ToSingle(node.Attributes["SoundDef_PositionRndMin"].Value, CultureInfo.InvariantCulture);
            m_positionRndMax = Convert.ToSingle(node.Attributes["SoundDef_PositionRndMax"].Value, CultureInfo.InvariantCulture);
            m_playCount = Convert.ToUInt16(node.Attributes["SoundDef_PlayCount"].Value);
            m_spawnMax = Convert.ToUInt32(node.Attributes["SoundDef_SpawnMax"].Value);
            // A number with no matching PlayMode member, such as 12, is cast without complaint and
            // kept as an undefined value.
            m_playmode = (PlayMode)Convert.ToUInt16(node.Attributes["SoundDef_PlayMode"].Value);
            m_pitchRecalculate = (PitchRndBehaviour)Convert.ToUInt16(node.Attributes["SoundDef_PitchRecalculate"].Value);
            m_notes = node.Attributes["SoundDef_Notes"].Value;
        }
    }

}
