/*
 * Holds the settings for exporting to a Wwise project, and saves them to and restores them from an
 * Exporter XML element named Wwise. Write opens the element, lets the base Options class add its
 * part, then adds one attribute per setting. Read accepts only a node with that same Name and
 * parses those attributes back. Enums are stored by member name and flags as True or False, and
 * the volume uses the invariant culture so it round-trips under any locale. Read parses a first
 * group of attributes in a block that swallows errors, then the rest outside it, where a missing
 * attribute throws to the caller.
 */
using System;
using System.Globalization;
using System.Xml;

namespace syleVel
{
    public class WWiseOptions : Options
    {
        #region Constants

        /// <summary>
        /// Defaults for a fresh options object, which Read overwrites. The work unit and container
        /// names are read outside the error-tolerant block, so a saved node must carry both.
        /// </summary>
        private string m_newWorkUnitName = "cylerel work unit";
        private string m_containerName = "cylerel container";
        private string m_busName = ""; // name of the bus in which the sounds created should be routed

        /// <summary>
        /// Read fills this instance in place rather than replacing it, so a reference taken through
        /// Comments before Read sees the loaded text. The Comments setter swaps the whole object
        /// instead.
        /// </summary>
        private WWiseOptions.ObjectComments m_comments = new WWiseOptions.ObjectComments();

        // Wwise object comments
        public class ObjectComments
        {
            public string WorkUnitComment = "";
            public string ContainerComment = "";
            public string SoundComment = "";
            public string AudioSourceComment = "";
        }
        #endregion

        #region Enumerations

        /// <summary>
        /// Stored and parsed by member name, so renaming a member makes older saved settings fail
        /// in Read, where TypeOfContainer is parsed outside the error-tolerant block and the
        /// exception reaches the caller.
        /// </summary>
        public enum ContainerType
        {
            None,
            Folder,
            ActorMixer,
            RandomContainer,
            SequenceContainer,
            SwitchContainer,
            BlendContainer
        }

        /// <summary>
        /// Read parses this right after Hierarchy, so its saved value is applied only when Version
        /// and Hierarchy parsed first.
        /// </summary>
        public enum DialogueHierarchy
        {
            OneWorkUnitNoContainer,
            OneWorkUnitOneContainerPerFolder,
            OneWorkUnitPerCharacter,
            OneWorkUnitOneContainerPerCharacter
        }

        /// <summary>
        /// Saved by member name, so reordering members leaves saved files readable but renaming one
        /// does not.
        /// </summary>
        public enum Hierarchy
        {
            OneWorkUnitOneContainer,
            OneWorkUnitOneContainerPerFolder,
            OneWorkUnitPerFolderOneContainerWithin
        }

        #endregion

        #region Properties
        /// <summary>
        /// Null until it is assigned or loaded by Read. Read builds it with the Version string
        /// parser, so a saved value such as 2019.1 compares numerically with other Version values.
        /// </summary>
        public Version Version
        {
            get
            {
                return m_version;
            }
            set
            {
                m_version = value;
            }
        }

        public Hierarchy HierarchyMode
        {
            get
            {
                return m_hierarchy;
            }
            set
            {
                m_hierarchy = value;
            }
        }

        public DialogueHierarchy DialogueHierarchyMode
        {
            get
            {
                return m_dialogueHierarchy;
            }
            set
            {
                m_dialogueHierarchy = value;
            }
        }

        public string NewWorkUnitName
        {
            get
            {
                return m_newWorkUnitName;
            }
            set
            {
                m_newWorkUnitName = value;
            }
        }

        public ContainerType TypeOfContainer
        {
            get
            {
                return m_containerType;
            }
            set
            {
                m_containerType = value;
            }
        }

        public string ContainerName
        {
            get
            {
                return m_containerName;
            }
            set
            {
                m_containerName = value;
            }
        }

        public string BusName
        {
            get
            {
                return m_busName;
            }
            set
            {
                m_busName = value;
            }
        }

