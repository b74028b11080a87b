/*
 * Stores the ADX2 exporter settings and saves them to, or restores them from, the attributes of
 * one Exporter XML element. Write opens the element and lets the base Options class add its
 * attributes, then appends one attribute per field. Read checks the element's Name, lets the base
 * class read first, then parses the same attributes back by name. Fields start at the defaults set
 * below, so any value Read cannot reach keeps its default or whatever was set before. Enum values
 * are stored by member name, and the nested ObjectComments holds the five comment strings saved
 * alongside.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace syleVel
{
	public class ADX2Options : Options
	{
		private System.Version m_version;
		/// <summary>
		/// Defaults to New, the first ProjectMode member; Read requires its attribute and always
		/// overwrites it.
		/// </summary>
		private ADX2Options.ProjectMode m_projectMode;
		private bool m_bBackupProject = true;
		
		/// <summary>
		/// Default work unit name, kept until Read reaches a WorkUnitName attribute.
		/// </summary>
		private string m_workUnitName = "cylerelWorkUnit";
		
		/// <summary>
		/// Starts true; Read restores it with Convert.ToBoolean, which accepts the True or False
		/// text that bool.ToString writes.
		/// </summary>
		private bool m_bLocalMaterials = true;
		/// <summary>
		/// The three folder fields start as empty strings rather than null, and Write calls
		/// ToString on each of them.
		/// </summary>
		private string m_materialsSubFolder = "";
		private string m_cueSheetSubFolder = "";
        private string m_cueSubFolder = "";

        /// <summary>
        /// Initial organization is one cue per sound; Read overwrites it from the required
        /// CueOrganization attribute.
        /// </summary>
        private ADX2Options.CueOrganization m_cueOrganization = ADX2Options.CueOrganization.OneCuePerSound;
		private string m_cueSheetName = "CueSheet";
		private string m_cueBusMap = "";
		private string m_cueCategory = "";
		/// <summary>
		/// Not initialised, so it starts as SynthPolyphonic, the member with value zero.
		/// </summary>
		private ADX2Options.CueType m_cueType;

		/// <summary>
		/// Not initialised, so it starts as Normal, the member with value zero.
		/// </summary>
		private ADX2Options.VoiceBehaviour m_cueVoiceBehaviour;
		/// <summary>
		/// Volume defaults to 1 and its random range to 0; the track volume fields below follow the
		/// same pattern.
		/// </summary>
		private float m_cueVolume = 1f;
		private float m_cueVolumeRandomRange;
		
		private float m_trackVolume = 1f;
		private float m_trackVolumeRandomRange;
		
		/// <summary>
		/// Pitch values are shorts, so Read's Convert.ToInt16 throws OverflowException for saved
		/// text outside -32768 to 32767.
		/// </summary>
		private short m_cuePitch = 0;
		private short m_cuePitchRandomRange;
		
		private short m_trackPitch = 0;
		private short m_trackPitchRandomRange;
		
		/// <summary>
		/// Neither Write nor Read touches this list, so it exists only in memory and starts null.
		/// </summary>
		private List<LanguageSetting> m_languageSettings;
		private bool m_bDialogueDataInComments = false;
		/// <summary>
		/// Created up front so Write and Read can use its fields directly.
		/// </summary>
		private ADX2Options.ObjectComments m_comments = new ADX2Options.ObjectComments();
		
		public System.Version Version
		{
			get { return this.m_version; }
			set { this.m_version = value; }
		}
		
		public string WorkUnitName
		{
			get { return this.m_workUnitName; }
			set { this.m_workUnitName = value; }
		}

		public bool LocalMaterials
		{
			get { return this.m_bLocalMaterials; }
			set { this.m_bLocalMaterials = value; }
		}

        public string MaterialsSubFolder
		{
			get { return this.m_materialsSubFolder; }
			set { this.m_materialsSubFolder = value; }
		}

        public string CueSubFolder
        {
            get { return this.m_cueSubFolder; }
            set { this.m_cueSubFolder = value; }
        }

		public string CueSheetSubFolder
		{
			get { return this.m_cueSheetSubFolder; }
			set { this.m_cueSheetSubFolder = value; }
		}

		public bool BackupProject
		{
			get { return this.m_bBackupProject; }
			set { this.m_bBackupProject = value; }
		}
		
		public string CueSheetName
		{
			get { return this.m_cueSheetName; }
			set { this.m_cueSheetName = value; }
		}
		
		public ADX2Options.ProjectMode Mode
		{
			get { return this.m_projectMode; }
			set { this.m_projectMode = value; }
		}
		
		public string CueBusMap
		{
			get { return this.m_cueBusMap; }
			set { this.m_cueBusMap = value; }
		}
		
		public string CueCategory
		{
			get { return this.m_cueCategory; }
			set { this.m_cueCategory = value; }
		}
		
		public ADX2Options.CueOrganization Organization
		{
			get { return this.m_cueOrganization; }
			set { this.m_cueOrganization = value; }
		}
		
		public ADX2Options.CueType TypeOfCue
		{
			get { return this.m_cueType; }
			set { this.m_cueType = value; }
		}

		public ADX2Options.VoiceBehaviour CueVoiceBehaviour
		{
			get { return this.m_cueVoiceBehaviour; }
			set { this.m_cueVoiceBehaviour = value; }
		}
		
		public float CueVolume
		{
			get { return this.m_cueVolume; }
			set { this.m_cueVolume = value; }
		}
		
		public float CueVolumeRandomRange
		{
			get { return this.m_cueVolumeRandomRange; }
			set { this.m_cueVolumeRandomRange = value; }
		}

		public float TrackVolume
		{
			get { return this.m_trackVolume; }
			set { this.m_trackVolume = value; }
		}
		
		public float TrackVolumeRandomRange
		{
			get { return this.m_trackVolumeRandomRange; }
			set { this.m_trackVolumeRandomRange = value; }
		}
		
		public short CuePitch
		{
			get { return this.m_cuePitch; }
			set { this.m_cuePitch = value; }
		}
		
		public short CuePitchRandomRange
		{
			get { return this.m_cuePitchRandomRange; }
			set { this.m_cuePitchRandomRange = value; }
		}
		
		public short TrackPitch
		{
			get { return this.m_trackPitch; }
			set { this.m_trackPitch = value; }
		}
		
		public short TrackPitchRandomRange
		{
			get { return this.m_trackPitchRandomRange; }
			set { this.m_trackPitchRandomRange = value; }
		}
		
		public List<LanguageSetting> LanguageSettings
		{
			get { return this.m_languageSettings; }
			set { this.m_languageSettings = value; }
		}
		
		public bool DialogueDataInComments
		{
			get { return this.m_bDialogueDataInComments; }
			set { this.m_bDialogueDataInComments = value; }
		}
		
		public ADX2Options.ObjectComments Comments
		{
			get { return this.m_comments; }
			set { this.m_comments = value; }
		}
		
		/// <summary>
		/// Writes every field as an attribute, so m_version must be set before saving or ToString
		/// on null throws. Floats use the invariant culture, so they read back under any culture.
		/// </summary>
		override public void Write(ref XmlTextWriter writer)
		{
			writer.WriteStartElement("Exporter");
			// Read only accepts an element whose Name attribute holds exactly this text.
			writer.WriteAttributeString("Name", "ADX2");
			// The base class adds its attributes to this open element, so the call must come after
			// WriteStartElement and before WriteEndElement.
			base.Write(ref writer);

			writer.WriteAttributeString("Version", this.m_version.ToString());
			writer.WriteAttributeString("ProjectMode", this.m_projectMode.ToString());
			writer.WriteAttributeString("BackupProject", this.m_bBackupProject.ToString());	

			writer.WriteAttributeString("WorkUnitName", this.m_workUnitName);

			writer.WriteAttributeString("LocalMaterials", this.m_bLocalMaterials.ToString());

			writer.WriteAttributeString("MaterialsSubFolder", this.m_materialsSubFolder.ToString());
            writer.WriteAttributeString("CueSubFolder", this.m_cueSubFolder.ToString());
            writer.WriteAttributeString("CueSheetSubFolder", this.m_cueSheetSubFolder.ToString());
			
			writer.WriteAttributeString("CueSheetName", this.m_cueSheetName);
			writer.WriteAttributeString("CueOrganization", this.m_cueOrganization.ToString());
			writer.WriteAttributeString("CueType", this.m_cueType.ToString());
			
			writer.WriteAttributeString("CueBusMap", this.m_cueBusMap);
			writer.WriteAttributeString("CueCategory", this.m_cueCategory);
			writer.WriteAttributeString("CueVoiceBehaviour", this.m_cueVoiceBehaviour.ToString());
			writer.WriteAttributeString("CueVolume", this.m_cueVolume.ToString(CultureInfo.InvariantCulture));
			// Shorts are written with the current culture, and Read parses them with
			// Convert.ToInt16, which also uses the current culture.
			writer.WriteAttributeString("CuePitch", this.m_cuePitch.ToString());
			writer.WriteAttributeString("CueVolumeRandomRange", this.m_cueVolumeRandomRange.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("CuePitchRandomRange", this.m_cuePitchRandomRange.ToString());
			
			writer.WriteAttributeString("TrackVolume", this.m_trackVolume.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("TrackPitch", this.m_trackPitch.ToString());
			writer.WriteAttributeString("TrackVolumeRandomRange", this.m_trackVolumeRandomRange.ToString(CultureInfo.InvariantCulture));
			writer.WriteAttributeString("TrackPitchRandomRange", this.m_trackPitchRandomRange.ToString());
			
			writer.WriteAttributeString("DialogueDataInComments", this.m_bDialogueDataInComments.ToString());
			
			// The comment strings are written as they are, and Read looks them up by these same
			// attribute names, so renaming one here needs the same change in Read.
			writer.WriteAttributeString("WorkUnitComment", this.m_comments.WorkUnitComment);
			writer.WriteAttributeString("CueSheetComment", this.m_comments.CueSheetComment);
			writer.WriteAttributeString("CueComment", this.m_comments.CueComment);
			writer.WriteAttributeString("TrackComment", this.m_comments.TrackComment);
			writer.WriteAttributeString("MaterialComment", this.m_comments.MaterialComment);
			
			writer.WriteEndElement();
		}
		
		override public void Read(XmlNode node)
		{
			// A node for a different exporter leaves every field as it was; the Name attribute
			// itself must exist, since a missing one gives a null attribute whose Value throws.
			if (node.Attributes["Name"].Value == "ADX2")
			{
				// The base class reads its own attributes before anything below can throw.
				base.Read(node);

				// Assignments run in order, and the first missing attribute or bad value ends the
				// block. For example, without CueSubFolder, the fields from CueSheetSubFolder
				// through CueCategory keep their previous values, while the fields before it are
				// already updated.
				try
				{
					this.m_version = new System.Version(node.Attributes["Version"].Value);

					this.m_workUnitName = node.Attributes["WorkUnitName"].Value;

					this.m_bLocalMaterials = System.Convert.ToBoolean(node.Attributes["LocalMaterials"].Value);

                    this.m_materialsSubFolder = node.Attributes["MaterialsSubFolder"].Value;
                    this.m_cueSubFolder = node.Attributes["CueSubFolder"].Value;
					this.m_cueSheetSubFolder = node.Attributes["CueSheetSubFolder"].Value;
					
					this.m_bDialogueDataInComments = System.Convert.ToBoolean(node.Attributes["DialogueDataInComments"].Value);
	
					this.m_comments.WorkUnitComment = node.Attributes["WorkUnitComment"].Value;
					this.m_comments.CueSheetComment = node.Attributes["CueSheetComment"].Value;
					this.m_comments.CueComment = node.Attributes["CueComment"].Value;
					this.m_comments.TrackComment = node.Attributes["TrackComment"].Value;
					this.m_comments.MaterialComment = node.Attributes["MaterialComment"].Value;

					this.m_cueBusMap = node.Attributes["CueBusMap"].Value;
					this.m_cueCategory = node.Attributes["CueCategory"].Value;
				}
				catch (System.Exception)
				{
					// nothing here, just for retro-compatibility of options with prior versions
				}

				// From here on every attribute is required: a missing one, or a value that does
				// not parse, throws out of Read and leaves the fields assigned so far changed.
				// Enum.Parse matches the member names written by Write case-sensitively.
				this.m_projectMode = (ADX2Options.ProjectMode) System.Enum.Parse(typeof(ADX2Options.ProjectMode), node.Attributes["ProjectMode"].Value);
				this.m_bBackupProject = System.Convert.ToBoolean(node.Attributes["BackupProject"].Value);

				this.m_cueSheetName = node.Attributes["CueSheetName"].Value;
				this.m_cueOrganization = (ADX2Options.CueOrganization) System.Enum.Parse(typeof(ADX2Options.CueOrganization), node.Attributes["CueOrganization"].Value);
				this.m_cueType = (ADX2Options.CueType) System.Enum.Parse(typeof(ADX2Options.CueType), node.Attributes["CueType"].Value);
			
				this.m_cueVoiceBehaviour = (ADX2Options.VoiceBehaviour) System.Enum.Parse(typeof(ADX2Options.VoiceBehaviour), node.Attributes["CueVoiceBehaviour"].Value);
				// Volumes are parsed with the invariant culture to match Write, so 0.5 reads back
				// as 0.5 even under a culture that uses a comma for decimals.
				this.m_cueVolume = System.Convert.ToSingle(node.Attributes["CueVolume"].Value, CultureInfo.InvariantCulture);
				this.m_cueVolumeRandomRange = System.Convert.ToSingle(node.Attributes["CueVolumeRandomRange"].Value, CultureInfo.InvariantCulture);
				this.m_cuePitch = System.Convert.ToInt16(node.Attributes["CuePitch"].Value);
				this.m_cuePitchRandomRange = System.Convert.ToInt16(node.Attributes["CuePitchRandomRange"].Value);
				
				this.m_trackVolume = System.Convert.ToSingle(node.Attributes["TrackVolume"].Value, CultureInfo.InvariantCulture);
				this.m_trackVolumeRandomRange = System.Convert.ToSingle(node.Attributes["TrackVolumeRandomRange"].Value, CultureInfo.InvariantCulture);
				this.m_trackPitch = System.Convert.ToInt16(node.Attributes["TrackPitch"].Value);
				this.m_trackPitchRandomRange = System.Convert.ToInt16(node.Attributes["TrackPitchRandomRange"].Value);
			}
		}
		
		/// <summary>
		/// Each enum is saved by member name, so members can be reordered freely, but renaming one
		/// makes options saved earlier fail in Enum.Parse.
		/// </summary>
		public enum ProjectMode
		{
			New,
			Insert
		}
		
		public enum CueOrganization
		{
			MaterialsOnly,
			OneCuePerSound,
			OneCueForAllSounds
		}
		
		public enum CueType
		{
			SynthPolyphonic,
			SynthSequential,
			SynthShuffle,
			SynthRandom,
			SynthRandomNoRepeat,
			SynthSwitch,
			ComboSequential
		}
		
		public enum VoiceBehaviour
		{
			Normal,
			VoiceStop,
			VoiceVirtual,
			VoiceVirtualRetrigger
		}

        /// <summary>
        /// Each field starts as an empty string; Read replaces it only when the matching attribute
        /// is reached.
        /// </summary>
        public class ObjectComments
        {
            public string WorkUnitComment = "";
            public string CueSheetComment = "";
            public string CueComment = "";
            public string TrackComment = "";
            public string MaterialComment = "";
        }
    }
}
