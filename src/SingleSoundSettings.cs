/*
 * Keeps a sound's volume, pitch and looping flag and saves them as attributes prefixed
 * SingleSound_. Write adds attributes without opening an element, so the caller must have one
 * open. Read expects all three attributes on the given node. A missing one throws, and so does a
 * value that doesn't parse.
 */
using System;
using System.Globalization;
using System.Xml;

namespace syleVel {
	public class SingleSoundSettings {
		/// <summary>
		/// The fields start at zero and false until set or read.
		/// </summary>
		private float m_volume;
		private float m_pitch;
		private bool m_bLooping;

		public float Volume {
			get { return m_volume; }
			set { m_volume = value; }
		}

		public float Pitch {
			get { return m_pitch; }
			set { m_pitch = value; }
		}

		public bool Looping {
			get { return m_bLooping; }
			set { m_bLooping = value; }
		}

		public void Write(ref XmlTextWriter writer) {
			// The floats are formatted and parsed with the invariant culture, so a file loads
			// under any locale.
			writer.WriteAttributeString("SingleSound_Volume", m_volume.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("SingleSound_Pitch", m_pitch.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("SingleSound_Looping", m_bLooping.ToString());
		}

		public void Read(XmlNode node) {
			m_volume = Convert.ToSingle(node.Attributes["SingleSound_Volume"].Value, CultureInfo.InvariantCulture);
			m_pitch = Convert.ToSingle(node.Attributes["SingleSound_Pitch"].Value, CultureInfo.InvariantCulture);
			// The flag is written as True or False, which Convert.ToBoolean parses without regard
			// to case.
			m_bLooping = Convert.ToBoolean(node.Attributes["SingleSound_Looping"].Value);
		}
	}
}