        /// <summary>
        /// This is the only setting written and read with the invariant culture, so 0.5 is saved as
        /// 0.5 even where the current culture would write 0,5.
        /// </summary>
        public double DefaultVoiceVolume
        {
            get
            {
                return m_defaultVoiceVolume;
            }
            set
            {
                m_defaultVoiceVolume = value;
            }
        }

        public int DefaultVoicePitch
        {
            get
            {
                return m_defaultVoicePitch;
            }
            set
            {
                m_defaultVoicePitch = value;
            }
        }

        /// <summary>
        /// Int16 range applies: Read throws OverflowException for a saved value outside -32768 to
        /// 32767. LPF is read outside the error-tolerant block, so that exception reaches the
        /// caller.
        /// </summary>
        public Int16 DefaultVoiceLPF
        {
            get
            {
                return m_defaultVoiceLPF;
            }
            set
            {
                m_defaultVoiceLPF = value;
            }
        }

        /// <summary>
        /// Parsed inside the error-tolerant block, so a missing or out-of-range saved value is
        /// dropped and the previous value is kept.
        /// </summary>
        public Int16 DefaultVoiceHPF
        {
            get
            {
                return m_defaultVoiceHPF;
            }
            set
            {
                m_defaultVoiceHPF = value;
            }
        }

        public bool CreateEvents
        {
            get
            {
                return m_bCreateEvents;
            }
            set
            {
                m_bCreateEvents = value;
            }
        }

        public bool DialogueDataInComments
        {
            get
            {
                return m_bDialogueDataInComments;
            }
            set
            {
                m_bDialogueDataInComments = value;
            }
        }

        public bool IsStreaming
        {
            get
            {
                return m_bIsStreaming;
            }
            set
            {
                m_bIsStreaming = value;
            }
        }

        public ObjectComments Comments
        {
            get
            {
                return m_comments;
            }
            set
            {
                m_comments = value;
            }
        }
        #endregion

        private Version m_version;
        // how the folder hierarchy should be dealt with: in one work unit/container, or distinct structures
        private Hierarchy m_hierarchy;
        // The type of container that we should use if it is not defined by the folder name
        private ContainerType m_containerType;

        /// <summary>
        /// These zero defaults apply until a Read succeeds. Volume, pitch and LPF are read after
        /// the error-tolerant block, and HPF is read inside it.
        /// </summary>
        private double m_defaultVoiceVolume = 0.0;
        private int m_defaultVoicePitch = 0;
        private Int16 m_defaultVoiceLPF = 0; // low pass filter
        private Int16 m_defaultVoiceHPF = 0; // high pass filter

        // true if the container should also create events and an event action for each audio file
        private bool m_bCreateEvents;

        private bool m_bIsStreaming;
        private bool m_bDialogueDataInComments;

        // How the dialogue hierarchy should be dealt with
        private DialogueHierarchy m_dialogueHierarchy;

