/*
 * Exports a list of audio files into an existing FMOD Studio project. It copies each file into the
 * project's asset folder, writes an XML description for it, and writes an event that plays the
 * files. Export picks ExportV1 for project versions before 1.7 and ExportV2 otherwise. Each of
 * these first resolves folder paths and looks up the Guids of existing project objects.
 * ImportAudioAssets then copies the files and records each description in m_audioFiles, and one of
 * three generation modes writes events that point at those descriptions by Guid. All XML goes
 * through the one shared m_writer, so the helpers that create banks, folders or mixer inputs open
 * and close it themselves and run before an event file is opened. A file that cannot be created is
 * recorded in m_fileError and written to a null stream, which turns an otherwise successful export
 * into a failure.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.IO;

namespace syleVel
{
    // class gathering the different functions required for FMOD Studio Exporter:
    // AUDIO ASSETS
    //  - WriteAudioFile
    // EVENTS
    //  - WriteAudioEvents
    internal class FMODStudioExporter
    {
        // properties gathering references to FMODStudio required folders and files
        private string m_folderProject = "";         // the XXX.fspro basename
        private string m_folderAudioAsset = "";      // 1.7: contains the audio files                         1.8: contains the audio files and AudioFolders
        /// <summary>
        /// Assigned only by ExportV1; ExportV2 leaves it as it was, which is "" on a fresh
        /// exporter. Its readers are the pre-1.7 branches of GetAudioBinMasterFolderGuid,
        /// WriteAudioFile and CreateNewAudioBinFolder, and these only run on the ExportV1 path.
        /// </summary>
        private string m_folderAudioBin = "";        // 1.7: contains the AudioFiles and audio folders        1.8: not used
        private string m_folderAudioFile = "";       // 1.7: contains the AudioFiles                          1.8: contains the AudioFiles
        /// <summary>
        /// Assigned only by ExportV2, to the 1.7 folder or to the folder used from 1.8 on.
        /// CreateNewAudioBinFolder writes new folder descriptions here for those versions and does
        /// not create the directory first.
        /// </summary>
        private string m_folderAudioFolder = "";     // 1.7: contains the folders of audio files              1.8: contains the Asset which are AudioFolders
        private string m_folderBanks = "";           // contains banks and bank folders
        private string m_folderBuild = "";           // contains build info
        private string m_folderEvents = "";          // contains events
        private string m_folderFolders = "";         // contains event folders
        /// <summary>
        /// Assigned only by ExportV1. It is read by the pre-1.7 paths of GetMixerMasterBusGuid and
        /// GetMixerGlobalReverb, and by WriteMixerInputFile, which only the V1 event writers call.
        /// </summary>
        private string m_folderMixingDesk = "";      // contains mixer busses, mixer inputs, mixer returns and mixer snapshot groups
        private string m_folderProfiler = "";        // contains profiler setup
        private string m_fileProject = "";           // indicates links to all banks
        private string m_fileMixer = "";             // contains information about the mixer busses
        private string m_fileSnapshotList = "";      // 1.7: not used                                         1.8: contains linked snapshot groups
        private string m_fileTags = "";              // 1.7: not used                                         1.8: contains link to tags
        /// <summary>
        /// Parent of every event folder that CreateNewEventFolder writes, and the folder an event
        /// goes into when the options name no event folder.
        /// </summary>
        private Guid m_guidMasterFolder = Guid.Empty;
        /// <summary>
        /// ExportV2 always fills this; ExportV1 fills it only for versions 1.4 to 1.6.
        /// CreateNewBank writes it as the new bank's folder relationship for version 1.4 and later.
        /// </summary>
        private Guid m_guidBankMasterFolder = Guid.Empty;
        /// <summary>
        /// The audio folder chosen in ImportAudioAssets. It becomes the container of each audio
        /// file description written before version 1.8.
        /// </summary>
        private Guid m_guidAudioBinFolder = Guid.Empty;
        /// <summary>
        /// Root of the audio folders. It is the default for m_guidAudioBinFolder, the container of
        /// new pre-1.8 audio folders, and the master asset folder of audio files and folders from
        /// 1.8 on.
        /// </summary>
        private Guid m_guidAudioBinMasterFolder = Guid.Empty;
        /// <summary>
        /// Target of the output relationship of every MixerInput object, whether WriteMixerInput
        /// writes it inline or WriteMixerInputFile writes it to its own file.
        /// </summary>
        private Guid m_guidMixerMasterBus = Guid.Empty;
        /// <summary>
        /// Filled only by ExportV1; WriteMixerSend uses it as the return of the send before version
        /// 1.7.
        /// </summary>
        private Guid m_guidMixerGobalReverb = Guid.Empty;
        /// <summary>
        /// Filled only by ExportV1, and Guid.Empty when the project file has no banklist
        /// relationship. CreateNewBank writes it only for versions outside its 1.4 to 2.0 list.
        /// </summary>
        private Guid m_guidBankList = Guid.Empty;
        /// <summary>
        /// Filled only by ExportV2, which stops with an error while it is still Guid.Empty;
        /// WriteMixerSend links to it from version 1.7 on.
        /// </summary>
        private Guid m_guidMixerReturn = Guid.Empty;
        // other properties
        private Dictionary<string, AudioFileInfo> m_audioFiles = new Dictionary<string, AudioFileInfo>();

        // struct gathering information related to an AudioFile
        private struct AudioFileInfo
        {
            /// <summary>
            /// Id of the AudioFile object that WriteAudioFile wrote for this source file. Every
            /// SingleSound made from the file points its audioFile relationship here.
            /// </summary>
            public Guid m_guidAudioFile;
            /// <summary>
            /// Header read once during the import; WriteEventSingleSound divides its Frames by its
            /// SampleRate to get the clip length without opening the file again.
            /// </summary>
            public AudioFile m_audioHeader;
        }

        // stream in which the xml file is written
        private XmlTextWriter m_writer;

        // the first file that could not be created, reported when the export ends
        private string m_fileError;

        // the file(s) to export
        private string[] m_fileNames;

        // all the options defined in the window
        private FMODStudioOptions m_options;

        // returns if export was successful and, if not, the reason why
        public bool Export(string[] fileNames, FMODStudioOptions options, out string errorText)
        {
            // The arguments are kept in fields because every helper below reads the file list and
            // the options from here rather than taking them as parameters.
            m_fileNames = fileNames;
            m_options = options;
            // Reset on each call, so a file error left from an earlier export on the same object
            // does not fail this one. CreateXMLFile only fills it while it is still null, so it
            // keeps the first failure.
            m_fileError = null;

            if (m_options.Version == null)
            {
                // When no version is given, it is read from the project at the export path. This
                // happens before any check below, since every branch depends on the version.
                m_options.Version = FMODStudioUtils.GetProjectVersion(m_options.ExportPath);
            }
            // export the file depending on FMOD version
            bool exportSucceeded;
            // Projects older than 1.7 keep objects in per-type folders under names like "name
            // {guid}.ext", and ExportV1 handles them. From 1.7, objects are "{guid}.xml" files
            // under MetaData, and ExportV2 handles them.
            if (FMODStudioUtils.IsEqualOrOverVersion_1_7(m_options.Version) == false)
            {
                exportSucceeded = ExportV1(out errorText);
            }
            else
            {
                exportSucceeded = ExportV2(out errorText);
            }

            // a file that could not be created fails the export
            if (exportSucceeded && m_fileError != null)
            {
                // When CreateXMLFile cannot create a file, it swallows the failure and lets the
                // writers go on into a null stream, so both export paths still report success.
                // This check is the only point where such a failure reaches the caller.
                exportSucceeded = false;
                errorText = m_fileError;
            }
            // display success when the export succeeded
            if (exportSucceeded)
            {
                // Replaces the "Export successful." text set by ExportV1 or ExportV2, so the
                // caller always gets this wording on success.
                errorText = "Export successful";
            }
            return (exportSucceeded);
        }

        // export to FMODStudio version < v1.7
        private bool ExportV1(out string errorText)
        {
            // The trailing backslash lets folder names be appended directly. For an export path of
            // C:\Projects\Game\Game.fspro this gives C:\Projects\Game\, so m_folderEvents becomes
            // C:\Projects\Game\Events.
            string absolutePath = Path.GetDirectoryName(m_options.ExportPath) + "\\";
            m_folderProject = absolutePath;
            m_folderAudioAsset = absolutePath + "Audio Asset";
            m_folderAudioBin = absolutePath + "Audio Bin";
            m_folderBanks = absolutePath + "Banks";
            m_folderBuild = absolutePath + "Build";
            m_folderEvents = absolutePath + "Events";
            m_folderFolders = absolutePath + "Folders";
            m_folderMixingDesk = absolutePath + "Mixing Desk";
            m_folderProfiler = absolutePath + "Profiler";

            DirectoryInfo directoryInfo = new DirectoryInfo(m_folderProject);
            // The project's base name is the name of its directory, Game in the example above. The
            // project, mixer, snapshot list and tags file names below are built from it, e.g.
            // Game.fspro.
            string projectName = directoryInfo.Name;

            m_fileProject = absolutePath + projectName + ".fspro";
            m_fileMixer = absolutePath + projectName + ".mixer";
            m_fileSnapshotList = absolutePath + projectName + ".snapshotList";
            m_fileTags = absolutePath + projectName + ".tags";

            try
            {
                // These lookups throw when a folder or matching file is missing or a Guid cannot
                // be parsed, and every such throw lands in the catch below. GetBankListGuid is the
                // one that returns Guid.Empty instead of throwing.
                m_guidMasterFolder = GetMasterFolderGuid();
                m_guidAudioBinMasterFolder = GetAudioBinMasterFolderGuid();
                m_guidMixerMasterBus = GetMixerMasterBusGuid();
                m_guidMixerGobalReverb = GetMixerGlobalReverb();
                m_guidBankList = GetBankListGuid();

                // Only these three versions look up a bank master folder here. For the others,
                // m_guidBankMasterFolder keeps its earlier value, and CreateNewBank links their
                // banks to m_guidBankList instead.
                if (m_options.Version == FMODStudioUtils.Version_1_4
                   || m_options.Version == FMODStudioUtils.Version_1_5
                   || m_options.Version == FMODStudioUtils.Version_1_6)
                {
                    m_guidBankMasterFolder = GetBankMasterFolderGuid();
                }
            }
            catch
            {
                // make the profiler aware that we reached the end
                AudioExporter.OnNewCompletionPercentage(100);
                // Progress is set to 100 so the progress display ends, even though nothing was
                // written.
                errorText = "Could not find some of the required project information.";
                return false;
            }
            // make the profiler aware that we are getting started
            AudioExporter.OnNewCompletionPercentage(0);
            // interrupt if cancelled
            if (AudioExporter.Cancelled)
            {
                // Checked before any file is touched; no writer is open yet, so the flag is read
                // directly. Like the other cancellation exits, this leaves progress at the last
                // value reported.
                errorText = "Export cancelled by the user.";
                return false;
            }

            // import audio assets
            AudioExporter.OnNewPerformedTask("Importing audio assets...");
            // interrupt if cancelled
            if (IsCancelled())
            {
                // Cancellation is tested again after the task label is shown; IsCancelled also
                // closes the shared writer if one is open.
                errorText = "Export cancelled by the user.";
                return false;
            }
            // A failed import returns its own error text. Files already copied and descriptions
            // already written stay in the project.
            if (ImportAudioAssets(out errorText) == false)
            {
                return false;
            }

            // The three modes are exclusive. A mode outside them writes no event, and the export
            // still ends with success.
            if (m_options.GenerationMode == FMODStudioOptions.Mode.SingleSoundEvents)
            {
                // import SingleSound events
                AudioExporter.OnNewPerformedTask("Writing SingleSound events...");
                // interrupt if cancelled
                if (IsCancelled())
                {
                    errorText = "Export cancelled by the user.";
                    return false;
                }
                // Writes one event file per source file. The writer always returns true, so its
                // result is not checked.
                WriteSingleAudioEventsV1();
            }
            else if (m_options.GenerationMode == FMODStudioOptions.Mode.MultiSoundEvent)
            {
                // import MultiSound events
                AudioExporter.OnNewPerformedTask("Writing MultiSound event...");
                // interrupt if cancelled
                if (IsCancelled())
                {
                    errorText = "Export cancelled by the user.";
                    return false;
                }
                // Writes one event that holds every file as an entry of a single MultiSound.
                WriteMultiAudioEventV1();
            }
            else if (m_options.GenerationMode == FMODStudioOptions.Mode.ScattererSoundEvent)
            {
                // import ScattererSound events
                AudioExporter.OnNewPerformedTask("Writing ScattererSound event...");
                // interrupt if cancelled
                if (IsCancelled())
                {
                    errorText = "Export cancelled by the user.";
                    return false;
                }
                // Writes one event whose ScattererSound plays a MultiSound of every file.
                WriteScattererAudioEventV1();
            }

            // make the profiler aware that we ended
            AudioExporter.OnNewCompletionPercentage(100);
            // Export replaces this text with its own wording when it returns.
            errorText = "Export successful.";
            return true;
        }

        // export to FMODStudio version >= 1.7
        private bool ExportV2(out string errorText)
        {
            // Same path split as in ExportV1; only the folder layout below differs by version.
            string absolutePath = Path.GetDirectoryName(m_options.ExportPath) + "\\";
            m_folderProject = absolutePath;
            if (m_options.Version == FMODStudioUtils.Version_1_7)
            {
                // For 1.7, audio copies go to the "Audio Asset" folder and audio folder
                // descriptions go to MetaData\AudioFolder.
                m_folderAudioAsset = absolutePath + "Audio Asset";
                m_folderAudioFolder = absolutePath + "MetaData\\AudioFolder";
            }
            else if (FMODStudioUtils.IsEqualOrOverVersion_1_8(m_options.Version))
            {
                // From 1.8, copies go to Assets, into subfolders matching the audio folder name,
                // and folder descriptions go to MetaData\Asset.
                m_folderAudioAsset = absolutePath + "Assets";
                m_folderAudioFolder = absolutePath + "MetaData\\Asset";
            }
            // Each object type has its own MetaData subfolder. WriteAudioFile and the V2 event
            // writers create theirs when missing, while CreateNewBank and CreateNewEventFolder
            // expect theirs to exist.
            m_folderAudioFile = absolutePath + "MetaData\\AudioFile";
            m_folderBanks = absolutePath + "MetaData\\Bank";
            m_folderEvents = absolutePath + "MetaData\\Event";
            m_folderFolders = absolutePath + "MetaData\\EventFolder";

            DirectoryInfo directoryInfo = new DirectoryInfo(m_folderProject);
            string projectName = directoryInfo.Name;

            m_fileProject = absolutePath + projectName + ".fspro";

            try
            {
                // Any throw from these lookups lands in the catch below, including a name missing
                // from the maps that FMODStudioUtils returns.
                m_guidMasterFolder = GetMasterFolderGuid();
                m_guidAudioBinMasterFolder = GetAudioBinMasterFolderGuid();
                m_guidMixerMasterBus = GetMixerMasterBusGuid();
                // A missing Return folder, or one with no readable MixerReturn, aborts here.
                m_guidMixerReturn = GetMixerReturnGuid();
                if (m_guidMixerReturn == Guid.Empty)
                    throw new Exception();

                // Reads the bank folders map; a project without a MasterBankFolder entry throws
                // here.
                m_guidBankMasterFolder = GetBankMasterFolderGuid();
            }
            catch
            {
                // make the profiler aware that we reached the end
                AudioExporter.OnNewCompletionPercentage(100);
                errorText = "Could not find some of the required project information.";
                return false;
            }

            // make the profiler aware that we are getting started
            AudioExporter.OnNewCompletionPercentage(0);
            // interrupt if cancelled
            if (AudioExporter.Cancelled)
            {
                errorText = "Export cancelled by the user.";
                return false;
            }

            // import audio assets
            AudioExporter.OnNewPerformedTask("Importing audio assets...");
            // interrupt if cancelled
            if (IsCancelled())
            {
                errorText = "Export cancelled by the user.";
                return false;
            }
            // Same import as in ExportV1; the version checks inside pick the 1.7 or 1.8 layout.
            if (ImportAudioAssets(out errorText) == false)
            {
                return false;
            }

            if (m_options.GenerationMode == FMODStudioOptions.Mode.SingleSoundEvents)
            {
                // import SingleSound events
                AudioExporter.OnNewPerformedTask("Writing SingleSound events...");
                // interrupt if cancelled
                if (IsCancelled())
                {
                    errorText = "Export cancelled by the user.";
                    return false;
                }
                // Same event structure as WriteSingleAudioEventsV1, but with the mixer input
                // written inside each event file.
                WriteSingleAudioEventsV2();
            }
            else if (m_options.GenerationMode == FMODStudioOptions.Mode.MultiSoundEvent)
            {
                // import MultiSound events
                AudioExporter.OnNewPerformedTask("Writing MultiSound event...");
                // interrupt if cancelled
                if (IsCancelled())
                {
                    errorText = "Export cancelled by the user.";
                    return false;
                }
                // One MultiSound event, written into its own {guid}.xml file.
                WriteMultiAudioEventV2();
            }
            else if (m_options.GenerationMode == FMODStudioOptions.Mode.ScattererSoundEvent)
            {
                // import ScattererSound events
                AudioExporter.OnNewPerformedTask("Writing ScattererSound event...");
                // interrupt if cancelled
                if (IsCancelled())
                {
                    errorText = "Export cancelled by the user.";
                    return false;
                }
                // One ScattererSound event, written into its own {guid}.xml file.
                WriteScattererAudioEventV2();
            }

            // make the profiler aware that we ended
            AudioExporter.OnNewCompletionPercentage(100);
            errorText = "Export successful.";
            return true;
        }

        // import all audio assets and create the corresponding audio assets
        private bool ImportAudioAssets(out string errorText)
        {
            // Map of the existing audio folder names to their Guids, read from the project at the
            // export path.
            SortedDictionary<string, Guid> audioFolders = FMODStudioUtils.GetAudioFolders(m_options.ExportPath);

            // Starts from the root folder. TryGetValue's out argument writes straight into
            // m_guidAudioBinFolder: a name that is found sets its Guid, and a missing name sets
            // Guid.Empty, which the new folder's Guid then replaces. An empty name skips the
            // lookup through the short-circuit &&, so the root stays.
            m_guidAudioBinFolder = m_guidAudioBinMasterFolder;
            if ((m_options.AudioFolderName != "") && (audioFolders.TryGetValue(m_options.AudioFolderName, out m_guidAudioBinFolder) == false))
            {
                m_guidAudioBinFolder = CreateNewAudioBinFolder(m_options.AudioFolderName);
            }

            // Entries are keyed by source path. Clearing drops those from an earlier export, so
            // the event writers only see this export's files.
            m_audioFiles.Clear();
            foreach (string fileName in m_fileNames)
            {
                // extract the new Guid
                Guid newGuid = Guid.NewGuid();

                // Destination of the copy, built per version below.
                string audioFileName = "";
                if (FMODStudioUtils.IsEqualOrOverVersion_1_8(m_options.Version))
                {
                    string fullAudioFolderName = "";
                    // Both "Main Folder" and an empty name mean the root of the asset folder, so
                    // no subfolder is added.
                    if (m_options.AudioFolderName != "Main Folder" && m_options.AudioFolderName != "")
                    {
                        fullAudioFolderName = m_options.AudioFolderName;
                        // A trailing slash is added only when missing, so "Footsteps" and
                        // "Footsteps/" both become "Footsteps/".
                        if (fullAudioFolderName.EndsWith("/") == false)
                        {
                            fullAudioFolderName += "/";
                        }
                    }
                    // For AudioFolderName "Footsteps" and source C:\in\step.wav this gives <asset
                    // folder>/Footsteps/step.wav. newGuid plays no part in the name from 1.8 on.
                    audioFileName = m_folderAudioAsset + "/" + fullAudioFolderName + Path.GetFileName(fileName);
                }
                else
                {
                    // create the new destination path to the audio file
                    string audioFilename = Path.GetFileNameWithoutExtension(fileName) + " {" + newGuid.ToString() + "}" + Path.GetExtension(fileName);
                    // Before 1.8 the copy is renamed to carry a fresh Guid, e.g. step {guid}.wav,
                    // so each export makes a new copy. WriteAudioFile rebuilds the same name from
                    // the same Guid for its audioFilePath property.
                    audioFileName = m_folderAudioAsset + "/" + audioFilename;
                }
                // move the audio file into the project AudioAssets folder
                try
                {
                    if (FMODStudioUtils.IsEqualOrOverVersion_1_8(m_options.Version))
                    {
                        // From 1.8 the subfolder may not exist yet, so it is created first. Older
                        // versions copy straight into m_folderAudioAsset, which must already
                        // exist.
                        System.IO.Directory.CreateDirectory(Path.GetDirectoryName(audioFileName));
                    }
                    // Overwrite is on. From 1.8, exporting a file with the same name into the same
                    // folder replaces the earlier copy.
                    File.Copy(fileName, audioFileName, true);
                }
                catch
                {
                    errorText = "Unable to copy the file '" + fileName + "' into the project's assets folder '" + m_folderAudioAsset +
                            "'. Please make sure that this folder exists and that you have access rights.";
                    // The loop stops at the first failed copy. Files copied and described before
                    // it stay in the project.
                    return false;
                }

                // create the audiofile associated
                if (WriteAudioFile(fileName, newGuid, out errorText) == false)
                {
                    // WriteAudioFile's error text is passed up unchanged.
                    return false;
                }
            }

            errorText = "";
            return true;
        }

        // return the guid of the bank master folder
        private Guid GetBankMasterFolderGuid()
        {
            Guid guidBankMasterFolder = Guid.Empty;
            if (FMODStudioUtils.IsEqualOrOverVersion_1_7(m_options.Version))
            {
                // Throws KeyNotFoundException when the map has no MasterBankFolder entry; the
                // calling export's catch turns this into a lookup failure.
                guidBankMasterFolder = FMODStudioUtils.GetBankFolders(m_options.ExportPath)["MasterBankFolder"];
            }
            else
            {
                // Before 1.7 the Guid exists only in the file name, so the first file named
                // "Master {..." is used. An empty result makes the [0] below throw
                // IndexOutOfRangeException. Directory.GetFiles gives no order guarantee, so with
                // several matches it is not defined which one is used.
                string[] masterBankFolders = Directory.GetFiles(m_folderBanks, "Master {*.*");
                string masterBankFolderName = masterBankFolders[0];
                int guidIndex = masterBankFolderName.IndexOf("Master {");
                // The Guid starts 8 characters after the index of "Master {", and 8 characters are
                // dropped from the end, which leaves room for the closing brace and a 7-character
                // extension. With the match at index 20 in a 72-character path: start 28, length
                // 72 - 20 - 8 - 8 = 36, the length of a hyphenated Guid.
                guidBankMasterFolder = Guid.Parse(masterBankFolderName.Substring(guidIndex + 8, masterBankFolders[0].Length - guidIndex - 8 - 8));
            }
            return guidBankMasterFolder;
        }

        // return the guid of the event master folder
        private Guid GetMasterFolderGuid()
        {
            Guid guidMasterFolder = Guid.Empty;
            if (FMODStudioUtils.IsEqualOrOverVersion_1_7(m_options.Version))
            {
                // Map lookup like the bank folder's; a missing "Master" entry throws.
                guidMasterFolder = FMODStudioUtils.GetEventFolders(m_options.ExportPath)["Master"];
            }
            else
            {
                // Same file-name parsing as GetBankMasterFolderGuid, applied to the event folders
                // directory.
                string[] masterFolders = Directory.GetFiles(m_folderFolders, "Master {*.*");
                string masterFolderName = masterFolders[0];
                int guidIndex = masterFolderName.IndexOf("Master {");
                guidMasterFolder = Guid.Parse(masterFolderName.Substring(guidIndex + 8, masterFolders[0].Length - guidIndex - 8 - 8));
            }
            return guidMasterFolder;
        }

        // return the guid of the audio bin master folder
        private Guid GetAudioBinMasterFolderGuid()
        {
            Guid guidAudioBinMasterFolder = Guid.Empty;
            if (FMODStudioUtils.IsEqualOrOverVersion_1_7(m_options.Version))
            {
                // The root audio folder is the map entry named "Main Folder", the same name
                // ImportAudioAssets treats as the root.
                guidAudioBinMasterFolder = FMODStudioUtils.GetAudioFolders(m_options.ExportPath)["Main Folder"];
            }
            else
            {
                // The pattern is lower case. The IndexOf below ignores case, so a file named
                // "Master {..." is still parsed.
                string[] audioBinMasterFolders = Directory.GetFiles(m_folderAudioBin, "master {*.*");
                string audioBinMasterFolderName = audioBinMasterFolders[0];
                int guidIndex = audioBinMasterFolderName.IndexOf("master {", StringComparison.InvariantCultureIgnoreCase);
                // Here 11 characters are dropped from the end: the brace and a 10-character
                // extension. With the match at index 20 in a 75-character path, the length is 75 -
                // 20 - 8 - 11 = 36.
                guidAudioBinMasterFolder = Guid.Parse(audioBinMasterFolderName.Substring(guidIndex + 8, audioBinMasterFolders[0].Length - guidIndex - 8 - 11));
            }
            return guidAudioBinMasterFolder;
        }

        // return the guid of the mixer return
        private Guid GetMixerReturnGuid()
        {
            // Before 1.7 this returns Guid.Empty without reading anything; only ExportV2 calls it.
            Guid guidMixerReturn = Guid.Empty;
            if (FMODStudioUtils.IsEqualOrOverVersion_1_7(m_options.Version))
            {
                // Every XML file under Metadata\Return is a candidate. Directory.GetFiles is
                // outside the per-file try, so a missing Return folder throws into ExportV2's
                // catch.
                string[] mixerReturnFiles = Directory.GetFiles(Path.GetDirectoryName(m_options.ExportPath) + "\\" + "Metadata" + "\\" + "Return", "*.xml");
                foreach (string mixerReturnFile in mixerReturnFiles)
                {
                    // A file that fails to load, has the wrong root, or lacks an attribute read
                    // below throws inside this try and is skipped; the loop then moves on to the
                    // next file.
                    XmlDocument xmlDocument = new XmlDocument();
                    try
                    {
                        // open the document
                        xmlDocument.Load(mixerReturnFile);

                        // get the root object - should be studio
                        XmlElement rootNode = xmlDocument.DocumentElement;
                        if (rootNode == null)
                        {
                            throw (new Exception());
                        }
                        // The root must be "objects", the same root element this class writes in
                        // its own files.
                        if (rootNode.Name.Equals("objects") == false)
                        {
                            throw (new Exception());
                        }

                        // get the MixerMaster class
                        XmlNodeList objectNodeList = rootNode.SelectNodes("object");
                        foreach (XmlNode objectNode in objectNodeList)
                        {
                            // A missing class or id attribute throws NullReferenceException, which
                            // skips the rest of this file.
                            if (objectNode.Attributes["class"].Value == "MixerReturn")
                            {
                                guidMixerReturn = Guid.Parse(objectNode.Attributes["id"].Value);
                                // The first MixerReturn wins: this break leaves the object loop,
                                // and the check below leaves the file loop.
                                break;
                            }
                        }
                        if (guidMixerReturn != Guid.Empty)
                        {
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // Still Guid.Empty when no file held a readable MixerReturn.
            return guidMixerReturn;
        }

        // return the guid of the mixer master bus
        private Guid GetMixerMasterBusGuid()
        {
            Guid guidMixerMasterBus = Guid.Empty;
            if (FMODStudioUtils.IsEqualOrOverVersion_1_7(m_options.Version))
            {
                XmlDocument xmlDocument = new XmlDocument();
                try
                {
                    // From 1.7 the master bus is described in one fixed file, Metadata\Master.xml,
                    // next to the project file.
                    string mixerFile = Path.GetDirectoryName(m_options.ExportPath) + "\\" + "Metadata" + "\\" + "Master.xml";

                    // open the document
                    xmlDocument.Load(mixerFile);

                    // get the root object - should be studio
                    XmlElement rootNode = xmlDocument.DocumentElement;
                    if (rootNode == null)
                    {
                        throw (new Exception());
                    }
                    if (rootNode.Name.Equals("objects") == false)
                    {
                        throw (new Exception());
                    }

                    // get the MixerMaster class
                    XmlNodeList objectNodeList = rootNode.SelectNodes("object");
                    foreach (XmlNode objectNode in objectNodeList)
                    {
                        // There is no break, so with several MixerMaster objects the last one
                        // wins. Any error leaves Guid.Empty, and the caller goes on with that
                        // value.
                        if (objectNode.Attributes["class"].Value == "MixerMaster")
                        {
                            // retrieve the guid
                            guidMixerMasterBus = Guid.Parse(objectNode.Attributes["id"].Value);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // there is only one mixer master former to older version than 1.7
                string[] mixerMasterBusFiles = Directory.GetFiles(m_folderMixingDesk, "Master Bus {*.*");
                // Unlike the 1.7 branch, this is outside a try, so a missing match throws on [0]
                // into the caller's catch.
                string mixerMasterBusFileName = mixerMasterBusFiles[0];
                int guidIndex = mixerMasterBusFileName.IndexOf("Master Bus {");
                // "Master Bus {" is 12 characters, and 7 are dropped from the end: the brace and a
                // 6-character extension. With the match at index 20 in a 75-character path, the
                // length is 75 - 20 - 12 - 7 = 36.
                guidMixerMasterBus = Guid.Parse(mixerMasterBusFileName.Substring(guidIndex + 12, mixerMasterBusFiles[0].Length - guidIndex - 12 - 7));
            }
            return guidMixerMasterBus;
        }

        // return the guid of the mixer global reverb
        private Guid GetMixerGlobalReverb()
        {
            // there is only one mixer master former to older version than 1.7
            string[] mixerReturnFiles = Directory.GetFiles(m_folderMixingDesk, "Reverb {*.*");
            // There is no version branch; only ExportV1 calls this, and a missing file throws into
            // its catch.
            string mixerReturnFileName = mixerReturnFiles[0];
            int guidIndex = mixerReturnFileName.IndexOf("Reverb {");
            // Same arithmetic as in GetBankMasterFolderGuid: skip the 8 characters of "Reverb {"
            // and drop 8 from the end.
            return Guid.Parse(mixerReturnFileName.Substring(guidIndex + 8, mixerReturnFiles[0].Length - guidIndex - 8 - 8));
        }

        // return the guid of the bank list
        private Guid GetBankListGuid()
        {
            // Reads the project file itself, at the export path.
            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                // open the document
                xmlDocument.Load(m_options.ExportPath);

                // get the root object - should be studio
                XmlElement rootNode = xmlDocument.DocumentElement;
                if (rootNode == null)
                {
                    throw (new Exception());
                }
                if (rootNode.Name.Equals("objects") == false)
                {
                    throw (new Exception());
                }

                // get the BankList class
                XmlNodeList bankListNodeList = rootNode.SelectNodes("object")[0].SelectNodes("relationship");
                // Only the relationships of the first object are searched. With no object at all,
                // SelectNodes(...)[0] is null, and the resulting exception ends in Guid.Empty.
                foreach (XmlNode objectNode in bankListNodeList)
                {
                    // Each relationship's first attribute is taken as its name. The first one
                    // equal to "banklist" gives the Guid of its first destination.
                    if (objectNode.Attributes[0].Value == "banklist")
                    {
                        return (Guid.Parse(objectNode.SelectNodes("destination")[0].InnerText));
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached on any error or when no banklist relationship exists; ExportV1 goes on with
            // Guid.Empty.
            return Guid.Empty;
        }

        // create a file containing the description of the import of this audio file
        private bool WriteAudioFile(string fileName, Guid guidAsset, out string errorText)
        {
            // guidAudioFile identifies the description written here; guidAsset only names the
            // copied file before 1.8.
            Guid guidAudioFile = Guid.NewGuid();

            string filePath = "";
            if (FMODStudioUtils.IsEqualOrOverVersion_1_7(m_options.Version))
            {
                // The AudioFile folder is created on demand, unlike the pre-1.7 audio bin folder,
                // which must already exist.
                if (Directory.Exists(m_folderAudioFile) == false)
                {
                    Directory.CreateDirectory(m_folderAudioFile);
                }
                // From 1.7 the object's Guid alone names the file:
                // <MetaData\AudioFile>\{guid}.xml.
                filePath = m_folderAudioFile + "\\" + "{" + guidAudioFile.ToString() + "}" + ".xml";
            }
            else
            {
                // Before 1.7 the name carries the source base name and this description's Guid,
                // e.g. step {guid}.audiofile.
                filePath = m_folderAudioBin + "\\" + Path.GetFileNameWithoutExtension(fileName) + " {" + guidAudioFile.ToString() + "}" + ".audiofile";
            }

            // The XML file is opened before the header check. A header failure therefore closes
            // it and returns after the file was created.
            CreateXMLFile(filePath);

            // get the audio header
            AudioFile audioHeader = AudioUtils.GetAudioHeader(fileName);
            // A null header closes the file that was just created and fails the whole import,
            // because ImportAudioAssets stops on a false result.
            if (audioHeader == null)
            {
                m_writer.Close();
                errorText = "Could not read the header of the file '" + fileName + "'. Make sure the file is here and that you have access rights.";
                return false;
            }

            // extract the FMOD Studio instructions
            float sampleRateInKhz = audioHeader.SampleRate / 1000f;
            // Length in seconds is frames over sample rate: 88200 frames at 44100 Hz give 2, and
            // above 44100 Hz gives 44.1 kHz. The division is in float, so a zero sample rate gives
            // infinity, or NaN for zero frames, rather than an exception.
            float lengthInSec = audioHeader.Frames / (float)audioHeader.SampleRate;

            // generate FMOD XML description
            m_writer.WriteStartDocument();
            // Every file this class writes starts with this root element and its version
            // attribute.
            WriteStartStudioElement();
            {
                WriteStartObjectElement("AudioFile", guidAudioFile);
                {
                    // From 1.8 the audio file is found through a path relative to the asset folder
                    // rather than through a name.
                    if (FMODStudioUtils.IsEqualOrOverVersion_1_8(m_options.Version))
                    {
                        string fullAudioFolderName = "";
                        if (m_options.AudioFolderName != "Main Folder" && m_options.AudioFolderName != "")
                        {
                            fullAudioFolderName = m_options.AudioFolderName;
                            if (fullAudioFolderName.EndsWith("/") == false)
                            {
                                fullAudioFolderName += "/";
                            }
                        }
                        // e.g. "Footsteps/step.wav", the same relative path ImportAudioAssets
                        // copied the file to, because both apply the same "Main Folder" and
                        // trailing-slash rules.
                        fullAudioFolderName += Path.GetFileName(fileName);

                        WriteProperty("assetPath", fullAudioFolderName);
                    }
                    else
                    {
                        // Before 1.8 the name property is written with no value.
                        WriteProperty("name", null);
                    }
                    // These numbers are formatted with the invariant culture, so 44.1 is written
                    // as "44.1" whatever the machine's decimal separator.
                    WriteProperty("frequencyInKHz", sampleRateInKhz.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    WriteProperty("channelCount", audioHeader.Channels.ToString());
                    WriteProperty("length", lengthInSec.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    // The modification date is always written as "0".
                    WriteProperty("lastModifiedDate", "0");
                    if (FMODStudioUtils.IsEqualOrOverVersion_1_8(m_options.Version))
                    {
                        // From 1.8 the audio file links only to the root asset folder; its
                        // subfolder is carried by assetPath, so m_guidAudioBinFolder is not
                        // written.
                        WriteRelationship("masterAssetFolder", m_guidAudioBinMasterFolder);
                    }
                    else
                    {
                        // Rebuilds the name the copy got in ImportAudioAssets, e.g. "step
                        // {guidAsset}.wav", behind the $(AUDIO_BIN_DIR) prefix. This is the only
                        // place guidAsset is used.
                        WriteProperty("audioFilePath", "$(AUDIO_BIN_DIR)/" + Path.GetFileNameWithoutExtension(fileName) + " {" + guidAsset.ToString() + "}" + Path.GetExtension(fileName));
                        // Links the description to the folder chosen in ImportAudioAssets.
                        WriteRelationship("container", m_guidAudioBinFolder);
                    }
                }
                WriteEndObjectElement();
            }
            WriteEndStudioElement();
            m_writer.WriteEndDocument();
            // Closing here frees m_writer for the next file.
            m_writer.Close();

            // store the guid and header
            AudioFileInfo audioFileInfo;
            audioFileInfo.m_audioHeader = audioHeader;
            audioFileInfo.m_guidAudioFile = guidAudioFile;
            // The source path is the key WriteEventSingleSound looks up later. Dictionary.Add
            // throws on a key already present, so a path listed twice ends the export with an
            // exception that nothing here catches.
            m_audioFiles.Add(fileName, audioFileInfo);

            // no erro
            errorText = "";
            return true;
        }

        // write the event that contains a single audio file
        private bool WriteSingleAudioEventsV1()
        {
            // create the bank if it doesn't already exist
            SortedDictionary<string, Guid> banks = FMODStudioUtils.GetBanks(m_options.ExportPath);

            // create the event folder if it doesn't already exist
            SortedDictionary<string, Guid> folders = FMODStudioUtils.GetEventFolders(m_options.ExportPath);

            // write the event for each file
            foreach (string fileName in m_fileNames)
            {
                // create the FMODStudio objects requireds for each event
                Guid guidEvent = Guid.NewGuid();
                // Every Guid below is fresh for each file and is written as exactly one object in
                // this event's file, where the helpers' relationships refer to it. guidEvent names
                // the EventMixer, not the Event itself.
                Guid guidMasterTrack = Guid.NewGuid();
                Guid guidEventAutomatableProperties = Guid.NewGuid();
                Guid guidMarkerTrack = Guid.NewGuid();
                Guid guidGroupTrack = Guid.NewGuid();
                Guid guidTimeline = Guid.NewGuid();
                Guid guidSingleSound = Guid.NewGuid();
                Guid guidEventMixerMaster = Guid.NewGuid();
                Guid guidMixerBusEffectChain1 = Guid.NewGuid();
                Guid guidMixerBusPanner1 = Guid.NewGuid();
                Guid guidMixerBusEffectChain2 = Guid.NewGuid();
                Guid guidEventMixerGroup = Guid.NewGuid();
                Guid guidMixerBusPanner2 = Guid.NewGuid();
                Guid guidMixerBusFader1 = Guid.NewGuid();
                Guid guidMixerBusFader2 = Guid.NewGuid();
                Guid guidEventSpatialiser = Guid.NewGuid();
                Guid guidMixerSend = Guid.NewGuid();
                // Effects on the event's master bus, in order: fader, spatialiser, then send.
                Guid[] guidMixerEffects = new Guid[] { guidMixerBusFader1, guidEventSpatialiser, guidMixerSend };
                // Writes and closes a separate mixer input file named after the source file. This
                // must run before CreateXMLFile opens the event file, since all output shares
                // m_writer.
                Guid guidMixerInput = WriteMixerInputFile(fileName);

                // retrieve the master folder properties
                Guid guidEventFolder = m_guidMasterFolder;
                // An empty folder name leaves the event in the master folder.
                if (m_options.EventFolderName != "")
                {
                    if (folders.TryGetValue(m_options.EventFolderName, out guidEventFolder) == false)
                    {
                        guidEventFolder = CreateNewEventFolder(m_options.EventFolderName);
                        // Adding the new folder to the local map makes the following files reuse
                        // it instead of creating another folder with the same name.
                        // CreateNewEventFolder also opens and closes m_writer, so it too must run
                        // before the event file is opened.
                        folders.Add(m_options.EventFolderName, guidEventFolder);
                    }
                }

                // retrieve the banks properties
                Guid guidBank = new Guid();
                // An empty bank name leaves the event in no bank.
                if (m_options.BankName != "")
                {
                    if (banks.TryGetValue(m_options.BankName, out guidBank) == false)
                    {
                        guidBank = CreateNewBank(m_options.BankName);
                        // The same reuse as for folders. guidBank now equals banks[BankName],
                        // which the event's banks relationship writes below.
                        banks.Add(m_options.BankName, guidBank);
                    }
                }

                // create the new event
                Guid guidEventSingleSound = Guid.NewGuid();
                // e.g. <Events>\step {guid}.event; the Events folder must already exist.
                string eventPath = m_folderEvents + "\\" + Path.GetFileNameWithoutExtension(fileName) + " {" + guidEventSingleSound.ToString() + "}" + ".event";
                CreateXMLFile(eventPath);

                // generate FMOD XML description
                m_writer.WriteStartDocument();
                WriteStartStudioElement();
                {
                    // The Event object comes first and links to the other objects only by Guid.
                    WriteStartObjectElement("Event", guidEventSingleSound);
                    {
                        WriteProperty("name", Path.GetFileNameWithoutExtension(fileName));
                        WriteProperty("note", m_options.TextNote);
                        WriteRelationship("folder", guidEventFolder);
                        WriteRelationship("mixer", guidEvent);
                        WriteRelationship("masterTrack", guidMasterTrack);
                        WriteRelationship("mixerInput", guidMixerInput);
                        WriteRelationship("automatableProperties", guidEventAutomatableProperties);
                        WriteRelationship("markerTracks", guidMarkerTrack);
                        WriteRelationship("groupTracks", guidGroupTrack);
                        WriteRelationship("timeline", guidTimeline);
                        if (m_options.BankName != "")
                        {
                            // Looks the bank up by name again; a new bank was added to the map
                            // above.
                            WriteRelationship("banks", banks[m_options.BankName]);
                        }
                    }
                    WriteEndObjectElement();
                    // The EventMixer's master bus is the EventMixerMaster, and the master track
                    // routes to it as well.
                    WriteEventMixer(guidEvent, guidEventMixerMaster);
                    WriteMasterTrack(guidMasterTrack, guidEventMixerMaster);
                    WriteEventAutomatableProperties(guidEventAutomatableProperties);
                    WriteMarkerTrack(guidMarkerTrack);
                    // The group track and the timeline both hold the SingleSound as their module;
                    // the group track's mixer group feeds the master bus.
                    WriteGroupTrack(guidGroupTrack, guidSingleSound, guidEventMixerGroup);
                    WriteTimeline(guidTimeline, guidSingleSound);
                    // The EventMixerMaster points back to the EventMixer through guidEvent.
                    WriteEventMixerMaster(guidEventMixerMaster, guidMixerBusEffectChain1, guidMixerBusPanner1, guidEvent);
                    WriteEventSingleSound(fileName, guidSingleSound);
                    // The group's output is the event's master bus.
                    WriteEventMixerGroup(guidEventMixerGroup, guidMixerBusEffectChain2, guidMixerBusPanner2, guidEventMixerMaster);
                    WriteMixerBusEffectChain(guidMixerBusEffectChain1, guidMixerEffects);
                    WriteMixerBusPanner(guidMixerBusPanner1);
                    // The group's effect chain holds only its own fader.
                    WriteMixerBusEffectChain(guidMixerBusEffectChain2, guidMixerBusFader2);
                    WriteMixerBusPanner(guidMixerBusPanner2);
                    WriteMixerBusFader(guidMixerBusFader1);
                    WriteEventSpatialiserEffect(guidEventSpatialiser);
                    WriteMixerSend(guidMixerSend);
                    WriteMixerBusFader(guidMixerBusFader2);
                }
                WriteEndStudioElement();
                m_writer.WriteEndDocument();
                // Closed on every iteration, so the next file's helpers can reuse m_writer.
                m_writer.Close();
            }

            // no erro
            return (true);
        }


        // write the event that contains a single audio file
        private bool WriteSingleAudioEventsV2()
        {
            // create the bank if it doesn't already exist
            SortedDictionary<string, Guid> banks = FMODStudioUtils.GetBanks(m_options.ExportPath);

            // create the event folder if it doesn't already exist
            SortedDictionary<string, Guid> folders = FMODStudioUtils.GetEventFolders(m_options.ExportPath);

            // write the event for each file
            foreach (string fileName in m_fileNames)
            {
                // create the FMODStudio objects requireds for each event
                Guid guidEvent = Guid.NewGuid();
                // Same object set as WriteSingleAudioEventsV1 plus a third effect chain, panner
                // and fader for the mixer input, which is now written inside the event file.
                Guid guidMasterTrack = Guid.NewGuid();
                Guid guidEventAutomatableProperties = Guid.NewGuid();
                Guid guidMarkerTrack = Guid.NewGuid();
                Guid guidGroupTrack = Guid.NewGuid();
                Guid guidTimeline = Guid.NewGuid();
                Guid guidSingleSound = Guid.NewGuid();
                Guid guidEventMixerMaster = Guid.NewGuid();
                Guid guidMixerBusEffectChain1 = Guid.NewGuid();
                Guid guidMixerBusPanner1 = Guid.NewGuid();
                Guid guidMixerBusEffectChain2 = Guid.NewGuid();
                Guid guidEventMixerGroup = Guid.NewGuid();
                Guid guidMixerBusPanner2 = Guid.NewGuid();
                Guid guidMixerBusEffectChain3 = Guid.NewGuid();
                Guid guidMixerBusPanner3 = Guid.NewGuid();
                Guid guidMixerBusFader1 = Guid.NewGuid();
                Guid guidMixerBusFader2 = Guid.NewGuid();
                // A fresh Guid rather than a separate file: WriteMixerInput writes this object
                // into the event file itself.
                Guid guidMixerInput = Guid.NewGuid();
                Guid guidMixerBusFader4 = Guid.NewGuid();
                Guid guidEventSpatialiser = Guid.NewGuid();
                Guid guidMixerSend = Guid.NewGuid();
                Guid[] guidMixerMasterEffect = new Guid[] { guidMixerBusFader1, guidEventSpatialiser, guidMixerSend };
                Guid[] guidMixerGroupEffects = new Guid[] { guidMixerBusFader2 };
                // Effect lists of the master bus, the group bus and the mixer input, in that
                // order.
                Guid[] guidMixerInputEffects = new Guid[] { guidMixerBusFader4 };

                // retrieve the master folder properties
                Guid guidEventFolder = m_guidMasterFolder;
                if (m_options.EventFolderName != "")
                {
                    if (folders.TryGetValue(m_options.EventFolderName, out guidEventFolder) == false)
                    {
                        guidEventFolder = CreateNewEventFolder(m_options.EventFolderName);
                        folders.Add(m_options.EventFolderName, guidEventFolder);
                    }
                }

                // retrieve the banks properties
                Guid guidBank = new Guid();
                if (m_options.BankName != "")
                {
                    if (banks.TryGetValue(m_options.BankName, out guidBank) == false)
                    {
                        guidBank = CreateNewBank(m_options.BankName);
                        banks.Add(m_options.BankName, guidBank);
                    }
                }

                // create the new event
                Guid guidEventSingleSound = Guid.NewGuid();
                // From 1.7 the event file is named only by its Guid: <MetaData\Event>\{guid}.xml.
                string eventPath = m_folderEvents + "\\" + "{" + guidEventSingleSound.ToString() + "}" + ".xml";
                // The Event folder is created on demand.
                if (Directory.Exists(m_folderEvents) == false)
                {
                    Directory.CreateDirectory(m_folderEvents);
                }
                CreateXMLFile(eventPath);

                // generate FMOD XML description
                m_writer.WriteStartDocument();
                WriteStartStudioElement();
                {
                    WriteStartObjectElement("Event", guidEventSingleSound);
                    {
                        WriteProperty("name", Path.GetFileNameWithoutExtension(fileName));
                        WriteProperty("note", m_options.TextNote);
                        WriteRelationship("mixer", guidEvent);
                        WriteRelationship("masterTrack", guidMasterTrack);
                        WriteRelationship("mixerInput", guidMixerInput);
                        WriteRelationship("automatableProperties", guidEventAutomatableProperties);
                        WriteRelationship("markerTracks", guidMarkerTrack);
                        WriteRelationship("groupTracks", guidGroupTrack);
                        WriteRelationship("timeline", guidTimeline);
                        // Here the folder relationship comes after the others; the V1 writer puts
                        // it first.
                        WriteRelationship("folder", guidEventFolder);
                        if (m_options.BankName != "")
                        {
                            WriteRelationship("banks", banks[m_options.BankName]);
                        }
                    }
                    WriteEndObjectElement();
                    WriteEventMixer(guidEvent, guidEventMixerMaster);
                    WriteMasterTrack(guidMasterTrack, guidEventMixerMaster);
                    // The mixer input's output goes to the project master bus found in ExportV2.
                    WriteMixerInput(guidMixerInput, guidMixerBusEffectChain3, guidMixerBusPanner3);
                    WriteEventAutomatableProperties(guidEventAutomatableProperties);
                    WriteMarkerTrack(guidMarkerTrack);
                    WriteGroupTrack(guidGroupTrack, guidSingleSound, guidEventMixerGroup);
                    WriteTimeline(guidTimeline, guidSingleSound);
                    WriteEventMixerMaster(guidEventMixerMaster, guidMixerBusEffectChain1, guidMixerBusPanner1, guidEvent);
                    // The mixer input's effect chain holds just its own fader.
                    WriteMixerBusEffectChain(guidMixerBusEffectChain3, guidMixerInputEffects);
                    WriteMixerBusPanner(guidMixerBusPanner3);
                    WriteEventSingleSound(fileName, guidSingleSound);
                    WriteEventMixerGroup(guidEventMixerGroup, guidMixerBusEffectChain2, guidMixerBusPanner2, guidEventMixerMaster);
                    WriteMixerBusEffectChain(guidMixerBusEffectChain1, guidMixerMasterEffect);
                    WriteMixerBusPanner(guidMixerBusPanner1);
                    WriteMixerBusFader(guidMixerBusFader4);
                    WriteMixerBusEffectChain(guidMixerBusEffectChain2, guidMixerGroupEffects);
                    WriteMixerBusPanner(guidMixerBusPanner2);
                    WriteMixerBusFader(guidMixerBusFader1);
                    WriteEventSpatialiserEffect(guidEventSpatialiser);
                    WriteMixerSend(guidMixerSend);
                    WriteMixerBusFader(guidMixerBusFader2);
                }
                WriteEndStudioElement();
                m_writer.WriteEndDocument();
                // Closed on every iteration before the next file's folder or bank creation can
                // reuse m_writer.
                m_writer.Close();
            }

            // no erro
            return (true);
        }

        // write the event that contains all the files i one MultiSound
        private bool WriteMultiAudioEventV2()
        {
            // create the bank if it doesn't already exist
            SortedDictionary<string, Guid> banks = FMODStudioUtils.GetBanks(m_options.ExportPath);

            // create the event folder if it doesn't already exist
            SortedDictionary<string, Guid> folders = FMODStudioUtils.GetEventFolders(m_options.ExportPath);

            // create the FMODStudio objects requireds for the event
            Guid guidEvent = Guid.NewGuid();
            // One set of Guids serves the whole event, since every file goes into one MultiSound.
            Guid guidMasterTrack = Guid.NewGuid();
            Guid guidEventAutomatableProperties = Guid.NewGuid();
            Guid guidMarkerTrack = Guid.NewGuid();
            Guid guidGroupTrack = Guid.NewGuid();
            Guid guidTimeline = Guid.NewGuid();
            Guid guidMultiSound = Guid.NewGuid();
            Guid guidEventMixerMaster = Guid.NewGuid();
            Guid guidMixerBusEffectChain1 = Guid.NewGuid();
            Guid guidMixerBusPanner1 = Guid.NewGuid();
            Guid guidMixerBusEffectChain2 = Guid.NewGuid();
            Guid guidEventMixerGroup = Guid.NewGuid();
            Guid guidMixerBusPanner2 = Guid.NewGuid();
            Guid guidMixerBusFader1 = Guid.NewGuid();
            Guid guidMixerBusFader2 = Guid.NewGuid();
            Guid guidEventSpatialiser = Guid.NewGuid();
            Guid guidMixerSend = Guid.NewGuid();

            // Parts of the inline MixerInput object.
            Guid guidMixerInput = Guid.NewGuid();
            Guid guidMixerBusPanner3 = Guid.NewGuid();
            Guid guidMixerBusEffectChain3 = Guid.NewGuid();
            Guid guidMixerBusFader4 = Guid.NewGuid();
            Guid[] guidMixerMasterEffect = new Guid[] { guidMixerBusFader1, guidEventSpatialiser, guidMixerSend };
            Guid[] guidMixerGroupEffects = new Guid[] { guidMixerBusFader2 };
            Guid[] guidMixerInputEffects = new Guid[] { guidMixerBusFader4 };

            // build the guidElements
            Guid[] guidMultiSounds = new Guid[m_fileNames.Length];
            // One SingleSound Guid per file, in the order of m_fileNames. The MultiSound lists
            // them in this order, and the loop further down writes each one with the file at the
            // same index.
            for (int iFile = 0; iFile < m_fileNames.Length; iFile++)
            {
                guidMultiSounds[iFile] = Guid.NewGuid();
            }

            // retrieve the master folder properties
            Guid guidEventFolder = m_guidMasterFolder;
            // Folder and bank are resolved once for the single event, and both are created before
            // the event file opens.
            if (m_options.EventFolderName != "")
            {
                if (folders.TryGetValue(m_options.EventFolderName, out guidEventFolder) == false)
                {
                    guidEventFolder = CreateNewEventFolder(m_options.EventFolderName);
                    folders.Add(m_options.EventFolderName, guidEventFolder);
                }
            }

            // retrieve the banks properties
            Guid guidBank = new Guid();
            if (m_options.BankName != "")
            {
                if (banks.TryGetValue(m_options.BankName, out guidBank) == false)
                {
                    guidBank = CreateNewBank(m_options.BankName);
                    banks.Add(m_options.BankName, guidBank);
                }
            }

            // create the new event
            Guid guidEventMultiSound = Guid.NewGuid();
            // The file is named by Guid; the visible name comes from EventName below.
            string eventPath = m_folderEvents + "\\" + "{" + guidEventMultiSound.ToString() + "}" + ".xml";
            if (Directory.Exists(m_folderEvents) == false)
            {
                Directory.CreateDirectory(m_folderEvents);
            }
            CreateXMLFile(eventPath);

            // generate FMOD XML description
            m_writer.WriteStartDocument();
            WriteStartStudioElement();
            {
                // content of the event
                WriteStartObjectElement("Event", guidEventMultiSound);
                {
                    // GetFileNameWithoutExtension drops any extension from EventName, so
                    // "Steps.wav" becomes "Steps", while "Steps" stays as it is.
                    WriteProperty("name", Path.GetFileNameWithoutExtension(m_options.EventName));
                    WriteProperty("note", m_options.TextNote);
                    WriteRelationship("mixer", guidEvent);
                    WriteRelationship("masterTrack", guidMasterTrack);
                    WriteRelationship("mixerInput", guidMixerInput);
                    WriteRelationship("automatableProperties", guidEventAutomatableProperties);
                    WriteRelationship("markerTracks", guidMarkerTrack);
                    WriteRelationship("groupTracks", guidGroupTrack);
                    WriteRelationship("timeline", guidTimeline);
                    WriteRelationship("folder", guidEventFolder);
                    if (m_options.BankName != "")
                    {
                        WriteRelationship("banks", banks[m_options.BankName]);
                    }
                }
                WriteEndObjectElement();

                // master mixer of the event
                WriteEventMixer(guidEvent, guidEventMixerMaster);

                // master track of the event
                WriteMasterTrack(guidMasterTrack, guidEventMixerMaster);

                // mixer bus output into the event mixer
                WriteMixerInput(guidMixerInput, guidMixerBusEffectChain3, guidMixerBusPanner3);

                // properties of the event
                WriteEventAutomatableProperties(guidEventAutomatableProperties);

                // marker tracks in the event
                WriteMarkerTrack(guidMarkerTrack);

                // groups of tracks in the events
                WriteGroupTrack(guidGroupTrack, guidMultiSound, guidEventMixerGroup);

                // timeline of the event
                WriteTimeline(guidTimeline, guidMultiSound);

                // mixer bus input of the event
                WriteEventMixerMaster(guidEventMixerMaster, guidMixerBusEffectChain1, guidMixerBusPanner1, guidEvent);

                // effect chain of mixer bus input
                WriteMixerBusEffectChain(guidMixerBusEffectChain3, guidMixerInputEffects);

                // panner of mixer bus input
                WriteMixerBusPanner(guidMixerBusPanner3);

                // generate the MultiSound
                WriteEventMultiSound(guidMultiSound, guidMultiSounds);

                // mixer bus output into the event mixer
                WriteEventMixerGroup(guidEventMixerGroup, guidMixerBusEffectChain2, guidMixerBusPanner2, guidEventMixerMaster);

                // effect chain of mixer bus output
                WriteMixerBusEffectChain(guidMixerBusEffectChain1, guidMixerMasterEffect);

                // panner of mixer bus output
                WriteMixerBusPanner(guidMixerBusPanner1);

                // mixer bus fader of Input Outside Effect Chain
                WriteMixerBusFader(guidMixerBusFader4);

                // Generate all the single sounds
                for (int iFile = 0; iFile < m_fileNames.Length; iFile++)
                {
                    // Each SingleSound gets the file at the same index, so its length and audio
                    // file Guid come from m_audioFiles under that path.
                    WriteEventSingleSound(m_fileNames[iFile], guidMultiSounds[iFile]);
                }

                // effect chain of mixer buse output of the track group
                WriteMixerBusEffectChain(guidMixerBusEffectChain2, guidMixerGroupEffects);

                // panner of mixer buse output of the track group
                WriteMixerBusPanner(guidMixerBusPanner2);

                // output bus of mixer bus output
                WriteMixerBusFader(guidMixerBusFader1);

                // event spatialiser
                WriteEventSpatialiserEffect(guidEventSpatialiser);

                // outside mixer send from mixer bus output
                WriteMixerSend(guidMixerSend);

                // event mixer group first mixer bus
                WriteMixerBusFader(guidMixerBusFader2);
            }
            WriteEndStudioElement();
            m_writer.WriteEndDocument();
            m_writer.Close();

            // Always true; errors in creating this file show up only through m_fileError.
            return true;
        }

        // write the event that contains all the files i one MultiSound
        private bool WriteMultiAudioEventV1()
        {

            // create the bank if it doesn't already exist
            SortedDictionary<string, Guid> banks = FMODStudioUtils.GetBanks(m_options.ExportPath);

            // create the event folder if it doesn't already exist
            SortedDictionary<string, Guid> folders = FMODStudioUtils.GetEventFolders(m_options.ExportPath);

            // create the FMODStudio objects requireds for the event
            Guid guidEvent = Guid.NewGuid();
            // Same objects as the V2 MultiSound event, minus the parts of the inline mixer input.
            Guid guidMasterTrack = Guid.NewGuid();
            Guid guidEventAutomatableProperties = Guid.NewGuid();
            Guid guidMarkerTrack = Guid.NewGuid();
            Guid guidGroupTrack = Guid.NewGuid();
            Guid guidTimeline = Guid.NewGuid();
            Guid guidMultiSound = Guid.NewGuid();
            Guid guidEventMixerMaster = Guid.NewGuid();
            Guid guidMixerBusEffectChain1 = Guid.NewGuid();
            Guid guidMixerBusPanner1 = Guid.NewGuid();
            Guid guidMixerBusEffectChain2 = Guid.NewGuid();
            Guid guidEventMixerGroup = Guid.NewGuid();
            Guid guidMixerBusPanner2 = Guid.NewGuid();
            Guid guidMixerBusFader1 = Guid.NewGuid();
            Guid guidMixerBusFader2 = Guid.NewGuid();
            Guid guidEventSpatialiser = Guid.NewGuid();
            Guid guidMixerSend = Guid.NewGuid();
            Guid[] guidMixerEffects = new Guid[] { guidMixerBusFader1, guidEventSpatialiser, guidMixerSend };
            // The mixer input file is named after the event name, not a source file, and is
            // written and closed before the event file opens.
            Guid guidMixerInput = WriteMixerInputFile(m_options.EventName);

            // build the guidElements
            Guid[] guidMultiSounds = new Guid[m_fileNames.Length];
            // Same index pairing as in WriteMultiAudioEventV2.
            for (int iFile = 0; iFile < m_fileNames.Length; iFile++)
            {
                guidMultiSounds[iFile] = Guid.NewGuid();
            }

            // retrieve the master folder properties
            Guid guidEventFolder = m_guidMasterFolder;
            if (m_options.EventFolderName != "")
            {
                if (folders.TryGetValue(m_options.EventFolderName, out guidEventFolder) == false)
                {
                    guidEventFolder = CreateNewEventFolder(m_options.EventFolderName);
                    folders.Add(m_options.EventFolderName, guidEventFolder);
                }
            }

            // retrieve the banks properties
            Guid guidBank = new Guid();
            if (m_options.BankName != "")
            {
                if (banks.TryGetValue(m_options.BankName, out guidBank) == false)
                {
                    guidBank = CreateNewBank(m_options.BankName);
                    banks.Add(m_options.BankName, guidBank);
                }
            }

            // create the new event
            Guid guidEventMultiSound = Guid.NewGuid();
            // The file name carries the event name and a Guid, e.g. Steps {guid}.event. This path
            // uses "/" while others use "\\"; Windows accepts both.
            string eventPath = m_folderEvents + "/" + Path.GetFileNameWithoutExtension(m_options.EventName) + " {" + guidEventMultiSound.ToString() + "}" + ".event";
            CreateXMLFile(eventPath);

            // generate FMOD XML description
            m_writer.WriteStartDocument();
            WriteStartStudioElement();
            {
                // content of the event
                WriteStartObjectElement("Event", guidEventMultiSound);
                {
                    WriteProperty("name", Path.GetFileNameWithoutExtension(m_options.EventName));
                    WriteProperty("note", m_options.TextNote);
                    WriteRelationship("folder", guidEventFolder);
                    WriteRelationship("mixer", guidEvent);
                    WriteRelationship("masterTrack", guidMasterTrack);
                    WriteRelationship("mixerInput", guidMixerInput);
                    WriteRelationship("automatableProperties", guidEventAutomatableProperties);
                    WriteRelationship("markerTracks", guidMarkerTrack);
                    WriteRelationship("groupTracks", guidGroupTrack);
                    WriteRelationship("timeline", guidTimeline);
                    if (m_options.BankName != "")
                    {
                        WriteRelationship("banks", banks[m_options.BankName]);
                    }
                }
                WriteEndObjectElement();

                // master mixer of the event
                WriteEventMixer(guidEvent, guidEventMixerMaster);

                // master track of the event
                WriteMasterTrack(guidMasterTrack, guidEventMixerMaster);

                // properties of the event
                WriteEventAutomatableProperties(guidEventAutomatableProperties);

                // marker tracks in the event
                WriteMarkerTrack(guidMarkerTrack);

                // groups of tracks in the events
                WriteGroupTrack(guidGroupTrack, guidMultiSound, guidEventMixerGroup);

                // timeline of the event
                WriteTimeline(guidTimeline, guidMultiSound);

                // mixer bus input of the event
                WriteEventMixerMaster(guidEventMixerMaster, guidMixerBusEffectChain1, guidMixerBusPanner1, guidEvent);

                // generate the MultiSound
                WriteEventMultiSound(guidMultiSound, guidMultiSounds);

                // mixer bus output into the event mixer
                WriteEventMixerGroup(guidEventMixerGroup, guidMixerBusEffectChain2, guidMixerBusPanner2, guidEventMixerMaster);

                // effect chain of mixer bus input
                WriteMixerBusEffectChain(guidMixerBusEffectChain1, guidMixerEffects);

                // panner of mixer bus input
                WriteMixerBusPanner(guidMixerBusPanner1);

                // Generate all the SingleSounds
                for (int iFile = 0; iFile < m_fileNames.Length; iFile++)
                {
                    // One SingleSound per file, matched by index to the Guids listed in the
                    // MultiSound above.
                    WriteEventSingleSound(m_fileNames[iFile], guidMultiSounds[iFile]);
                }

                // effect chain of mixer bus output
                WriteMixerBusEffectChain(guidMixerBusEffectChain2, guidMixerBusFader2);

                // panner of mixer bus output
                WriteMixerBusPanner(guidMixerBusPanner2);

                // output bus of mixer bus output
                WriteMixerBusFader(guidMixerBusFader1);

                // event spatialiser
                WriteEventSpatialiserEffect(guidEventSpatialiser);

                // outside mixer send from mixer bus output
                WriteMixerSend(guidMixerSend);

                // first mixer bus fader of event output
                WriteMixerBusFader(guidMixerBusFader2);
            }
            WriteEndStudioElement();
            m_writer.WriteEndDocument();
            // The single event file is closed; nothing else is written after it.
            m_writer.Close();


            // no erro
            return (true);
        }

        // write the event that contains the ScattererSound
        private bool WriteScattererAudioEventV2()
        {
            // create the bank if it doesn't already exist
            SortedDictionary<string, Guid> banks = FMODStudioUtils.GetBanks(m_options.ExportPath);

            // create the event folder if it doesn't already exist
            SortedDictionary<string, Guid> folders = FMODStudioUtils.GetEventFolders(m_options.ExportPath);

            // create the FMODStudio objects requireds for the event
            Guid guidEvent = Guid.NewGuid();
            // Besides the parts of the MultiSound event, a ScattererSound sits on the group track
            // and the timeline, and the MultiSound becomes its sound instead of a track module.
            Guid guidMasterTrack = Guid.NewGuid();
            Guid guidEventAutomatableProperties = Guid.NewGuid();
            Guid guidMarkerTrack = Guid.NewGuid();
            Guid guidGroupTrack = Guid.NewGuid();
            Guid guidTimeline = Guid.NewGuid();
            Guid guidMultiSound = Guid.NewGuid();
            Guid guidEventMixerMaster = Guid.NewGuid();
            Guid guidMixerBusEffectChain1 = Guid.NewGuid();
            Guid guidMixerBusPanner1 = Guid.NewGuid();
            Guid guidMixerBusEffectChain2 = Guid.NewGuid();
            Guid guidEventMixerGroup = Guid.NewGuid();
            Guid guidMixerBusPanner2 = Guid.NewGuid();
            Guid guidScattererSound = Guid.NewGuid();
            Guid guidMixerBusFader1 = Guid.NewGuid();
            Guid guidMixerBusFader2 = Guid.NewGuid();
            Guid guidMixerBusFader4 = Guid.NewGuid();
            Guid guidEventSpatialiser = Guid.NewGuid();
            Guid guidMixerSend = Guid.NewGuid();
            Guid[] guidMixerMasterEffect = new Guid[] { guidMixerBusFader1, guidEventSpatialiser, guidMixerSend };
            // The master bus holds fader, spatialiser and send; the mixer input holds only its own
            // fader.
            Guid[] guidMixerInputEffects = new Guid[] { guidMixerBusFader4 };

            Guid guidMixerInput = Guid.NewGuid();
            Guid guidMixerBusPanner4 = Guid.NewGuid();
            // Chain and panner of the inline mixer input.
            Guid guidMixerBusEffectChain4 = Guid.NewGuid();

            // build the guidElements
            Guid[] guidMultiSounds = new Guid[m_fileNames.Length];
            // Same one-Guid-per-file list as in the MultiSound writers.
            for (int iFile = 0; iFile < m_fileNames.Length; iFile++)
            {
                guidMultiSounds[iFile] = Guid.NewGuid();
            }

            // retrieve the master folder properties
            Guid guidEventFolder = m_guidMasterFolder;
            if (m_options.EventFolderName != "")
            {
                if (folders.TryGetValue(m_options.EventFolderName, out guidEventFolder) == false)
                {
                    guidEventFolder = CreateNewEventFolder(m_options.EventFolderName);
                    folders.Add(m_options.EventFolderName, guidEventFolder);
                }
            }

            // retrieve the banks properties
            Guid guidBank = new Guid();
            if (m_options.BankName != "")
            {
                if (banks.TryGetValue(m_options.BankName, out guidBank) == false)
                {
                    guidBank = CreateNewBank(m_options.BankName);
                    banks.Add(m_options.BankName, guidBank);
                }
            }

            // create the new event
            Guid guidEventMultiSound = Guid.NewGuid();
            // Named by Guid in the Event folder, which is created on demand below.
            string eventPath = m_folderEvents + "\\" + "{" + guidEventMultiSound.ToString() + "}" + ".xml";
            if (Directory.Exists(m_folderEvents) == false)
            {
                Directory.CreateDirectory(m_folderEvents);
            }
            CreateXMLFile(eventPath);

            // generate FMOD XML description
            m_writer.WriteStartDocument();
            WriteStartStudioElement();
            {
                // content of the event
                WriteStartObjectElement("Event", guidEventMultiSound);
                {
                    WriteProperty("name", Path.GetFileNameWithoutExtension(m_options.EventName));
                    WriteProperty("note", m_options.TextNote);
                    WriteRelationship("mixer", guidEvent);
                    WriteRelationship("masterTrack", guidMasterTrack);
                    WriteRelationship("mixerInput", guidMixerInput);
                    WriteRelationship("automatableProperties", guidEventAutomatableProperties);
                    WriteRelationship("markerTracks", guidMarkerTrack);
                    WriteRelationship("groupTracks", guidGroupTrack);
                    WriteRelationship("timeline", guidTimeline);
                    WriteRelationship("folder", guidEventFolder);
                    if (m_options.BankName != "")
                    {
                        WriteRelationship("banks", banks[m_options.BankName]);
                    }
                }
                WriteEndObjectElement();

                // master mixer of the event
                WriteEventMixer(guidEvent, guidEventMixerMaster);

                // master track of the event
                WriteMasterTrack(guidMasterTrack, guidEventMixerMaster);

                // mixer bus output into the event mixer
                WriteMixerInput(guidMixerInput, guidMixerBusEffectChain4, guidMixerBusPanner4);

                // properties of the event
                WriteEventAutomatableProperties(guidEventAutomatableProperties);

                // marker tracks in the event
                WriteMarkerTrack(guidMarkerTrack);

                // groups of tracks in the events
                WriteGroupTrack(guidGroupTrack, guidScattererSound, guidEventMixerGroup);

                // timeline of the event
                WriteTimeline(guidTimeline, guidScattererSound);

                // mixer bus input of the event
                WriteEventMixerMaster(guidEventMixerMaster, guidMixerBusEffectChain1, guidMixerBusPanner1, guidEvent);

                // Effect chain and panner of the inline mixer input.
                WriteMixerBusEffectChain(guidMixerBusEffectChain4, guidMixerInputEffects);
                WriteMixerBusPanner(guidMixerBusPanner4);

                // generate the event scatterer
                WriteScattererSound(guidScattererSound, guidMultiSound, guidMultiSounds);

                // output of the group track containing the event scatterer
                WriteEventMixerGroup(guidEventMixerGroup, guidMixerBusEffectChain2, guidMixerBusPanner2, guidEventMixerMaster);

                // effect chain of mixer bus input
                WriteMixerBusEffectChain(guidMixerBusEffectChain1, guidMixerMasterEffect);

                // panner of mixer bus input
                WriteMixerBusPanner(guidMixerBusPanner1);

                // The fader listed in the mixer input's effect chain.
                WriteMixerBusFader(guidMixerBusFader4);

                // Generate the event multiSound
                WriteEventMultiSound(guidMultiSound, guidMultiSounds);

                // output of an event group tracks
                WriteMixerBusEffectChain(guidMixerBusEffectChain2, guidMixerBusFader2);

                // panner of mixer bus output
                WriteMixerBusPanner(guidMixerBusPanner2);

                // output bus of mixer bus output
                WriteMixerBusFader(guidMixerBusFader1);

                // event spatialiser
                WriteEventSpatialiserEffect(guidEventSpatialiser);

                // outside mixer send from mixer bus output
                WriteMixerSend(guidMixerSend);

                // Generate all the SingleSounds
                for (int iFile = 0; iFile < m_fileNames.Length; iFile++)
                {
                    // SingleSounds paired by index with the MultiSound's list.
                    WriteEventSingleSound(m_fileNames[iFile], guidMultiSounds[iFile]);
                }

                // The group bus fader, listed in guidMixerBusEffectChain2's effects.
                WriteMixerBusFader(guidMixerBusFader2);
            }
            WriteEndStudioElement();
            m_writer.WriteEndDocument();
            m_writer.Close();

            // no erro
            return (true);
        }

        // write the event that contains the ScattererSound
        private bool WriteScattererAudioEventV1()
        {
            // create the bank if it doesn't already exist
            SortedDictionary<string, Guid> banks = FMODStudioUtils.GetBanks(m_options.ExportPath);

            // create the event folder if it doesn't already exist
            SortedDictionary<string, Guid> folders = FMODStudioUtils.GetEventFolders(m_options.ExportPath);

            // create the FMODStudio objects requireds for the event
            Guid guidEvent = Guid.NewGuid();
            // Same objects as the V2 scatterer event without the inline mixer input parts.
            Guid guidMasterTrack = Guid.NewGuid();
            Guid guidEventAutomatableProperties = Guid.NewGuid();
            Guid guidMarkerTrack = Guid.NewGuid();
            Guid guidGroupTrack = Guid.NewGuid();
            Guid guidTimeline = Guid.NewGuid();
            Guid guidMultiSound = Guid.NewGuid();
            Guid guidEventMixerMaster = Guid.NewGuid();
            Guid guidMixerBusEffectChain1 = Guid.NewGuid();
            Guid guidMixerBusPanner1 = Guid.NewGuid();
            Guid guidMixerBusEffectChain2 = Guid.NewGuid();
            Guid guidEventMixerGroup = Guid.NewGuid();
            Guid guidMixerBusPanner2 = Guid.NewGuid();
            Guid guidMixerBusFader1 = Guid.NewGuid();
            Guid guidMixerBusFader2 = Guid.NewGuid();
            Guid guidScattererSound = Guid.NewGuid();
            Guid guidEventSpatialiser = Guid.NewGuid();
            Guid guidMixerSend = Guid.NewGuid();
            Guid[] guidMixerEffects = new Guid[] { guidMixerBusFader1, guidEventSpatialiser, guidMixerSend };
            // Written and closed before the event file opens, named after the event name.
            Guid guidMixerInput = WriteMixerInputFile(m_options.EventName);

            // build the guidElements
            Guid[] guidMultiSounds = new Guid[m_fileNames.Length];
            for (int iFile = 0; iFile < m_fileNames.Length; iFile++)
            {
                guidMultiSounds[iFile] = Guid.NewGuid();
            }

            // retrieve the master folder properties
            Guid guidEventFolder = m_guidMasterFolder;
            if (m_options.EventFolderName != "")
            {
                if (folders.TryGetValue(m_options.EventFolderName, out guidEventFolder) == false)
                {
                    guidEventFolder = CreateNewEventFolder(m_options.EventFolderName);
                    folders.Add(m_options.EventFolderName, guidEventFolder);
                }
            }

            // retrieve the banks properties
            Guid guidBank = new Guid();
            if (m_options.BankName != "")
            {
                if (banks.TryGetValue(m_options.BankName, out guidBank) == false)
                {
                    guidBank = CreateNewBank(m_options.BankName);
                    banks.Add(m_options.BankName, guidBank);
                }
            }

            // create the new event
            Guid guidEventMultiSound = Guid.NewGuid();
            // e.g. Steps {guid}.event in the Events folder, which must exist.
            string eventPath = m_folderEvents + "/" + Path.GetFileNameWithoutExtension(m_options.EventName) + " {" + guidEventMultiSound.ToString() + "}" + ".event";
            CreateXMLFile(eventPath);

            // generate FMOD XML description
            m_writer.WriteStartDocument();
            WriteStartStudioElement();
            {
                // content of the event
                WriteStartObjectElement("Event", guidEventMultiSound);
                {
                    WriteProperty("name", Path.GetFileNameWithoutExtension(m_options.EventName));
                    WriteProperty("note", m_options.TextNote);
                    WriteRelationship("folder", guidEventFolder);
                    WriteRelationship("mixer", guidEvent);
                    WriteRelationship("masterTrack", guidMasterTrack);
                    WriteRelationship("mixerInput", guidMixerInput);
                    WriteRelationship("automatableProperties", guidEventAutomatableProperties);
                    WriteRelationship("markerTracks", guidMarkerTrack);
                    WriteRelationship("groupTracks", guidGroupTrack);
                    WriteRelationship("timeline", guidTimeline);
                    if (m_options.BankName != "")
                    {
                        WriteRelationship("banks", banks[m_options.BankName]);
                    }
                }
                WriteEndObjectElement();

                // master mixer of the event
                WriteEventMixer(guidEvent, guidEventMixerMaster);

                // master track of the event
                WriteMasterTrack(guidMasterTrack, guidEventMixerMaster);

                // properties of the event
                WriteEventAutomatableProperties(guidEventAutomatableProperties);

                // marker tracks in the event
                WriteMarkerTrack(guidMarkerTrack);

                // groups of tracks in the events
                WriteGroupTrack(guidGroupTrack, guidScattererSound, guidEventMixerGroup);

                // timeline of the event
                WriteTimeline(guidTimeline, guidScattererSound);

                // mixer bus input of the event
                WriteEventMixerMaster(guidEventMixerMaster, guidMixerBusEffectChain1, guidMixerBusPanner1, guidEvent);

                // generate the event scatterer
                WriteScattererSound(guidScattererSound, guidMultiSound, guidMultiSounds);

                // mixer bus output into the event mixer
                WriteEventMixerGroup(guidEventMixerGroup, guidMixerBusEffectChain2, guidMixerBusPanner2, guidEventMixerMaster);

                // effect chain of mixer bus input
                WriteMixerBusEffectChain(guidMixerBusEffectChain1, guidMixerEffects);

                // panner of mixer bus input
                WriteMixerBusPanner(guidMixerBusPanner1);

                // Generate the MultiSound
                WriteEventMultiSound(guidMultiSound, guidMultiSounds);

                // effect chain of mixer bus output
                WriteMixerBusEffectChain(guidMixerBusEffectChain2, guidMixerBusFader2);

                // panner of mixer bus output
                WriteMixerBusPanner(guidMixerBusPanner2);

                // output bus of mixer bus output
                WriteMixerBusFader(guidMixerBusFader1);

                // event spatialiser
                WriteEventSpatialiserEffect(guidEventSpatialiser);

                // outside mixer send from mixer bus output
                WriteMixerSend(guidMixerSend);

                // Generate all the SingleSounds
                for (int iFile = 0; iFile < m_fileNames.Length; iFile++)
                {
                    // SingleSounds paired by index with the MultiSound's list.
                    WriteEventSingleSound(m_fileNames[iFile], guidMultiSounds[iFile]);
                }

                // The group bus fader, listed in guidMixerBusEffectChain2's effects.
                WriteMixerBusFader(guidMixerBusFader2);
            }
            WriteEndStudioElement();
            m_writer.WriteEndDocument();
            m_writer.Close();

            // no erro
            return (true);
        }

        // write the master mixer of FMOD Studio event
        private void WriteEventMixer(Guid guidEventMixer, Guid guidEventMixerMaster)
        {
            // The EventMixer named by the Event's mixer relationship; its only content is the link
            // to the master bus.
            WriteStartObjectElement("EventMixer", guidEventMixer);
            {
                WriteRelationship("masterBus", guidEventMixerMaster);
            }
            WriteEndObjectElement();
        }

        // write the master track of event
        private void WriteMasterTrack(Guid guidMasterTrack, Guid guidEventMixerMaster)
        {
            WriteStartObjectElement("MasterTrack", guidMasterTrack);
            {
                // Before 1.7 the master track also gets a streaming property set to false.
                if (FMODStudioUtils.IsEqualOrOverVersion_1_7(m_options.Version) == false)
                {
                    WriteProperty("streaming", "false");
                }
                // Routes the master track to the event's master bus.
                WriteRelationship("mixerGroup", guidEventMixerMaster);
            }
            WriteEndObjectElement();
        }

        // write the event automatable properties
        private void WriteEventAutomatableProperties(Guid guidAutomatableProperties)
        {
            WriteStartObjectElement("EventAutomatableProperties", guidAutomatableProperties);
            {
                // From 1.7 the object is written empty; earlier versions get fixed voice, stealing
                // and priority values.
                if (FMODStudioUtils.IsEqualOrOverVersion_1_7(m_options.Version) == false)
                {
                    WriteProperty("maxVoices", "65");
                    WriteProperty("voiceStealing", "true");
                    WriteProperty("priority", "2");
                    WriteProperty("noLookahead", "false");
                }
            }
            WriteEndObjectElement();
        }

        // write the describtion of the marker track
        private void WriteMarkerTrack(Guid guidMarkerTrack)
        {
            // No properties or relationships; the object exists because the Event names it.
            WriteStartObjectElement("MarkerTrack", guidMarkerTrack);
            WriteEndObjectElement();
        }

        // write the group of tracks for FMOD Studio
        private void WriteGroupTrack(Guid guidGroupTracks, Guid guidSingleSound, Guid guidEventMixerGroup)
        {
            // guidSingleSound may also be a MultiSound or a ScattererSound; callers pass whichever
            // module the track plays.
            WriteStartObjectElement("GroupTrack", guidGroupTracks);
            {
                if (FMODStudioUtils.IsEqualOrOverVersion_1_7(m_options.Version) == false)
                {
                    WriteProperty("streaming", "false");
                }
                // The module the track plays, and the mixer group it outputs to.
                WriteRelationship("modules", guidSingleSound);
                WriteRelationship("mixerGroup", guidEventMixerGroup);
            }
            WriteEndObjectElement();
        }

        // write the timeline for FMOD Studio
        private void WriteTimeline(Guid guidTimeline, Guid guidSingleSound)
        {
            // Callers pass the same module they gave the group track.
            WriteStartObjectElement("Timeline", guidTimeline);
            {
                if (FMODStudioUtils.IsEqualOrOverVersion_1_7(m_options.Version) == false)
                {
                    WriteProperty("name", "Timeline");
                }
                WriteRelationship("modules", guidSingleSound);
            }
            WriteEndObjectElement();
        }

        // write the master mixer in the event
        private void WriteEventMixerMaster(Guid guidEventMixerMaster, Guid guidMixerBusEffectChain1, Guid guidMixerBusPanner1, Guid guidEventMixer)
        {
            WriteStartObjectElement("EventMixerMaster", guidEventMixerMaster);
            {
                // Before 1.7, volume, pitch and the name "Master" are written as well.
                if (FMODStudioUtils.IsEqualOrOverVersion_1_7(m_options.Version) == false)
                {
                    WriteProperty("volume", "0");
                    WriteProperty("pitch", "0");
                    WriteProperty("name", "Master");
                }

                // link the event mixer master with everything
                WriteRelationship("effectChain", guidMixerBusEffectChain1);
                WriteRelationship("panner", guidMixerBusPanner1);
                WriteRelationship("mixer", guidEventMixer);
            }
            // WriteEndStudioElement closes only the innermost open element, here the
            // EventMixerMaster object, just as WriteEndObjectElement would.
            WriteEndStudioElement();

            // For versions that IsLowerThanVersion_1_6 accepts, three more objects with fresh
            // Guids follow: an effect chain listing the new fader, a panner, and that fader.
            if (FMODStudioUtils.IsLowerThanVersion_1_6(m_options.Version))
            {
                // mixer bus fader effects for the event mixer master
                Guid guidMixerBusEffectChain2 = Guid.NewGuid();
                Guid guidMixerBusPanner2 = Guid.NewGuid();
                Guid guidMixerBusFader = Guid.NewGuid();

                // write the mixer bus effects
                WriteMixerBusEffectChain(guidMixerBusEffectChain2, guidMixerBusFader);
                WriteMixerBusPanner(guidMixerBusPanner2);

                // write the fader
                WriteMixerBusFader(guidMixerBusFader);
            }
        }

        // write one event is single sound
        private void WriteEventSingleSound(string fileName, Guid guidSingleSound)
        {
            // Every name in m_fileNames was added to m_audioFiles during the import, which
            // finishes before any event writer runs, so the lookup below finds each file.
            WriteStartObjectElement("SingleSound", guidSingleSound);

            // retrieve the informations about this file
            AudioFileInfo singleSoundFileInfo = m_audioFiles[fileName];
            // Same formula as in WriteAudioFile: 88200 frames at 44100 Hz give 2 seconds.
            float lengthInSec = singleSoundFileInfo.m_audioHeader.Frames / (float)singleSoundFileInfo.m_audioHeader.SampleRate;

            // we need to obtain tthe asset
            if (m_options.GenerationMode == FMODStudioOptions.Mode.SingleSoundEvents)
            {
                // In single-sound events the clip starts at 0 and runs for the whole file.
                WriteProperty("start", "0");
                WriteProperty("length", lengthInSec.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
            else if (m_options.GenerationMode == FMODStudioOptions.Mode.MultiSoundEvent
                  || m_options.GenerationMode == FMODStudioOptions.Mode.ScattererSoundEvent)
            {
                // properties are overrided   
                WriteProperty("start", null);
                // In MultiSound and ScattererSound events the entries get start and length
                // properties with no value element.
                WriteProperty("length", null);
            }
            // The trigger, delay and quantization settings are fixed for every sound.
            WriteProperty("triggerProbabilityEnabled", "true");
            WriteProperty("triggerProbability", "100");
            WriteProperty("delayType", "1");                            // 0: random within time range       1: after previous has finished
            WriteProperty("minimumTimeDelay", "0");
            WriteProperty("maximumTimeDelay", "0");
            WriteProperty("quantizationInterval", "0");
            // The clip color comes from the options and is written with its default ToString.
            WriteProperty("color", m_options.EventClipColor.ToString());
            WriteProperty("name", null);
            // Volume and pitch come from the options and use the invariant culture, so the decimal
            // point is always ".".
            WriteProperty("volume", m_options.SettingsSingleSound.Volume.ToString(System.Globalization.CultureInfo.InvariantCulture));
            WriteProperty("pitch", m_options.SettingsSingleSound.Pitch.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Looping comes from the options' single-sound settings and is written with its
            // default ToString.
            WriteProperty("looping", m_options.SettingsSingleSound.Looping.ToString());
            WriteProperty("loadingMode", "0");
            WriteProperty("startOffset", "0");

            // link the sound to the audio file
            WriteRelationship("audioFile", singleSoundFileInfo.m_guidAudioFile);

            // Closes the SingleSound object that was opened before the lookup.
            WriteEndObjectElement();
        }

        // write one multi sound
        private void WriteEventMultiSound(Guid guidMultiSound, Guid[] guidSingleSounds)
        {
            // The MultiSound lists its SingleSounds, with randomized set to true and looping to
            // false.
            WriteStartObjectElement("MultiSound", guidMultiSound);
            WriteProperty("start", "0");
            // Length is the number of entries, e.g. "3" for three files, not a time.
            WriteProperty("length", guidSingleSounds.Length.ToString());
            WriteProperty("triggerProbabilityEnabled", "true");
            WriteProperty("triggerProbability", "100");
            WriteProperty("delayType", "1");                            // 0: random within time range       1: after previous has finished
            WriteProperty("minimumTimeDelay", "0");
            WriteProperty("maximumTimeDelay", "0");
            WriteProperty("quantizationInterval", "0");
            WriteProperty("color", m_options.EventClipColor.ToString());
            WriteProperty("name", null);
            WriteProperty("volume", "0");
            WriteProperty("pitch", "0");
            WriteProperty("randomized", "true");
            WriteProperty("looping", "false");

            // One destination per SingleSound, in the order given.
            WriteRelationship("sounds", guidSingleSounds);
            WriteEndObjectElement();
        }

        // write one sound scatterer
        private void WriteScattererSound(Guid guidScattererSound, Guid guidMultiSound, Guid[] guidSingleSounds)
        {
            // Scatter timing, distance and polyphony values are fixed here.
            WriteStartObjectElement("SoundScatterer", guidScattererSound);
            WriteProperty("start", "0");
            // As in the MultiSound, the length is the count of files.
            WriteProperty("length", guidSingleSounds.Length.ToString());
            WriteProperty("triggerProbabilityEnabled", "true");
            WriteProperty("triggerProbability", "100");
            WriteProperty("delayType", "1");                            // 0: random within time range       1: after previous has finished
            WriteProperty("minimumTimeDelay", "0");
            WriteProperty("maximumTimeDelay", "0");
            WriteProperty("quantizationInterval", "0");
            WriteProperty("color", m_options.EventClipColor.ToString());
            WriteProperty("name", null);
            WriteProperty("volume", "0");
            WriteProperty("pitch", "0");
            WriteProperty("polyphony", "16");
            WriteProperty("totalSounds", "33");
            WriteProperty("minimumTimeBetweenSounds", "500");
            WriteProperty("maximumTimeBetweenSounds", "1000");
            WriteProperty("minimumScatterDistance", "1");
            WriteProperty("maximumScatterDistance", "20");
            WriteProperty("volumeRandomization", "0");                  // 0 to 100
            WriteProperty("pitchRandomization", "0");
            // Five fresh modulator ids for each ScattererSound, written in braces like object ids.
            WriteProperty("runtimeVolumeModulatorID", "{" + Guid.NewGuid().ToString() + "}");
            WriteProperty("runtimePitchModulatorID", "{" + Guid.NewGuid().ToString() + "}");
            WriteProperty("runtimeDistanceModulatorID", "{" + Guid.NewGuid().ToString() + "}");
            WriteProperty("runtimeAzimuthModulatorID", "{" + Guid.NewGuid().ToString() + "}");
            WriteProperty("runtimeElevationModulatorID", "{" + Guid.NewGuid().ToString() + "}");

            // The scatterer plays the MultiSound; guidSingleSounds is used only for the length
            // count.
            WriteRelationship("sound", guidMultiSound);
            WriteEndObjectElement();
        }

        // write the event mixer group for FMOD Studio
        private void WriteEventMixerGroup(Guid guidEventMixerGroup, Guid guidMixerBusEffectChain2, Guid guidMixerBusPanner2, Guid guidEventMixer)
        {
            WriteStartObjectElement("EventMixerGroup", guidEventMixerGroup);
            WriteProperty("volume", "0");
            WriteProperty("pitch", "0");
            // The group is always named "Audio 1".
            WriteProperty("name", "Audio 1");               // by default "Audio 1" and "Audio 2" are there

            // link the event mixer group with everything
            WriteRelationship("effectChain", guidMixerBusEffectChain2);
            WriteRelationship("panner", guidMixerBusPanner2);
            WriteRelationship("output", guidEventMixer);

            // Closes only the EventMixerGroup object.
            WriteEndStudioElement();

            // only older versions write the effect chain right after the mixer group
            if (FMODStudioUtils.IsLowerThanVersion_1_6(m_options.Version))
            {
                // Fresh Guids for extra objects written right after the group.
                Guid guidMixerBusEffectChain1 = Guid.NewGuid();
                Guid guidMixerBusPanner1 = Guid.NewGuid();
                Guid guidMixerBusFader = Guid.NewGuid();

                // write the first MixerBus into the end of the event mixerGroup
                WriteMixerBusEffectChain(guidMixerBusEffectChain1, guidMixerBusFader);
                WriteMixerBusPanner(guidMixerBusPanner1);

                // write the fader
                WriteMixerBusFader(guidMixerBusFader);
            }
        }

        // write a spatialiser effect
        private void WriteEventSpatialiserEffect(Guid guid)
        {
            // write the Spatialiser
            WriteStartObjectElement("SpatialiserEffect", guid);
            // bypass is present but has no value.
            WriteProperty("bypass", null);
            WriteProperty("distanceRolloffType", "0");      // logarithmic=0 / linear=1 / monotonic=2 / logarithmic squared=3 / custom=4
            WriteProperty("minimumDistance", "1");
            WriteProperty("maximumDistance", "20");
            WriteProperty("extentMode", "0");               // 0 automatic / 2 custom
            WriteProperty("soundSize", "0");
            WriteProperty("minimumExtent", "0");
            WriteProperty("occlusionEnabled", "true");
            WriteProperty("dopplerMultiplier", "100");      // 100 : always  /     0 : never
            WriteProperty("panBlend", "1");                 // 0:3D  /   1:Panning
            WriteProperty("userPanDirection", "0");
            WriteProperty("userPanExtent", "360");
            WriteProperty("userLFELevel", "0");
            WriteProperty("stereoToSurroundUserPanMode", "1");  // 0:Use Speaker mode  /    1:Manual     /      2:Panned from center
            WriteProperty("userStereoSeparation", "60");
            WriteProperty("userStereoAxis", "0");
            WriteEndObjectElement();
        }

        // write the event mixer send in FMOD Studio
        private void WriteMixerSend(Guid guid)
        {
            WriteStartObjectElement("MixerSend", guid);
            // From 1.7 the send targets the MixerReturn found by ExportV2, which is never
            // Guid.Empty by the time events are written.
            if (FMODStudioUtils.IsEqualOrOverVersion_1_7(m_options.Version))
            {
                WriteRelationship("mixerReturn", m_guidMixerReturn);
            }
            else
            {
                // Before 1.7 the send has an unset bypass, a fixed level, and a return to the
                // global reverb found by ExportV1.
                WriteProperty("bypass", null);
                WriteProperty("level", "-80");

                // link the event mixer send with everything
                WriteRelationship("return", m_guidMixerGobalReverb);
            }
            WriteEndObjectElement();
        }

        // initialise the Xml stream
        private void CreateXMLFile(string name)
        {
            try
            {
                // XmlTextWriter creates or truncates the file; a missing folder or denied access
                // throws here.
                m_writer = new XmlTextWriter(name, Encoding.UTF8);
            }
            catch
            {
                // Callers go on writing, into nothing; the export then fails naming this file.
                if (m_fileError == null)
                    m_fileError = "Unable to create the file '" + name + "'. Please make sure its folder exists and that you have access rights.";
                // Stream.Null takes and discards every write, so callers' writes and Close calls
                // still succeed on it.
                m_writer = new XmlTextWriter(Stream.Null, Encoding.UTF8);
                return;
            }
            // Indentation is set only for real files.
            m_writer.Formatting = System.Xml.Formatting.Indented;
            m_writer.Indentation = 4;
            return;
        }

        // checks if the operation has been cancelled and closes the export file
        private bool IsCancelled()
        {
            // The flag is read here and again for the return value.
            if (AudioExporter.Cancelled)
            {
                // if the file is already being written, close it
                try
                {
                    // m_writer is null until this object creates its first file, and Close then
                    // throws; the empty catch absorbs that.
                    m_writer.Close();
                }
                catch
                {
                }
            }
            return AudioExporter.Cancelled;
        }

        // write the start object studio element
        private void WriteStartStudioElement()
        {
            m_writer.WriteStartElement("objects");
            // Each known version gets a fixed attribute: 1.2 and 1.3 use
            // managedObjectVersionString, and the later versions use serializationModel. Any other
            // version value gets a root element with no attribute.
            if (m_options.Version == FMODStudioUtils.Version_1_2
             || m_options.Version == FMODStudioUtils.Version_1_3)
            {
                m_writer.WriteAttributeString("managedObjectVersionString", "Studio.1.DeveloperPreview.0");
            }
            else if (m_options.Version == FMODStudioUtils.Version_1_4)
            {
                m_writer.WriteAttributeString("serializationModel", "Studio.01.03.01");
            }
            else if (m_options.Version == FMODStudioUtils.Version_1_5
                  || m_options.Version == FMODStudioUtils.Version_1_6)
            {
                m_writer.WriteAttributeString("serializationModel", "Studio.01.05.00");
            }
            else if (m_options.Version == FMODStudioUtils.Version_1_7)
            {
                m_writer.WriteAttributeString("serializationModel", "Studio.01.07.00");
            }
            else if (m_options.Version == FMODStudioUtils.Version_1_8)
            {
                m_writer.WriteAttributeString("serializationModel", "Studio.01.08.00");
            }
            else if (m_options.Version == FMODStudioUtils.Version_1_9)
            {
                m_writer.WriteAttributeString("serializationModel", "Studio.01.09.00");
            }
            else if (m_options.Version == FMODStudioUtils.Version_1_10)
            {
                m_writer.WriteAttributeString("serializationModel", "Studio.01.10.00");
            }
            else if (m_options.Version == FMODStudioUtils.Version_2_0)
            {
                m_writer.WriteAttributeString("serializationModel", "Studio.02.00.00");
            }
        }

        // close the studio element
        private void WriteEndStudioElement()
        {
            // Closes whatever element is innermost, so it also ends object elements where callers
            // use it.
            m_writer.WriteEndElement();
        }

        // write start element for Studio object
        private void WriteStartObjectElement(string className, Guid guid)
        {
            m_writer.WriteStartElement("object");
            m_writer.WriteAttributeString("class", className);
            // The Guid is written in its 36-character form wrapped in braces, the same form
            // WriteRelationship uses, so destinations match these ids.
            m_writer.WriteAttributeString("id", "{" + guid.ToString() + "}");
        }

        // close the object element
        private void WriteEndObjectElement()
        {
            m_writer.WriteEndElement();
        }

        // write one property to the XML file
        private void WriteProperty(string name, string value)
        {
            m_writer.WriteStartElement("property");
            m_writer.WriteAttributeString("name", name);
            // A null value writes a property element with no value child; callers use this for
            // properties that are present but unset.
            if (value != null)
            {
                m_writer.WriteStartElement("value");
                m_writer.WriteString(value);
                m_writer.WriteEndElement();
            }
            m_writer.WriteEndElement();
        }

        // write the element relationship for FMOD Studio
        private void WriteRelationship(string name, Guid guid)
        {
            m_writer.WriteStartElement("relationship");
            m_writer.WriteAttributeString("name", name);
            m_writer.WriteStartElement("destination");
            // The destination is the braced Guid, matching the id attribute written by
            // WriteStartObjectElement.
            m_writer.WriteString("{" + guid.ToString() + "}");
            m_writer.WriteEndElement();
            m_writer.WriteEndElement();
        }

        // write the element relationship with several destinations for FMOD Studio
        private void WriteRelationship(string name, Guid[] guids)
        {
            m_writer.WriteStartElement("relationship");
            m_writer.WriteAttributeString("name", name);
            // An empty array gives a relationship element with no destination.
            for (int iGuid = 0; iGuid < guids.Length; iGuid++)
            {
                m_writer.WriteStartElement("destination");
                m_writer.WriteString("{" + guids[iGuid].ToString() + "}");
                m_writer.WriteEndElement();
            }
            m_writer.WriteEndElement();
        }

        // create a new bank in the banks folder
        private Guid CreateNewBank(string bankName)
        {
            // generate the new GuID
            Guid guidBank = Guid.NewGuid();

            // generate the path to the file
            string bankFilePath = "";
            if (FMODStudioUtils.IsEqualOrOverVersion_1_7(m_options.Version))
            {
                // From 1.7 m_folderBanks is MetaData\Bank; the folder is not created here.
                bankFilePath = m_folderBanks + "/" + "{" + guidBank.ToString() + "}" + ".xml";
            }
            else
            {
                // Before 1.7 the file is "<Banks>/Name {guid}.bank".
                bankFilePath = m_folderBanks + "/" + bankName + " {" + guidBank.ToString() + "}" + ".bank";
            }

            // generate FMOD XML description
            CreateXMLFile(bankFilePath);
            // Opens m_writer on the bank file; callers do this before opening their event file,
            // because the writer is shared.
            m_writer.WriteStartDocument();
            WriteStartStudioElement();
            {
                WriteStartObjectElement("Bank", guidBank);
                WriteProperty("name", bankName);
                // The Bank refers to a DesktopBuildSetting written in the same file.
                Guid guidBuildSetting = Guid.NewGuid();
                // Listed versions link the bank to the bank master folder. Every other version,
                // 1.2 and 1.3 among them, links it to the bank list read from the project file.
                if (m_options.Version == FMODStudioUtils.Version_1_4
                    || m_options.Version == FMODStudioUtils.Version_1_5
                    || m_options.Version == FMODStudioUtils.Version_1_6
                    || m_options.Version == FMODStudioUtils.Version_1_7
                    || m_options.Version == FMODStudioUtils.Version_1_8
                    || m_options.Version == FMODStudioUtils.Version_1_9
                    || m_options.Version == FMODStudioUtils.Version_1_10
                    || m_options.Version == FMODStudioUtils.Version_2_0)
                {
                    WriteRelationship("folder", m_guidBankMasterFolder);
                    WriteRelationship("buildSettings", guidBuildSetting);
                }
                else
                {
                    WriteRelationship("buildSettings", guidBuildSetting);
                    WriteRelationship("banklist", m_guidBankList);
                }
                WriteEndObjectElement();

                WriteStartObjectElement("DesktopBuildSetting", guidBuildSetting);
                Guid guidLossyCompressionSetting1 = Guid.NewGuid();
                Guid guidLossyCompressionSetting2 = Guid.NewGuid();
                Guid guidPCMCompressionSetting1 = Guid.NewGuid();
                Guid guidPCMCompressionSetting2 = Guid.NewGuid();
                // Four compression settings are listed, and the first lossy one is made active.
                Guid[] guidCompressionSettings = new Guid[] { guidLossyCompressionSetting1, guidLossyCompressionSetting2, guidPCMCompressionSetting1, guidPCMCompressionSetting2 };
                WriteRelationship("compressionSettings", guidCompressionSettings);
                WriteRelationship("activeCompressionSetting", guidLossyCompressionSetting1);
                WriteEndObjectElement();

                WriteStartObjectElement("LossyCompressionSetting", guidLossyCompressionSetting1);
                WriteProperty("type", "Vorbis");
                WriteProperty("quality", "80");
                WriteEndObjectElement();

                WriteStartObjectElement("LossyCompressionSetting", guidLossyCompressionSetting2);
                WriteProperty("type", "MP3");
                WriteProperty("quality", "80");
                WriteEndObjectElement();

                WriteStartObjectElement("PCMCompressionSetting", guidPCMCompressionSetting1);
                WriteProperty("type", "ADPCM");
                WriteProperty("sampleRate", "44100");
                WriteEndObjectElement();

                WriteStartObjectElement("PCMCompressionSetting", guidPCMCompressionSetting2);
                WriteProperty("type", "PCM");
                WriteProperty("sampleRate", "44100");
                WriteEndObjectElement();
            }
            WriteEndStudioElement();
            m_writer.WriteEndDocument();
            m_writer.Close();

            // return the created Guid
            return guidBank;
        }

        // create a new folder in the event folder
        private Guid CreateNewEventFolder(string eventFolderName)
        {
            // generate the new GuID
            Guid guidEventFolder = Guid.NewGuid();

            // generate the path to the file
            string eventFolderFilePath = "";
            // From 1.7 the folder is a {guid}.xml under MetaData\EventFolder; before that, "Name
            // {guid}.folder" in Folders.
            if (FMODStudioUtils.IsEqualOrOverVersion_1_7(m_options.Version))
            {
                eventFolderFilePath = m_folderFolders + "/" + "{" + guidEventFolder.ToString() + "}" + ".xml";
            }
            else
            {
                eventFolderFilePath = m_folderFolders + "/" + eventFolderName + " {" + guidEventFolder.ToString() + "}" + ".folder";
            }

            // generate FMOD XML description
            CreateXMLFile(eventFolderFilePath);
            m_writer.WriteStartDocument();
            WriteStartStudioElement();
            {
                // The object class depends on the version: EventFolder from 1.7, Folder before.
                if (FMODStudioUtils.IsEqualOrOverVersion_1_7(m_options.Version))
                {
                    WriteStartObjectElement("EventFolder", guidEventFolder);
                }
                else
                {
                    WriteStartObjectElement("Folder", guidEventFolder);
                }
                WriteProperty("name", eventFolderName);
                WriteProperty("note", m_options.TextNote);
                // Always under the master folder. The name is not split, so no nested folders are
                // built.
                WriteRelationship("folder", m_guidMasterFolder);
            }
            WriteEndStudioElement();
            m_writer.WriteEndDocument();
            m_writer.Close();

            // return the created Guid
            return guidEventFolder;
        }

        // create a new folder in the audio bin
        private Guid CreateNewAudioBinFolder(string audioFolderName)
        {
            // generate the new GuID
            Guid guidAudioBinFolder = Guid.NewGuid();

            // generate the path to the file
            string audioBinFolderFilePath = "";
            // From 1.8 an audio folder is an EncodableAsset found by its asset path.
            if (FMODStudioUtils.IsEqualOrOverVersion_1_8(m_options.Version))
            {
                audioBinFolderFilePath = m_folderAudioFolder + "/" + "{" + guidAudioBinFolder.ToString() + "}" + ".xml";

                // generate FMOD XML description
                CreateXMLFile(audioBinFolderFilePath);
                m_writer.WriteStartDocument();
                WriteStartStudioElement();
                {
                    // Appends "/" so the path matches the directory that ImportAudioAssets creates
                    // under the asset folder: "Footsteps" becomes "Footsteps/".
                    if (audioFolderName.EndsWith("/") == false)
                    {
                        audioFolderName += "/";
                    }
                    WriteStartObjectElement("EncodableAsset", guidAudioBinFolder);
                    WriteProperty("assetPath", audioFolderName);
                    WriteRelationship("masterAssetFolder", m_guidAudioBinMasterFolder);
                }
                WriteEndStudioElement();
                m_writer.WriteEndDocument();
                m_writer.Close();
            }
            else
            {
                // 1.7 writes a {guid}.xml under MetaData\AudioFolder; earlier versions write "Name
                // {guid}.binfolder" in the audio bin.
                if (m_options.Version == FMODStudioUtils.Version_1_7)
                {
                    audioBinFolderFilePath = m_folderAudioFolder + "/" + "{" + guidAudioBinFolder.ToString() + "}" + ".xml";
                }
                else
                {
                    audioBinFolderFilePath = m_folderAudioBin + "/" + audioFolderName + " {" + guidAudioBinFolder.ToString() + "}" + ".binfolder";
                }

                // generate FMOD XML description
                CreateXMLFile(audioBinFolderFilePath);
                m_writer.WriteStartDocument();
                WriteStartStudioElement();
                {
                    WriteStartObjectElement("AudioBinFolder", guidAudioBinFolder);
                    WriteProperty("name", audioFolderName);
                    WriteProperty("note", m_options.TextNote);
                    // New folders before 1.8 always sit directly under the root audio folder.
                    WriteRelationship("container", m_guidAudioBinMasterFolder);
                }
                WriteEndStudioElement();
                m_writer.WriteEndDocument();
                m_writer.Close();
            }

            // return the created Guid
            return guidAudioBinFolder;
        }

        // write a mixer input file
        private Guid WriteMixerInputFile(string fileName)
        {
            // generate the new GuID
            Guid guidMixerInput = Guid.NewGuid();

            // generate the path to the file
            string mixerInputFilePath = m_folderMixingDesk + "/" + Path.GetFileNameWithoutExtension(fileName) + " {" + guidMixerInput.ToString() + "}" + ".input";

            // generate FMOD XML description
            CreateXMLFile(mixerInputFilePath);
            m_writer.WriteStartDocument();
            // Opens the root; the MixerInput object and its effect chain, panner and fader all
            // follow in this one file.
            WriteStartStudioElement();

            // mixer bus fader effects for the mixer input
            Guid guidMixerBusEffectChain = Guid.NewGuid();
            Guid guidMixerBusPanner = Guid.NewGuid();
            Guid guidMixerBusFader = Guid.NewGuid();
            {
                WriteStartObjectElement("MixerInput", guidMixerInput);
                WriteProperty("volume", "0");
                WriteProperty("pitch", "0");

                // link the mixer input with everything
                WriteRelationship("effectChain", guidMixerBusEffectChain);
                WriteRelationship("panner", guidMixerBusPanner);
                // Routes the input to the project's master bus.
                WriteRelationship("output", m_guidMixerMasterBus);
            }
            // Closes the MixerInput object, not the root. The root stays open for the three
            // objects below, and WriteEndDocument closes it.
            WriteEndStudioElement();

            // write the mixer bus effects
            WriteMixerBusEffectChain(guidMixerBusEffectChain, guidMixerBusFader);
            WriteMixerBusPanner(guidMixerBusPanner);

            // write the fader
            WriteMixerBusFader(guidMixerBusFader);

            m_writer.WriteEndDocument();
            // Frees m_writer so the caller can open its event file next.
            m_writer.Close();

            // return the created Guid
            return guidMixerInput;
        }

        // write a mixer input
        private void WriteMixerInput(Guid guid, Guid guidMixerBusEffectChain, Guid guidMixerBusPanner)
        {
            // The same object as in WriteMixerInputFile, without volume and pitch, written into
            // the event file that is open.
            WriteStartObjectElement("MixerInput", guid);

            // link the mixer input with everything
            WriteRelationship("effectChain", guidMixerBusEffectChain);
            WriteRelationship("panner", guidMixerBusPanner);
            WriteRelationship("output", m_guidMixerMasterBus);

            // Closes only the MixerInput object.
            WriteEndStudioElement();
        }

        // write a mixer bus effect chain in FMOD Studio
        private void WriteMixerBusEffectChain(Guid guid, Guid guidDestination)
        {
            WriteStartObjectElement("MixerBusEffectChain", guid);
            WriteProperty("bypass", null);
            // Overload for a chain with exactly one effect.
            WriteRelationship("effects", guidDestination);
            WriteEndObjectElement();
        }

        // write a mixer bus effect chain in FMOD Studio
        private void WriteMixerBusEffectChain(Guid guid, Guid[] guids)
        {
            WriteStartObjectElement("MixerBusEffectChain", guid);
            WriteProperty("bypass", null);
            // Effects are listed in the array's order.
            WriteRelationship("effects", guids);
            WriteEndObjectElement();
        }

        // write a mixer bus panner in FMOD Studio
        private void WriteMixerBusPanner(Guid guid)
        {
            // The panner always gets the same fixed defaults.
            WriteStartObjectElement("MixerBusPanner", guid);
            WriteProperty("bypass", null);
            WriteProperty("stereoPan", "0");
            WriteProperty("stereoLeftPan", "0");
            WriteProperty("stereoRightPan", "0");
            WriteProperty("surroundPanDirection", "0");
            WriteProperty("surroundPanExtent", "360");
            WriteProperty("surroundLFELevel", "0");
            WriteProperty("stereoToSurroundPanMode", "1");
            WriteProperty("surroundStereoSeparation", "60");
            WriteProperty("surroundStereoAxis", "0");
            WriteProperty("overridingOutputFormat", "0");
            WriteProperty("outputFormatOverridden", "false");
            WriteProperty("enabledSurroundSpeakers", "255");
            WriteProperty("LFEUpmixEnabled", "false");
            WriteEndObjectElement();
        }

        // write a mixer bus fader in FMOD Studio
        private void WriteMixerBusFader(Guid guid)
        {
            // The fader carries only an unset bypass; it exists so an effect chain's effects
            // relationship can name it.
            WriteStartObjectElement("MixerBusFader", guid);
            WriteProperty("bypass", null);
            WriteEndObjectElement();
        }
    }
}
