using System;
using System.Xml;

namespace syleVel {
	/// <summary>
	/// Writes its values as prefixed attributes onto the caller's open element rather than into its
	/// own element.
	/// </summary>
	public class SingleSoundSettings {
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
			// The floats are formatted with the current culture, and Read parses them with the
			// same culture, so a file saved on a machine with a comma decimal separator may fail
			// to load elsewhere.
			writer.WriteAttributeString("SingleSound_Volume", m_volume.ToString());
			writer.WriteAttributeString("SingleSound_Pitch", m_pitch.ToString());
			writer.WriteAttributeString("SingleSound_Looping", m_bLooping.ToString());
		}

		public void Read(XmlNode node) {
			m_volume = Convert.ToSingle(node.Attributes["SingleSound_Volume"].Value);
			m_pitch = Convert.ToSingle(node.Attributes["SingleSound_Pitch"].Value);
			m_bLooping = Convert.ToBoolean(node.Attributes["SingleSound_Looping"].Value);
		}
	}
}