        /// <summary>
        /// More attributes follow base.Write, so the base class may add only attributes there,
        /// because XmlTextWriter throws if an attribute is written after child content. The writer
        /// must be at a point where an element may start.
        /// </summary>
        public override void Write(ref XmlTextWriter writer)
        {
            writer.WriteStartElement("Exporter");
            writer.WriteAttributeString("Name", "Wwise");
            base.Write(ref writer);

            writer.WriteAttributeString("Version", m_version.ToString());

            writer.WriteAttributeString("Hierarchy", m_hierarchy.ToString());
            writer.WriteAttributeString("TypeOfContainer", m_containerType.ToString());
            writer.WriteAttributeString("NewWorkUnitName", m_newWorkUnitName);
            writer.WriteAttributeString("ContainerName", m_containerName);
            writer.WriteAttributeString("BusName", m_busName);
            writer.WriteAttributeString("DefaultVoiceVolume", m_defaultVoiceVolume.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("DefaultVoicePitch", m_defaultVoicePitch.ToString());
            writer.WriteAttributeString("DefaultVoiceLPF", m_defaultVoiceLPF.ToString());
            writer.WriteAttributeString("DefaultVoiceHPF", m_defaultVoiceHPF.ToString());
            // Booleans become True or False, which Convert.ToBoolean accepts in Read.
            writer.WriteAttributeString("CreateEvents", m_bCreateEvents.ToString());
            writer.WriteAttributeString("Streaming", m_bIsStreaming.ToString());
            writer.WriteAttributeString("DialogueHierarchy", m_dialogueHierarchy.ToString());
            writer.WriteAttributeString("DialogueDataInComments", m_bDialogueDataInComments.ToString());

            // The comment texts are written as attributes, so XmlTextWriter escapes special
            // characters in them, such as ampersands and quotes.
            writer.WriteAttributeString("WorkUnitComment", m_comments.WorkUnitComment);
            writer.WriteAttributeString("SoundComment", m_comments.SoundComment);
            writer.WriteAttributeString("ContainerComment", m_comments.ContainerComment);
            writer.WriteAttributeString("AudioSourceComment", m_comments.AudioSourceComment);

            writer.WriteEndElement();
        }

        public override void Read(XmlNode node)
        {
            // A node without a Name attribute throws here. A node with any other name leaves every
            // field untouched.
            if (node.Attributes["Name"].Value == "Wwise")
            {
                // Base settings are read first and outside the try, so errors in them propagate to
                // the caller.
                base.Read(node);
                try
                {
                    // Each field is assigned only after its parse succeeds. At the first missing
                    // or invalid attribute, control jumps to the catch, and that field and every
                    // later one in this block keep their previous values.
                    m_version = new Version(node.Attributes["Version"].Value);
                    m_hierarchy = (Hierarchy)Enum.Parse(typeof(Hierarchy), node.Attributes["Hierarchy"].Value);
                    m_dialogueHierarchy = (DialogueHierarchy)Enum.Parse(typeof(DialogueHierarchy), node.Attributes["DialogueHierarchy"].Value);
                    m_bIsStreaming = Convert.ToBoolean(node.Attributes["Streaming"].Value);
                    m_defaultVoiceHPF = Convert.ToInt16(node.Attributes["DefaultVoiceHPF"].Value);
                    m_bDialogueDataInComments = Convert.ToBoolean(node.Attributes["DialogueDataInComments"].Value);

                    m_comments.WorkUnitComment = node.Attributes["WorkUnitComment"].Value;
                    m_comments.SoundComment = node.Attributes["SoundComment"].Value;
                    m_comments.ContainerComment = node.Attributes["ContainerComment"].Value;
                    m_comments.AudioSourceComment = node.Attributes["AudioSourceComment"].Value;
                    m_bCreateEvents = Convert.ToBoolean(node.Attributes["CreateEvents"].Value);
                    m_busName = node.Attributes["BusName"].Value;
                }
                catch (Exception)
                {
                }
                // From here on parsing is unguarded. A missing attribute gives a null node and a
                // NullReferenceException, and a malformed number gives a FormatException; both
                // reach the caller after the fields above are already updated.
                m_containerType = (ContainerType)Enum.Parse(typeof(ContainerType), node.Attributes["TypeOfContainer"].Value);
                m_newWorkUnitName = node.Attributes["NewWorkUnitName"].Value;
                m_containerName = node.Attributes["ContainerName"].Value;
                m_defaultVoiceVolume = Convert.ToDouble(node.Attributes["DefaultVoiceVolume"].Value, CultureInfo.InvariantCulture);
                m_defaultVoicePitch = Convert.ToInt32(node.Attributes["DefaultVoicePitch"].Value);
                m_defaultVoiceLPF = Convert.ToInt16(node.Attributes["DefaultVoiceLPF"].Value);
            }
        }
    }
}
