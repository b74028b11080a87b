/*
 * Writes audio samples into an ADX2 authoring project as XML. It copies the sample files into a
 * materials folder and lists each one as a waveform entry in a material info file. Unless the
 * organization is MaterialsOnly, it also builds cue sheets whose cues hold one track per sample.
 * Export and ExportDialogue store the options in m_options, which every other method reads, and
 * then branch on the project version: below Version_2 a single project file is created or
 * rewritten, otherwise a work unit file and a material info file are created or updated in place.
 * Dialogue export takes one file list per language, reduces the first list to base names and
 * derives every language's material names from them. The steps hand results to each other through
 * the m_ fields, such as the writer, the next cue ID and the material root paths, so the call
 * order inside each entry point matters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Linq;


namespace syleVel
{
    /// <summary>
    /// A public entry point must run first, because the private steps read m_options without
    /// checking it. The fields keep data between the steps of one export and are overwritten by the
    /// next export.
    /// </summary>
    class ADX2Exporter
    {
        /// <summary>
        /// Folder of the target work unit, which is the work units folder plus the work unit name.
        /// CreateNewWorkUnit or UpdateWorkUnit sets it, and so do the export methods when an
        /// existing work unit keeps its materials locally.
        /// </summary>
        private string m_workUnitFolder = "";
        /// <summary>
        /// Last path segment of the work units folder, set by GetWorkUnitsFolder and again by
        /// CreateNewWorkUnit. It becomes the second segment of LinkWaveform paths that point at
        /// materials local to a work unit.
        /// </summary>
        private string m_workUnitsFolderName = "";
        /// <summary>
        /// Tree path of the project-wide waveform folder, read by GetGlobalWaveformsPath from the
        /// global material info file. LinkWaveform values for non-local materials start with it.
        /// </summary>
        private string m_globalWaveformsPath = "";
        /// <summary>
        /// True when the existing work unit keeps its materials in its own folder. UpdateWorkUnit
        /// fills it from the UsedMaterialFlag attribute; for materials-only exports
        /// ADX2Utils.AreWorkUnitMaterialsLocal fills it. It is not set when a new work unit is
        /// created, and m_options.LocalMaterials is read on that path instead.
        /// </summary>
        private bool m_bWorkUnitUseLocalMaterials;
        /// <summary>
        /// These three flags record whether the requested cue sheet subfolder, cue sheet and cue
        /// subfolder are absent from the existing work unit. UpdateWorkUnit resets them to true and
        /// clears each one it finds; UpdateWorkUnit and InsertCues then create only what is flagged
        /// new.
        /// </summary>
        private bool m_bNewCueSheetFolder = true;
        private bool m_bNewCueSheet = true;
        private bool m_bNewCueFolder = true;
        /// <summary>
        /// One above the highest CueID already in the work unit, computed by UpdateWorkUnit;
        /// InsertCues numbers the added cues from it.
        /// </summary>
        private uint m_firstCueID;
        /// <summary>
        /// Names read from the existing work unit by UpdateWorkUnit, used only to decide the three
        /// flags above.
        /// </summary>
        private List<string> m_cueSheetFolders;
        private List<string> m_cueSheetNames;
        private List<string> m_cueFolders;
        private ADX2GlobalSettings m_globalSettings;
        /// <summary>
        /// Languages that UpdateLanguageSettings added to the global settings file during this
        /// export.
        /// </summary>
        private List<LanguageSetting> m_newLanguageSettings;
        private string m_versionInfo = "";
        /// <summary>
        /// Sample list being exported. For dialogue export it is replaced by the base names of the
        /// first language's files, without folder, extension, prefix or suffix, and every
        /// language's material names are built from it by index.
        /// </summary>
        private string[] m_fileNames;
        /// <summary>
        /// Dialogue files per language. The lists are read in parallel: entry i of each language is
        /// the same line, and an empty string marks a line with no file in that language.
        /// </summary>
        private Dictionary<string, List<string>> m_files;
        /// <summary>
        /// Per-language extra data, read by the same index as m_files; a language may be missing
        /// from it.
        /// </summary>
        private Dictionary<string, List<FileExtraData>> m_filesExtraData;
        private bool m_bIsDialogue;
        /// <summary>
        /// Writer shared by every method that streams XML. Helpers such as CreateTrack,
        /// CreateCueStart and WriteOrcaElement add to whatever element is currently open in it.
        /// </summary>
        private XmlTextWriter m_writer;
        private ADX2Options m_options;
        /// <summary>
        /// On the version 1 path this is the absolute folder the samples are copied to and the
        /// prefix of SrcFilePath. On the later path it is the materials subfolder name or an empty
        /// string, used as the SrcFilePath prefix for non-local materials.
        /// </summary>
        private string m_materialRootPath = "";
        private string m_materialRootName = "";
        /// <summary>
        /// Name of a version 1 project's user folder; WriteTrack uses it as a segment of the
        /// LinkWaveform path.
        /// </summary>
        private string m_usersName = "";

        /// <summary>
        /// Non-dialogue export for projects from Version_2 on. The order matters: the work units
        /// folder and global settings are read first, then the global waveform path, which
        /// LinkWaveform values need, and only then are the work unit and the material info file
        /// written. A new work unit gets either its own local material info file or an update to
        /// the project's file; an existing work unit is updated, and its local flag decides which
        /// material info file is used.
        /// </summary>
        private bool ExportToADX2(string[] fileNames, out string errorText)
        {
            m_bIsDialogue = false;
            m_fileNames = fileNames;

            if (m_options.Version == null)
            {
                m_options.Version = ADX2Utils.GetProjectVersion(m_options.ExportPath);
            }

            // Written as the VersionInfo attribute of every work unit or material info file this
            // class creates.
            m_versionInfo = "Ver." + m_options.Version;

            // Get work unit folder
            string workUnitsFolder = GetWorkUnitsFolder();

            // Get global settings
            m_globalSettings = ADX2Utils.GetGlobalSettings(m_options.ExportPath);
            if (m_globalSettings == null)
            {
                errorText = "Could not read the global settings.";
                return false;
            }

            // Verify if new work unit 
            bool bNewWorkUnit = Array.IndexOf(ADX2Utils.GetWorkUnitNames(m_options.ExportPath), m_options.WorkUnitName) == -1;

            // Get path for global waveforms
            if (GetGlobalWaveformsPath(bNewWorkUnit, out errorText) == false)
                return false;

            string materialInfoFile = "";
            string materialsFolder = "";

            // For a new work unit the cues are written first, inside CreateNewWorkUnit, and the
            // materials second. If the material step fails, the work unit file already written
            // stays on disk.
            if (bNewWorkUnit == true)
            {
                // Create new work unit and add to project
                if (CreateNewWorkUnit(workUnitsFolder, out errorText) == false)
                    return false;

                if (m_options.LocalMaterials == true)
                {
                    if (CreateLocalMaterialInfoFile(workUnitsFolder, fileNames, out errorText) == false)
                        return false;
                }
                else
                {
                    // Global materials sit next to the project file. An ExportPath in C:\Proj
                    // gives C:\Proj\Materials, or C:\Proj\Materials\Sfx with MaterialsSubFolder
                    // Sfx. The info file keeps the project file's name with the .materialinfo
                    // extension.
                    materialInfoFile = Path.ChangeExtension(m_options.ExportPath, ".materialinfo");
                    materialsFolder = Path.GetDirectoryName(m_options.ExportPath) + Path.DirectorySeparatorChar + "Materials";
                    if (m_options.MaterialsSubFolder != "")
                        materialsFolder += Path.DirectorySeparatorChar + m_options.MaterialsSubFolder;

                    if (UpdateMaterialInfoFile(materialInfoFile, materialsFolder, fileNames, out errorText) == false)
                        return false;
                }
            }
            else
            {
                // Modify the work unit
                if (m_options.Organization == ADX2Options.CueOrganization.MaterialsOnly)
                    m_bWorkUnitUseLocalMaterials = ADX2Utils.AreWorkUnitMaterialsLocal(m_options.WorkUnitName, m_options.ExportPath);
                else if (UpdateWorkUnit(workUnitsFolder, out errorText) == false)
                    return false;

                // m_bWorkUnitUseLocalMaterials was just filled by one of the two calls above. A
                // local work unit keeps its info file and Materials folder in its own folder,
                // named after the work unit.
                if (m_bWorkUnitUseLocalMaterials == true)
                {
                    m_workUnitFolder = workUnitsFolder + Path.DirectorySeparatorChar + m_options.WorkUnitName;
                    materialInfoFile = m_workUnitFolder + Path.DirectorySeparatorChar + m_options.WorkUnitName + ".materialinfo";
                    materialsFolder = m_workUnitFolder + Path.DirectorySeparatorChar + "Materials";
                }                
                else
                {
                    materialInfoFile = Path.ChangeExtension(m_options.ExportPath, ".materialinfo");
                    materialsFolder = Path.GetDirectoryName(m_options.ExportPath) + Path.DirectorySeparatorChar + "Materials";
                }
                if (m_options.MaterialsSubFolder != "")
                    materialsFolder += Path.DirectorySeparatorChar + m_options.MaterialsSubFolder;

                if (UpdateMaterialInfoFile(materialInfoFile, materialsFolder, fileNames, out errorText) == false)
                    return false;
            }

            errorText = "Export successful.";
            return true;
        }

        /// <summary>
        /// Returns the absolute folder that holds the work unit folders and stores its last segment
        /// in m_workUnitsFolderName.
        /// </summary>
        private string GetWorkUnitsFolder()
        {
            string workUnitsFolder = "";
            if (m_options.Version > ADX2Utils.Version_2_24)
            {
                // Above Version_2_24 the folder is WorkUnits beside the project file, whether or
                // not it exists yet.
                workUnitsFolder = Path.GetDirectoryName(m_options.ExportPath) + "\\" + "WorkUnits";
                m_workUnitsFolderName = Path.GetFileName(workUnitsFolder);
            }
            else
            {
                // At or below Version_2_24 the folder is found on disk: the first .atmcunit file
                // returned from anywhere under the project folder is taken, and the parent of its
                // folder is the result. C:\Proj\Units\WU\WU.atmcunit gives C:\Proj\Units. With no
                // .atmcunit file, the [0] index throws.
                workUnitsFolder = Directory.GetParent(Path.GetDirectoryName(Directory.GetFiles(Path.GetDirectoryName(m_options.ExportPath), "*.atmcunit", SearchOption.AllDirectories)[0])).FullName;
                m_workUnitsFolderName = Path.GetFileName(workUnitsFolder);
            }
            return workUnitsFolder;
        }
        
        /// <summary>
        /// Builds m_globalWaveformsPath from the project-wide material info file and fails if the
        /// file or its waveform folder line is missing.
        /// </summary>
        private bool GetGlobalWaveformsPath(bool bNewWorkUnit, out string errorText)
        {
            string globalMatInfoFile = Path.ChangeExtension(m_options.ExportPath, ".materialinfo");


            // Every branch of this block returns false; the checks only choose between the
            // access-rights message and the plain not-found message.
            if (File.Exists(globalMatInfoFile) == false)
            {
                if (bNewWorkUnit == true)
                {
                    if (m_options.LocalMaterials == false)
                    {
                        errorText = "Unable to find the global material info file.\nMake sure that the location of the project is correct and that you have access rights.";
                        return false;
                    }
                }
                else if (ADX2Utils.AreWorkUnitMaterialsLocal(m_options.WorkUnitName, m_options.ExportPath) == false)
                {
                    errorText = "Unable to find the global material info file.\nMake sure that the location of the project is correct and that you have access rights.";
                    return false;
                }

                errorText = "Could not find file: " + globalMatInfoFile;
                return false;
            }

            // The file is scanned as text line by line, not parsed as XML. Each element's opening
            // tag must therefore sit on one line, with its OrcaName as the first quoted value.
            StreamReader reader = new StreamReader(globalMatInfoFile, Encoding.UTF8);
            string line = "";

            // The path is the root, then the info-file element's name, then the waveform folder's
            // name. Lines naming Game_MaterialInfo and then MaterialRootFolder give
            // /CriAtomCraftV2Root/Game_MaterialInfo/MaterialRootFolder. Scanning stops at the
            // first waveform folder line.
            m_globalWaveformsPath = "/CriAtomCraftV2Root/";

            while ((line = reader.ReadLine()) != null)
            {
                if (line.Contains("AcOoMaterialInfoFile"))
                    m_globalWaveformsPath += GetOrcaName(line) + "/";
                else if (line.Contains("AcOoWaveformFolder"))
                {
                    m_globalWaveformsPath += GetOrcaName(line);
                    reader.Close();
                    errorText = "";
                    return true;
                }
            }

            reader.Close();

            errorText = "Could not get the global wavforms path.";
            return false;
        }

        /// <summary>
        /// Copies each sample into materialsFolder under its own file name, overwriting same-named
        /// files, and scales progress up to 95 percent: the second of four files reports 2 × 95 / 4
        /// = 47.5. The folder must already exist, and callers create it first. Cancellation is
        /// checked after each copy, so files already copied stay in place.
        /// </summary>
        private bool CopyAudioFilesToMaterialsFolder(string materialsFolder, string[] fileNames, out string errorText)
        {            
            AudioExporter.OnNewPerformedTask("Copying the samples into the project...");
            int count = 0;

            foreach (string fileName in fileNames)
            {
                string copyFile = materialsFolder + Path.DirectorySeparatorChar + Path.GetFileName(fileName);

                try
                {
                    File.Copy(fileName, copyFile, true);
                }
                catch
                {
                    errorText = "Unable to copy file from: " + fileName + Environment.NewLine + "to: " + copyFile;
                    return false;
                }

                count++;
                AudioExporter.OnNewCompletionPercentage((count * 95.0f) / fileNames.Length);

                if (AudioExporter.Cancelled == true)
                {
                    errorText = "Export cancelled by the user.";
                    return false;
                }
            }

            errorText = "";
            return true;
        }


        #region Work Unit Creation
        /// <summary>
        /// Creates the Materials folder and the .materialinfo file inside a new work unit folder,
        /// copies the samples there and writes one waveform entry per readable sample. The nesting
        /// is the info-file element, MaterialRootFolder, the optional MaterialsSubFolder element
        /// and then the waveforms; they are closed in reverse order below.
        /// </summary>
        private bool CreateLocalMaterialInfoFile(string workUnitsFolder, string[] fileNames, out string errorText)
        {
            string basicFolder = workUnitsFolder + Path.DirectorySeparatorChar + m_options.WorkUnitName + Path.DirectorySeparatorChar;
            string materialsFolder = basicFolder + "Materials";

            if (m_options.MaterialsSubFolder != "")
                materialsFolder += Path.DirectorySeparatorChar + m_options.MaterialsSubFolder;


            try
            {
                // CreateDirectory also creates the Materials parent and the work unit folder if
                // needed, and it does not fail when the folder already exists.
                Directory.CreateDirectory(materialsFolder);
            }
            catch
            {
                errorText = "Could not create the materials folder: " + materialsFolder + Environment.NewLine + " Make sure you have access rights and that no materials folder already exists.";
                return false;
            }

            // Samples are copied before the info file is opened. A cancelled or failed copy
            // therefore leaves no info file, but the samples copied so far remain.
            if (CopyAudioFilesToMaterialsFolder(materialsFolder, fileNames, out errorText) == false)
                return false;

            string materialInfoFile = basicFolder + m_options.WorkUnitName + ".materialinfo";

            try
            {
                // Creating the writer creates or truncates the file.
                m_writer = new XmlTextWriter(materialInfoFile, Encoding.UTF8);
            }
            catch
            {
                errorText = "Unable to write the file: \n" + materialInfoFile + "\nMake sure that the file is not read-only, and that you have access rights.";
                return false;
            }

            m_writer.Formatting = Formatting.Indented;
            m_writer.Indentation = 2;

            AudioExporter.OnNewPerformedTask("Writing the Materials file...");
            m_writer.WriteStartDocument();
            m_writer.WriteComment("Orca XML File Format");
            m_writer.WriteStartElement("OrcaTrees");
            m_writer.WriteAttributeString("OriginalFilePath", materialInfoFile);
            m_writer.WriteAttributeString("ObjectTypeExpression", "Full");
            m_writer.WriteAttributeString("BinaryEncodingType", "Base64");
            m_writer.WriteAttributeString("FileVersion", "3");
            m_writer.WriteAttributeString("FileRevision", "0");
            m_writer.WriteStartElement("OrcaTree");
            m_writer.WriteAttributeString("OrcaName", "(no name)");

            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", m_options.WorkUnitName + "_MaterialInfo");
            // FormatVersion is written only above Version_2_24.
            if (m_options.Version > ADX2Utils.Version_2_24)
                m_writer.WriteAttributeString("FormatVersion", "Ver.1.00.02");
            m_writer.WriteAttributeString("VersionInfo", m_versionInfo);
            m_writer.WriteAttributeString("MaterialInfoPath", "");
            m_writer.WriteAttributeString("MaterialRootPath", "Materials");
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoMaterialInfoFile");

            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", "MaterialRootFolder");
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoWaveformFolder");

            if (m_options.MaterialsSubFolder != "")
            {
                m_writer.WriteStartElement("Orca");
                m_writer.WriteAttributeString("OrcaName", m_options.MaterialsSubFolder);
                m_writer.WriteAttributeString("Expand", "True");
                m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoWaveformSubFolder");
            }

            foreach (string fileName in fileNames)
            {
                // When AudioUtils.GetAudioHeader returns null, the file has already been copied
                // but gets no waveform entry.
                AudioFile audioFile = AudioUtils.GetAudioHeader(fileName);
                if (audioFile != null)
                {
                    m_writer.WriteStartElement("Orca");
                    m_writer.WriteAttributeString("OrcaName", Path.GetFileName(fileName));
                    if (!string.IsNullOrWhiteSpace(m_options.Comments.MaterialComment))
                        m_writer.WriteAttributeString("Comment", m_options.Comments.MaterialComment);

                    // SrcFilePath is relative to the Materials folder: boom.wav, or Sfx\boom.wav
                    // with subfolder Sfx on Windows.
                    if (m_options.MaterialsSubFolder == "")
                        m_writer.WriteAttributeString("SrcFilePath", Path.GetFileName(fileName));
                    else
                        m_writer.WriteAttributeString("SrcFilePath", m_options.MaterialsSubFolder + Path.DirectorySeparatorChar + Path.GetFileName(fileName));

                    // The size comes from the source file. ResamplingRate repeats the sample rate
                    // and ReloopEnd repeats the frame count.
                    m_writer.WriteAttributeString("SourceFileSize", new System.IO.FileInfo(fileName).Length.ToString());
                    m_writer.WriteAttributeString("Channels", audioFile.Channels.ToString());
                    m_writer.WriteAttributeString("SamplingRate", audioFile.SampleRate.ToString());
                    m_writer.WriteAttributeString("SampleFrames", audioFile.Frames.ToString());
                    m_writer.WriteAttributeString("ResamplingRate", audioFile.SampleRate.ToString());
                    m_writer.WriteAttributeString("ReloopEnd", audioFile.Frames.ToString());
                    m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoWaveform");

                    m_writer.WriteEndElement();
                }
            }

            // This element is closed only when it was opened above, which keeps the nesting
            // balanced.
            if (m_options.MaterialsSubFolder != "")
            {
                m_writer.WriteEndElement(); // end sub-folder element
            }

            m_writer.WriteEndElement(); // end folder element

            m_writer.WriteEndElement(); // end material info element

            m_writer.WriteEndElement(); // end orca tree element
            m_writer.WriteEndElement(); // end orca trees element
            m_writer.WriteComment("Copyright (c) CRI Middleware Co.,LTD.");
            m_writer.WriteComment("end of document");

            m_writer.WriteEndDocument();
            m_writer.Close();

            errorText = "";
            return true;
        }

        /// <summary>
        /// Adds waveform entries for the samples to an existing material info file, global or local
        /// to the work unit, after copying the samples into materialsFolder. The file is loaded as
        /// an XmlDocument, the target folder element is found or created, InsertWaveforms adds the
        /// entries and the document is saved back. Any exception in between fails the update
        /// without saving.
        /// </summary>
        private bool UpdateMaterialInfoFile(string materialInfoFile, string materialsFolder, string[] fileNames, out string errorText)
        {
            // Only the subfolder is created here. Without a subfolder, the Materials folder itself
            // must already exist or the check below fails.
            if (m_options.MaterialsSubFolder != "")
            {
                try
                {
                    Directory.CreateDirectory(materialsFolder);
                }
                catch
                {
                    errorText = "Unable to create the global material subfolder.\nMake sure that the location of the project is correct and that you have access rights.";
                    return false;
                }
            }

            if (File.Exists(materialInfoFile) == false || Directory.Exists(materialsFolder) == false)
            {
                errorText = "Unable to find the global material info file or global materials folder.\nMake sure that the location of the project is correct and that you have access rights.";
                return false;
            }

            // Copying happens before the XML is loaded, so a later load or save failure leaves the
            // copied samples in place.
            if (CopyAudioFilesToMaterialsFolder(materialsFolder, fileNames, out errorText) == false)
                return false;

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, Load fetches no external resources such as a DTD.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(materialInfoFile);
                // The first AcOoWaveformFolder two levels under OrcaTree is taken as the root
                // folder. If there is none, the [0] index throws and the catch reports failure.
                XmlNodeList mRFolderNodes = xmlDoc.SelectNodes("/OrcaTrees/OrcaTree/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoWaveformFolder']");

                if (m_options.MaterialsSubFolder == "")
                {
                    // m_materialRootPath is the prefix InsertWaveforms puts before global
                    // SrcFilePath values; while it is empty, boom.wav is written as /boom.wav.
                    m_materialRootName = mRFolderNodes[0].Attributes["OrcaName"].Value;
                    m_materialRootPath = "";
                    if (!InsertWaveforms(ref xmlDoc, mRFolderNodes[0], fileNames, out errorText))
                        return false;
                }
                else
                {
                    // Subfolders are looked for one level deeper, under any waveform folder, and
                    // matched by their first quoted attribute through GetOrcaName.
                    XmlNodeList materialSubFolderNodes = xmlDoc.SelectNodes("/OrcaTrees/OrcaTree/Orca/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoWaveformSubFolder']");
                    List<string> materialSubFolderNames = new List<string>();

                    if (materialSubFolderNodes.Count != 0)
                    {
                        foreach (XmlNode materialSubFolderNode in materialSubFolderNodes)
                            materialSubFolderNames.Add(GetOrcaName(materialSubFolderNode.OuterXml));
                    }

                    if (materialSubFolderNames.Contains(m_options.MaterialsSubFolder))
                    {
                        m_materialRootPath = m_options.MaterialsSubFolder;
                        XmlNode materialSubFolderNode = materialSubFolderNodes[materialSubFolderNames.IndexOf(m_options.MaterialsSubFolder)];
                        if (!InsertWaveforms(ref xmlDoc, materialSubFolderNode, fileNames, out errorText))
                            return false;
                    }
                    else
                    {
                        XmlElement materialSubFolderNode = xmlDoc.CreateElement("Orca");
                        materialSubFolderNode.SetAttribute("OrcaName", m_options.MaterialsSubFolder);
                        materialSubFolderNode.SetAttribute("Expand", "True");
                        materialSubFolderNode.SetAttribute("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoWaveformSubFolder");

                        // A missing subfolder is appended under the root folder, and the new node
                        // receives the waveforms.
                        XmlNode node = mRFolderNodes[0].AppendChild(materialSubFolderNode);
                        m_materialRootPath = m_options.MaterialsSubFolder;
                        if (!InsertWaveforms(ref xmlDoc, node, fileNames, out errorText))
                            return false;
                    }

                }

                xmlDoc.Save(materialInfoFile);
            }
            catch
            {
                errorText = "Could not update the material file: " + materialInfoFile;
                return false;
            }

            errorText = "";
            return true;
        }


        /// <summary>
        /// Appends a waveform entry under parentNode for each sample whose file name is not already
        /// a waveform child there. Existing entries are left untouched, unlike in
        /// InsertDialogueWaveforms, which replaces them. It reads m_materialRootPath and
        /// m_bWorkUnitUseLocalMaterials, so both must be set before the call.
        /// </summary>
        private bool InsertWaveforms(ref XmlDocument xmlDoc, XmlNode parentNode, string[] fileNames, out string errorText)
        {
            AudioExporter.OnNewPerformedTask("Writing the materials...");

            // Cancellation is checked once, before any entry is added.
            if (AudioExporter.Cancelled == true)
            {
                errorText = "Export cancelled by the user.";
                return false;
            }


            XmlNodeList materialNodes = parentNode.SelectNodes("Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoWaveform']");
            List<string> materialNames = new List<string>();

            if (materialNodes.Count != 0)
            {
                foreach (XmlNode materialNode in materialNodes)
                {
                    materialNames.Add(GetOrcaName(materialNode.OuterXml));
                }
            }

            foreach (string fileName in fileNames)
            {
                // Matching is by file name only, so a sample named like an existing entry is
                // neither added nor updated, although its copy on disk was overwritten earlier.
                if (!materialNames.Contains(Path.GetFileName(fileName)))
                {
                    AudioFile audioFile = AudioUtils.GetAudioHeader(fileName);

                    if (audioFile != null)
                    {
                        XmlElement materialNode = xmlDoc.CreateElement("Orca");
                        materialNode.SetAttribute("OrcaName", Path.GetFileName(fileName));

                        // Local work-unit materials are relative to the Materials folder and include
                        // the subfolder when one is set; global ones are prefixed with the subfolder
                        // path and a forward slash.
                        if (m_bWorkUnitUseLocalMaterials == true)
                            materialNode.SetAttribute("SrcFilePath", (m_options.MaterialsSubFolder == "" ? "" : m_options.MaterialsSubFolder + Path.DirectorySeparatorChar) + Path.GetFileName(fileName));
                        else
                            materialNode.SetAttribute("SrcFilePath", m_materialRootPath + "/" + Path.GetFileName(fileName));

                        materialNode.SetAttribute("SourceFileSize", new System.IO.FileInfo(fileName).Length.ToString());
                        
                        if (!string.IsNullOrWhiteSpace(m_options.Comments.MaterialComment))
                        {
                            materialNode.SetAttribute("Comment", m_options.Comments.MaterialComment);
                        }
                        materialNode.SetAttribute("Channels", audioFile.Channels.ToString());
                        materialNode.SetAttribute("SamplingRate", audioFile.SampleRate.ToString());
                        materialNode.SetAttribute("SampleFrames", audioFile.Frames.ToString());
                        materialNode.SetAttribute("ResamplingRate", audioFile.SampleRate.ToString());
                        materialNode.SetAttribute("ReloopEnd", audioFile.Frames.ToString());
                        materialNode.SetAttribute("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoWaveform");

                        // Entries are appended after existing children, in the order of fileNames.
                        parentNode.AppendChild(materialNode);
                    }
                }
            }

            errorText = "";
            return true;
        }
        

        /// <summary>
        /// Creates the work unit folder and writes its .atmcunit file from scratch: the work unit
        /// element, a References folder with an AISAC folder, and a CueSheetFolder whose contents
        /// CreateCueSheet writes through the same m_writer. Cue IDs start at 0, because CreateCues
        /// numbers cues by list position.
        /// </summary>
        private bool CreateNewWorkUnit(string workUnitsFolder, out string errorText)
        {
            m_workUnitFolder = workUnitsFolder + Path.DirectorySeparatorChar + m_options.WorkUnitName;            

            try
            {
                // CreateDirectory does not fail if the folder exists, so an existing folder of
                // that name is reused and its .atmcunit file is overwritten by the writer below.
                Directory.CreateDirectory(m_workUnitFolder);
            }
            catch
            {
                errorText = "Could not create work unit folder: " + m_workUnitFolder + Environment.NewLine + " Make sure you have access rights and that no work unit has this name already.";
                return false;
            }
            
            string workUnitFile = m_workUnitFolder + Path.DirectorySeparatorChar + m_options.WorkUnitName + ".atmcunit";

            try
            {
                m_writer = new XmlTextWriter(workUnitFile, Encoding.UTF8);
            }
            catch
            {
                errorText = "Unable to write the file: \n" + workUnitFile + "\nMake sure that the file is not read-only, and that you have access rights.";
                return false;
            }

            m_writer.Formatting = Formatting.Indented;
            m_writer.Indentation = 2;

            AudioExporter.OnNewPerformedTask("Writing the work unit file...");
            m_writer.WriteStartDocument();
            m_writer.WriteComment("Orca XML File Format");
            m_writer.WriteStartElement("OrcaTrees");
            m_writer.WriteAttributeString("OriginalFilePath", workUnitFile);
            m_writer.WriteAttributeString("ObjectTypeExpression", "Full");
            m_writer.WriteAttributeString("BinaryEncodingType", "Base64");
            m_writer.WriteAttributeString("FileVersion", "3");
            m_writer.WriteAttributeString("FileRevision", "0");
            m_writer.WriteStartElement("OrcaTree");
            m_writer.WriteAttributeString("OrcaName", "(no name)");

            m_workUnitsFolderName = Path.GetFileName(workUnitsFolder);
            // WorkUnitPath is relative to the project folder: folder WorkUnits and work unit WU
            // give WorkUnits\WU\WU.atmcunit on Windows.
            string relativeWorkUnitFile = m_workUnitsFolderName + Path.DirectorySeparatorChar + m_options.WorkUnitName + Path.DirectorySeparatorChar + m_options.WorkUnitName + ".atmcunit";

            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", m_options.WorkUnitName);
            if (!string.IsNullOrWhiteSpace(m_options.Comments.WorkUnitComment))
                m_writer.WriteAttributeString("Comment", m_options.Comments.WorkUnitComment);
            m_writer.WriteAttributeString("VersionInfo", m_versionInfo);
            m_writer.WriteAttributeString("WorkUnitPath", relativeWorkUnitFile);
            // bool.ToString gives True or False, and UpdateWorkUnit later looks for
            // UsedMaterialFlag='True' to detect local materials.
            m_writer.WriteAttributeString("UsedMaterialFlag", m_options.LocalMaterials.ToString());
            m_writer.WriteAttributeString("Expand", "true");
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoWorkUnit");

            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", "References");
            m_writer.WriteAttributeString("Expand", "True");
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoReferenceFolder");
            WriteOrcaElement("AISAC", "CriMw.CriAtomCraft.AcCore.AcOoReferenceAisacFolder");
            m_writer.WriteEndElement(); // end reference folder element

            // The start helper leaves CueSheetFolder open so the cue sheet can be written inside
            // it; it is closed after the cue sheet.
            WriteOrcaElementStart("CueSheetFolder", "CriMw.CriAtomCraft.AcCore.AcOoCueSheetFolder");
            // CreateCueSheet writes nothing for a materials-only export, so a new work unit then
            // gets an empty cue sheet folder.
            if (CreateCueSheet(out errorText) == false)
            {
                // The writer is closed before returning so the file handle is released; what was
                // written so far remains in the file.
                m_writer.Close();
                return false;
            }

            m_writer.WriteEndElement(); // end cue sheet folder element
            m_writer.WriteEndElement(); // end Orca element
            m_writer.WriteEndElement(); // end Orca Tree element
            m_writer.WriteEndElement(); // end OrcaTrees element
            m_writer.WriteComment("Copyright (c) CRI Middleware Co.,LTD.");
            m_writer.WriteComment("end of document");

            m_writer.WriteEndDocument();
            m_writer.Close();

            errorText = "";
            return true;
        }
        
        /// <summary>
        /// Writes one track, holding one waveform link for a sample, into the cue open in m_writer,
        /// for a new work unit. The local or global link form is chosen by
        /// m_options.LocalMaterials, because a new work unit's local flag comes only from the
        /// options. InsertTrack does the same for an existing work unit using
        /// m_bWorkUnitUseLocalMaterials.
        /// </summary>
        private void CreateTrack(string fileName)
        {
            m_writer.WriteStartElement("Orca");                
            m_writer.WriteAttributeString("OrcaName", "Track");
            if (!string.IsNullOrWhiteSpace(m_options.Comments.TrackComment))
                m_writer.WriteAttributeString("Comment", m_options.Comments.TrackComment); 
            m_writer.WriteAttributeString("SynthType", "Track");
            m_writer.WriteAttributeString("ObjectColor", "200, 30, 100, 180");
            // Volumes use N2 with the invariant culture, giving two decimals and a dot, so 0.8
            // becomes 0.80. Pitch values use their type's default ToString.
            m_writer.WriteAttributeString("Volume", m_options.TrackVolume.ToString("N2", System.Globalization.CultureInfo.InvariantCulture));
            m_writer.WriteAttributeString("VolumeRnd", m_options.TrackVolumeRandomRange.ToString("N2", System.Globalization.CultureInfo.InvariantCulture));
            m_writer.WriteAttributeString("Pan3dSendCenter", "0");
            m_writer.WriteAttributeString("Pan3dSendLFE", "0");
            m_writer.WriteAttributeString("Pitch", m_options.TrackPitch.ToString());
            m_writer.WriteAttributeString("PitchRnd", m_options.TrackPitchRandomRange.ToString());
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoCueSynthTrack"); 

            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", Path.GetFileName(fileName));
            m_writer.WriteAttributeString("SynthType", "Waveform");

            // For dialogue, fileName is a base name from m_fileNames and is turned into the
            // reference language's material name using LanguageSettings[0]. The suffix is appended
            // before the prefix is added, then .wav is appended: base hello with Suffix _en and
            // ReplaceFolder en gives en/hello_en.wav.
            if (m_bIsDialogue == true)
            {
                LanguageSetting language = m_options.LanguageSettings[0];

                if (string.IsNullOrWhiteSpace(language.Suffix) == false)
                    fileName += language.Suffix;
                if (string.IsNullOrWhiteSpace(language.Prefix) == false)
                    fileName = language.Prefix + fileName;

                fileName += ".wav";

                if (string.IsNullOrWhiteSpace(language.ReplaceFolder) == false)
                    fileName = language.ReplaceFolder + "/" + fileName;
            }
            else
                fileName = Path.GetFileName(fileName);

            // Local materials are addressed through the work unit's material info element. With
            // work units folder WorkUnits, work unit WU and subfolder Sfx, the result is
            // /CriAtomCraftV2Root/WorkUnits/WU_MaterialInfo/MaterialRootFolder/Sfx/boom.wav.
            if (m_options.LocalMaterials == true)
            {
                if (m_options.MaterialsSubFolder == "")
                    m_writer.WriteAttributeString("LinkWaveform", "/CriAtomCraftV2Root/" + m_workUnitsFolderName + "/" + m_options.WorkUnitName + "_MaterialInfo/MaterialRootFolder/" + fileName);
                else
                    m_writer.WriteAttributeString("LinkWaveform", "/CriAtomCraftV2Root/" + m_workUnitsFolderName + "/" + m_options.WorkUnitName + "_MaterialInfo/MaterialRootFolder/" + m_options.MaterialsSubFolder + "/" + fileName);
            }
            else
            {
                // Global materials hang under m_globalWaveformsPath, so GetGlobalWaveformsPath
                // must have run before this method.
                if (m_options.MaterialsSubFolder == "")
                    m_writer.WriteAttributeString("LinkWaveform", m_globalWaveformsPath + "/" + fileName);
                else
                    m_writer.WriteAttributeString("LinkWaveform", m_globalWaveformsPath + "/" + m_options.MaterialsSubFolder + "/" + fileName);
            }

            // LinkWaveformPathName is the path below the waveform folder with forward slashes,
            // such as Sfx/boom.wav.
            if (m_options.MaterialsSubFolder == "")
                m_writer.WriteAttributeString("LinkWaveformPathName", fileName);
            else
                m_writer.WriteAttributeString("LinkWaveformPathName", m_options.MaterialsSubFolder + "/" + fileName);

            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoCueSynthWaveform");


            m_writer.WriteEndElement(); // end sound wave element

            m_writer.WriteEndElement(); // end sound track element
        }

        /// <summary>
        /// Opens a cue element in m_writer and writes its attributes, with index as the CueID; the
        /// caller writes the tracks and closes the element.
        /// </summary>
        private void CreateCueStart(string fileName, int index)
        { 
            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", Path.GetFileNameWithoutExtension(fileName));


            // With a bus map, seven extended sends BusSendEx1 to BusSendEx7 are written at 0,
            // named BUS1 to BUS7 and enabled. Without a bus map, the plain sends BusSend1 to
            // BusSend7 are written at 0.
            if (!string.IsNullOrWhiteSpace(m_options.CueBusMap))
            {
                m_writer.WriteAttributeString("BusMap", "/CriAtomCraftV2Root/GlobalSettings/BusMap/BusMapforCue/" + m_options.CueBusMap);

                for (int i = 1; i <= 7; i++)
                {
                    m_writer.WriteAttributeString("BusSendEx" + i, "0");
                }

                for (int i = 1; i <= 7; i++)
                {
                    m_writer.WriteAttributeString("BusSendExName" + i, "BUS" + i);
                }

                for (int i = 1; i <= 7; i++)
                {
                    m_writer.WriteAttributeString("BusSendExUseFlag" + i, "True");
                }
            }
            else
            {
                for (int i = 1; i <= 7; i++)
                {
                    m_writer.WriteAttributeString("BusSend" + i, "0");
                }
            }

            // The category is written only when the global settings know it. Its path uses the
            // dictionary's value for the category as the middle segment, so Categories[Music] =
            // Group0 gives .../Categories/Group0/Music. An unknown category is dropped without an
            // error.
            if (!string.IsNullOrWhiteSpace(m_options.CueCategory))
            {
                if (m_globalSettings.Categories.Keys.Contains(m_options.CueCategory))
                {
                    m_writer.WriteAttributeString("Category0", "/CriAtomCraftV2Root/GlobalSettings/Categories/" + m_globalSettings.Categories[m_options.CueCategory] + "/" + m_options.CueCategory);
                }

            }


            if (!string.IsNullOrWhiteSpace(m_options.Comments.CueComment))
                m_writer.WriteAttributeString("Comment", m_options.Comments.CueComment);
            m_writer.WriteAttributeString("CueID", index.ToString());
            m_writer.WriteAttributeString("SynthType", m_options.TypeOfCue.ToString());
            // SilentMode is omitted for Normal voice behaviour; otherwise the enum name is
            // written.
            if (m_options.CueVoiceBehaviour != ADX2Options.VoiceBehaviour.Normal)
                m_writer.WriteAttributeString("SilentMode", m_options.CueVoiceBehaviour.ToString());
            m_writer.WriteAttributeString("DisplayUnit", "Frame5994");
            m_writer.WriteAttributeString("Volume", m_options.CueVolume.ToString("N2", System.Globalization.CultureInfo.InvariantCulture));
            m_writer.WriteAttributeString("VolumeRnd", m_options.CueVolumeRandomRange.ToString("N2", System.Globalization.CultureInfo.InvariantCulture));
            m_writer.WriteAttributeString("Pitch", m_options.CuePitch.ToString());
            m_writer.WriteAttributeString("PitchRnd", m_options.CuePitchRandomRange.ToString());
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoCueSynthCue");
        }


        /// <summary>
        /// Writes the cue sheet into the CueSheetFolder element open in m_writer, wrapped in the
        /// optional cue sheet subfolder and holding the optional cue folder. A materials-only
        /// export succeeds without writing anything, and a cancellation fails before anything is
        /// written.
        /// </summary>
        private bool CreateCueSheet(out string errorText)
        {
            if (m_options.Organization == ADX2Options.CueOrganization.MaterialsOnly)
            {
                errorText = "";
                return true;
            }

            AudioExporter.OnNewPerformedTask("Writing the cue sheet...");

            if (AudioExporter.Cancelled == true)
            {
                errorText = "Export cancelled by the user.";
                return false;
            }

            if (m_options.CueSheetSubFolder != "")
            {
                m_writer.WriteStartElement("Orca");
                m_writer.WriteAttributeString("OrcaName", m_options.CueSheetSubFolder);
                m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoCueSheetSubFolder");
            }

            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", m_options.CueSheetName);
            if (!string.IsNullOrWhiteSpace(m_options.Comments.CueSheetComment))
                m_writer.WriteAttributeString("Comment", m_options.Comments.CueSheetComment); 
            // Each new cue sheet gets a fresh random OoUniqId.
            m_writer.WriteAttributeString("OoUniqId", Guid.NewGuid().ToString());
            m_writer.WriteAttributeString("CueSheetPaddingSize", "2048");
            m_writer.WriteAttributeString("Expand", "True");
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoCueSheet");


            // A new cue folder gets StartCueId 0 here, while InsertCues gives its new folders 100;
            // the cue IDs themselves come from CreateCues.
            if (m_options.CueSubFolder != "")
            {
                m_writer.WriteStartElement("Orca");
                m_writer.WriteAttributeString("OrcaName", m_options.CueSubFolder);
                m_writer.WriteAttributeString("StartCueId", "0");
                m_writer.WriteAttributeString("Expand", "True");
                m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoCueFolder");
            }

            // Cues are written only after all attributes of the sheet and folder, because the
            // writer cannot add attributes to an element once a child has started.
            CreateCues();

            if (m_options.CueSubFolder != "")
            {
                m_writer.WriteEndElement(); // end cue folder element
            }

            m_writer.WriteEndElement(); // end cue sheet element

            if (m_options.CueSheetSubFolder != "")
            {
                m_writer.WriteEndElement(); // end cue sheet subfolder element
            }

            errorText = "";
            return true;
        }

        /// <summary>
        /// Writes the cues of a new cue sheet from m_fileNames, which holds base names for
        /// dialogue.
        /// </summary>
        private void CreateCues()
        {
            string[] fileNames = null;
            
            if (m_bIsDialogue == true)
            {
                fileNames = m_fileNames;    // reference language
            }
            else
            {
                fileNames = m_fileNames;
            }

            // One cue per sample: the file at position i becomes a cue named after it without
            // extension, with CueID i and one track.
            if (m_options.Organization == ADX2Options.CueOrganization.OneCuePerSound)
            {
                for (int i = 0; i < fileNames.Length; i++)
                {
                    // Create cue element  
                    CreateCueStart(fileNames[i], i);

                    // Write track and wave information
                    CreateTrack(fileNames[i]);

                    m_writer.WriteEndElement(); // end cue element
                }
            }
            else if (m_options.Organization == ADX2Options.CueOrganization.OneCueForAllSounds)
            {
                // One cue for all samples: it is named after the first file, has CueID 0 and holds
                // one track per file in list order. An empty list makes fileNames[0] throw.
                CreateCueStart(fileNames[0], 0);

                for (int i = 0; i < fileNames.Length; i++)
                {
                    // Write track and wave information
                    CreateTrack(fileNames[i]);
                }

                m_writer.WriteEndElement(); // end cue element
            }
        }
        #endregion

        #region Work Unit Modification

        /// <summary>
        /// Adds the export's cues to an existing work unit file. It first asks ADX2Utils which of
        /// the cue sheet subfolder, cue sheet and cue folder already exist. It then loads the file,
        /// computes the next cue ID, reads the local-materials flag, finds or creates the target
        /// container, inserts the cues and saves. An exception after loading fails the update, and
        /// the file is not saved.
        /// </summary>
        private bool UpdateWorkUnit(string workUnitsFolder, out string errorText)
        {         
            m_workUnitFolder = workUnitsFolder + Path.DirectorySeparatorChar + m_options.WorkUnitName;
            string workUnitFile = m_workUnitFolder + Path.DirectorySeparatorChar + m_options.WorkUnitName + ".atmcunit";

            m_cueSheetFolders = new List<string>();
            m_bNewCueSheetFolder = true;
            if (m_options.CueSheetSubFolder != "")
            {
                m_cueSheetFolders = ADX2Utils.GetCueSheetFolders(m_options.WorkUnitName, m_options.ExportPath);
                if (m_cueSheetFolders.Contains(m_options.CueSheetSubFolder))
                {
                    m_bNewCueSheetFolder = false;
                }
            }

            m_cueSheetNames = new List<string>();
            m_bNewCueSheet = true;
            // Cue sheet names are looked up only where they can exist: at the top level of the cue
            // sheet folder, or in a subfolder that already exists. A cue sheet in a new subfolder
            // is new by definition.
            if (m_options.CueSheetSubFolder == "" || !m_bNewCueSheetFolder)
            {
                m_cueSheetNames = ADX2Utils.GetCueSheetNames(m_options.WorkUnitName, m_options.CueSheetSubFolder, m_options.ExportPath);
                if (m_cueSheetNames.Contains(m_options.CueSheetName))
                {
                    m_bNewCueSheet = false;
                }
            }

            m_cueFolders = new List<string>();
            m_bNewCueFolder = true;
            // Existing cue folders are likewise looked up only inside an existing cue sheet.
            if (m_options.CueSubFolder != "" && !m_bNewCueSheet)
            {
                m_cueFolders = ADX2Utils.GetCueFolders(m_options.WorkUnitName, m_options.CueSheetSubFolder, m_options.CueSheetName, m_options.ExportPath);
                if (m_cueFolders.Contains(m_options.CueSubFolder))
                {
                    m_bNewCueFolder = false;
                }
            }


            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(workUnitFile);

                // IDs are taken from every CueID attribute in the whole file, not only the target
                // sheet. Existing IDs 0, 5 and 3 give a first new ID of 6, and a file with no
                // CueID gives 1.
                m_firstCueID = 0;
                
                List<string> cueIDs = XmlUtils.RetrieveValuesForAttribute(ref xmlDoc, "CueID");
                foreach (string strID in cueIDs)
                {
                    // Convert.ToUInt32 throws on a non-numeric CueID. The catch below then
                    // fails the export and the file is left unsaved.
                    uint id = Convert.ToUInt32(strID);
                    if (id > m_firstCueID)
                        m_firstCueID = id;
                }
                m_firstCueID++;

                // The work unit element's UsedMaterialFlag, written by CreateNewWorkUnit as True
                // or False, marks local materials. InsertTrack and InsertWaveforms read the
                // result.
                XmlNodeList materialNodes = xmlDoc.SelectNodes("/OrcaTrees/OrcaTree/Orca[@UsedMaterialFlag='True']");
                m_bWorkUnitUseLocalMaterials = (materialNodes.Count != 0);

                // cueSheetsNode starts at the CueSheetFolder and moves to the target subfolder
                // when one is requested, so the steps below work on whichever container holds the
                // sheet.
                XmlNode cueSheetsNode = xmlDoc.SelectSingleNode("/OrcaTrees/OrcaTree/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoCueSheetFolder']");
                if (m_options.CueSheetSubFolder != "")
                {
                    if (m_bNewCueSheetFolder)
                    {
                        XmlElement subFolderNode = xmlDoc.CreateElement("Orca");
                        subFolderNode.SetAttribute("OrcaName", m_options.CueSheetSubFolder);
                        subFolderNode.SetAttribute("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoCueSheetSubFolder");

                        cueSheetsNode = cueSheetsNode.AppendChild(subFolderNode);
                    }
                    else
                    {
                        XmlNodeList subFolderNodes = cueSheetsNode.SelectNodes("Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoCueSheetSubFolder']");
                        foreach (XmlNode subFolderNode in subFolderNodes)
                        {
                            if (subFolderNode.Attributes["OrcaName"].Value == m_options.CueSheetSubFolder)
                            {
                                cueSheetsNode = subFolderNode;
                                break;
                            }
                        }
                    }
                }

                if (m_bNewCueSheet == true)
                {
                    // The new sheet becomes the container's first child. With an empty container,
                    // FirstChild is null and InsertBefore appends the sheet.
                    InsertCueSheet(ref xmlDoc, cueSheetsNode, cueSheetsNode.FirstChild);
                }
                else
                {
                    // If several sheets share the requested name, each of them receives the cues.
                    XmlNodeList cueSheetNodesInWorkUnit = cueSheetsNode.SelectNodes("Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoCueSheet']");
                    foreach (XmlNode cueSheetNodeInWorkUnit in cueSheetNodesInWorkUnit)
                    {
                        if (cueSheetNodeInWorkUnit.Attributes["OrcaName"].Value == m_options.CueSheetName)
                        {
                            XmlElement cueSheetElement = (XmlElement)cueSheetNodeInWorkUnit;
                            InsertCues(ref xmlDoc, cueSheetElement);
                        }
                    }
                }                

                xmlDoc.Save(workUnitFile);
            }
            catch
            {
                errorText = "Unable to update the work unit '" + workUnitFile + "'.";
                return false;
            }
            errorText = "";
            return true;
        }


        /// <summary>
        /// Builds a new cue sheet element, fills it with cues through InsertCues and only then
        /// inserts it into parentNode before beforeNode.
        /// </summary>
        private void InsertCueSheet(ref XmlDocument xmlDoc, XmlNode parentNode, XmlNode beforeNode)
        {
            XmlElement cueSheetNode = xmlDoc.CreateElement("Orca");
            cueSheetNode.SetAttribute("OrcaName", m_options.CueSheetName);
            cueSheetNode.SetAttribute("OoUniqId", Guid.NewGuid().ToString());
            if (!string.IsNullOrWhiteSpace(m_options.Comments.CueSheetComment))
            {
                cueSheetNode.SetAttribute("Comment", m_options.Comments.CueSheetComment);
            }
            cueSheetNode.SetAttribute("CueSheetPaddingSize", "2048");
            cueSheetNode.SetAttribute("Expand", "True");
            cueSheetNode.SetAttribute("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoCueSheet");

            InsertCues(ref xmlDoc, cueSheetNode);            

            parentNode.InsertBefore(cueSheetNode, beforeNode);
        }

        /// <summary>
        /// Adds the cues to parentNode, or to the cue folder inside it when a cue subfolder is
        /// requested, numbering them from m_firstCueID. Each cue is built detached and filled with
        /// its tracks. Any child with the same name is then removed, and the cue is appended at the
        /// end.
        /// </summary>
        private void InsertCues(ref XmlDocument xmlDoc, XmlElement parentNode)
        {
            if (m_options.CueSubFolder != "")
            {
                // A new folder is appended and becomes the parent. Otherwise the first existing
                // folder with a matching name is used, and if none matches, the cues go into the
                // sheet itself.
                if (m_bNewCueFolder)
                {
                    XmlElement cueFolderNode = xmlDoc.CreateElement("Orca");
                    cueFolderNode.SetAttribute("OrcaName", m_options.CueSubFolder);
                    cueFolderNode.SetAttribute("StartCueId", "100");
                    cueFolderNode.SetAttribute("Expand", "False");
                    cueFolderNode.SetAttribute("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoCueFolder");
                    parentNode = (XmlElement)parentNode.AppendChild(cueFolderNode);
                }
                else
                {
                    XmlNodeList cueFolderNodes = parentNode.SelectNodes("Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoCueFolder']");
                    foreach (XmlNode cueFolderNode in cueFolderNodes)
                    {
                        if (GetOrcaName(cueFolderNode.OuterXml) == m_options.CueSubFolder)
                        {
                            parentNode = (XmlElement)cueFolderNode;
                            break;
                        }
                    }

                }
            }

            if (m_options.Organization == ADX2Options.CueOrganization.OneCuePerSound)
            {
                // With m_firstCueID 42 and three files, the cues get IDs 42, 43 and 44.
                for (int i = 0; i < m_fileNames.Length; i++)
                {
                    // Create cue element                    
                    XmlElement cue = InsertCue(ref xmlDoc, ref parentNode, m_fileNames[i], (uint)(m_firstCueID + i));

                    // Write track and wave information
                    InsertTrack(ref xmlDoc, ref cue, m_fileNames[i]);
                    
                    RemoveCueWithSameName(ref cue, ref parentNode);
                    parentNode.AppendChild(cue);
                }
            }
            else if (m_options.Organization == ADX2Options.CueOrganization.OneCueForAllSounds)
            {
                // A single cue named after the first file takes m_firstCueID and holds one track
                // per file.
                XmlElement cue = InsertCue(ref xmlDoc, ref parentNode, m_fileNames[0], m_firstCueID);

                for (int i = 0; i < m_fileNames.Length; i++)
                {
                    // Write track and wave information
                    InsertTrack(ref xmlDoc, ref cue, m_fileNames[i]);
                }

                RemoveCueWithSameName(ref cue, ref parentNode);
                parentNode.AppendChild(cue);
            }
        }

        /// <summary>
        /// Removes the first child of parentNode whose OrcaName equals the cue's and returns
        /// whether one was found. It returns right after the removal, so the child list is not
        /// walked after it changes.
        /// </summary>
        private bool RemoveCueWithSameName(ref XmlElement cue, ref XmlElement parentNode)
        {
            string cueName = cue.Attributes["OrcaName"].Value;

            foreach (XmlNode cueInProject in parentNode.ChildNodes)
            {
                if (cueInProject.Attributes["OrcaName"].Value == cueName)
                {
                    parentNode.RemoveChild(cueInProject);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first quoted attribute value of each node that matches xmlPath under
        /// parentNode. That value is the OrcaName for elements whose OrcaName comes first, as in
        /// every element this class writes.
        /// </summary>
        private List<string> GetOrcaNamesInNode(ref XmlElement parentNode, string xmlPath)
        {
            XmlNodeList orcaNodes = parentNode.SelectNodes(xmlPath);
            List<string> orcaNames = new List<string>();
            if (orcaNodes.Count != 0)
            {
                foreach (XmlNode node in orcaNodes)
                {
                    orcaNames.Add(GetOrcaName(node.OuterXml));
                }
            }
            return orcaNames;
        }

        /// <summary>
        /// Appends _2, _3 and so on until the name is free. With Hit and Hit_2 taken, Hit gives
        /// Hit_3; a free name is returned unchanged.
        /// </summary>
        private string EnsureUniqueName(List<string> names, string name)
        {
            string uniqueName = name;
            uint nameIndex = 2;
            while (names.Contains(uniqueName))
            {
                uniqueName = name + "_" + nameIndex.ToString();
                nameIndex++;
            }
            return uniqueName;
        }

        /// <summary>
        /// Builds a detached cue element with the same attributes CreateCueStart writes. It is
        /// named after the file without extension, made unique against the children of parentNode
        /// whose OrcaType is AcOoCueSynth; the caller adds tracks and attaches it.
        /// </summary>
        private XmlElement InsertCue(ref XmlDocument xmlDoc, ref XmlElement parentNode, string fileName, uint index)
        {
            List<string> cueNamesInProject = GetOrcaNamesInNode(ref parentNode, "Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoCueSynth']");

            // make name unique if it already exists
            fileName = EnsureUniqueName(cueNamesInProject, Path.GetFileNameWithoutExtension(fileName));

            XmlElement cue = xmlDoc.CreateElement("Orca");
            cue.SetAttribute("OrcaName", fileName);

            if (!string.IsNullOrWhiteSpace(m_options.CueBusMap))
            {
                cue.SetAttribute("BusMap", "/CriAtomCraftV2Root/GlobalSettings/BusMap/BusMapforCue/" + m_options.CueBusMap);

                for (int i = 1; i <= 7; i++)
                {
                    cue.SetAttribute("BusSendEx" + i, "0");
                }

                for (int i = 1; i <= 7; i++)
                {
                    cue.SetAttribute("BusSendExName" + i, "BUS" + i);
                }

                for (int i = 1; i <= 7; i++)
                {
                    cue.SetAttribute("BusSendExUseFlag" + i, "True");
                }
            }
            else
            {
                for (int i = 1; i <= 7; i++)
                {
                    cue.SetAttribute("BusSend" + i, "0");
                }
            }

            if (!string.IsNullOrWhiteSpace(m_options.CueCategory))
            {
                if (m_globalSettings.Categories.Keys.Contains(m_options.CueCategory))
                {
                    cue.SetAttribute("Category0", "/CriAtomCraftV2Root/GlobalSettings/Categories/" + m_globalSettings.Categories[m_options.CueCategory] + "/" + m_options.CueCategory);
                }

            }
            
            if (!string.IsNullOrWhiteSpace(m_options.Comments.CueComment))
            {
                cue.SetAttribute("Comment", m_options.Comments.CueComment);
            }
            // index is the CueID that InsertCues computed from m_firstCueID.
            cue.SetAttribute("CueID", index.ToString());
            cue.SetAttribute("SynthType", m_options.TypeOfCue.ToString());
            if (m_options.CueVoiceBehaviour != ADX2Options.VoiceBehaviour.Normal)
                cue.SetAttribute("SilentMode", m_options.CueVoiceBehaviour.ToString());            
            cue.SetAttribute("DisplayUnit", "Frame5994");
            cue.SetAttribute("Volume", m_options.CueVolume.ToString("N2", System.Globalization.CultureInfo.InvariantCulture));
            cue.SetAttribute("VolumeRnd", m_options.CueVolumeRandomRange.ToString("N2", System.Globalization.CultureInfo.InvariantCulture));
            cue.SetAttribute("Pitch", m_options.CuePitch.ToString());            
            cue.SetAttribute("PitchRnd", m_options.CuePitchRandomRange.ToString());            
            cue.SetAttribute("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoCueSynthCue");

            return cue;
        }

        /// <summary>
        /// Builds a track with one waveform link for the sample and appends it to cue, for an
        /// existing work unit. The dialogue naming rule and the path forms match CreateTrack. The
        /// local or global choice reads m_bWorkUnitUseLocalMaterials, which UpdateWorkUnit set from
        /// the work unit file.
        /// </summary>
        private void InsertTrack(ref XmlDocument xmlDoc, ref XmlElement cue, string fileName)
        {            
            XmlElement track = xmlDoc.CreateElement("Orca");
            track.SetAttribute("OrcaName", "Track");
            
            if (!string.IsNullOrWhiteSpace(m_options.Comments.TrackComment))
            {
                track.SetAttribute("Comment", m_options.Comments.TrackComment);
            }

            track.SetAttribute("SynthType", "Track");
            track.SetAttribute("ObjectColor", "200, 30, 100, 180");
            track.SetAttribute("Volume", m_options.TrackVolume.ToString("N2", System.Globalization.CultureInfo.InvariantCulture));
            track.SetAttribute("VolumeRnd", m_options.TrackVolumeRandomRange.ToString("N2", System.Globalization.CultureInfo.InvariantCulture));
            track.SetAttribute("Pan3dSendCenter", "0");
            track.SetAttribute("Pan3dSendLFE", "0");
            track.SetAttribute("Pitch", m_options.TrackPitch.ToString());            
            track.SetAttribute("PitchRnd", m_options.TrackPitchRandomRange.ToString());            
            track.SetAttribute("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoCueSynthTrack");

            XmlElement soundWave = xmlDoc.CreateElement("Orca");
            soundWave.SetAttribute("OrcaName", Path.GetFileName(fileName));
            soundWave.SetAttribute("SynthType", "Waveform");

            if (m_bIsDialogue == true)
            {
                LanguageSetting language = m_options.LanguageSettings[0];

                if (string.IsNullOrWhiteSpace(language.Suffix) == false)
                    fileName += language.Suffix;
                if (string.IsNullOrWhiteSpace(language.Prefix) == false)
                    fileName = language.Prefix + fileName;

                fileName += ".wav";

                if (string.IsNullOrWhiteSpace(language.ReplaceFolder) == false)
                    fileName = language.ReplaceFolder + "/" + fileName;
            }
            else
                fileName = Path.GetFileName(fileName);

            if (m_bWorkUnitUseLocalMaterials == true)
            {
                if (m_options.MaterialsSubFolder == "")
                    soundWave.SetAttribute("LinkWaveform", "/CriAtomCraftV2Root/" + m_workUnitsFolderName + "/" + m_options.WorkUnitName + "_MaterialInfo/MaterialRootFolder/" + fileName);
                else
                    soundWave.SetAttribute("LinkWaveform", "/CriAtomCraftV2Root/" + m_workUnitsFolderName + "/" + m_options.WorkUnitName + "_MaterialInfo/MaterialRootFolder/" + m_options.MaterialsSubFolder + "/" + fileName);
            }
            else
            {
                if (m_options.MaterialsSubFolder == "")
                    soundWave.SetAttribute("LinkWaveform", m_globalWaveformsPath + "/" + fileName);
                else
                    soundWave.SetAttribute("LinkWaveform", m_globalWaveformsPath + "/" + m_options.MaterialsSubFolder + "/" + fileName);
            }

            if (m_options.MaterialsSubFolder == "")
                soundWave.SetAttribute("LinkWaveformPathName", fileName);
            else
                soundWave.SetAttribute("LinkWaveformPathName", m_options.MaterialsSubFolder + "/" + fileName);

            soundWave.SetAttribute("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoCueSynthWaveform");
            track.AppendChild(soundWave);
            cue.AppendChild(track);
        }

        #endregion

        ////////////////////// Dialogue //////////////////////

        private bool ExportDialogueToADX2(Dictionary<string, List<string>> files, Dictionary<string, List<FileExtraData>> filesExtraData, out string errorText)
        {
            // Dialogue export for projects from Version_2 on. It follows ExportToADX2 with two
            // additions. The options' language settings are merged into the project's global
            // settings before any work unit step. m_fileNames is reduced to base names before
            // anything is written, because cue names, track links and every language's material
            // names are built from it.
            if (m_options.Version == null)
            {
                m_options.Version = ADX2Utils.GetProjectVersion(m_options.ExportPath);
            }

            m_versionInfo = "Ver." + m_options.Version;

            // m_bIsDialogue makes CreateTrack and InsertTrack build waveform names from the
            // language settings.
            m_bIsDialogue = true;
            m_files = files;
            m_filesExtraData = filesExtraData;
            m_fileNames = files.Values.FirstOrDefault().ToArray();

            // Get work unit folder
            string workUnitsFolder = GetWorkUnitsFolder();
            
            // Get global settings
            m_globalSettings = ADX2Utils.GetGlobalSettings(m_options.ExportPath);
            if (m_globalSettings == null)
            {
                errorText = "Could not read the global settings.";
                return false;
            }

            // Add the missing language settings to the project
            if (UpdateLanguageSettings(out errorText) == false)
                return false;

            // Verify if new work unit 
            bool bNewWorkUnit = Array.IndexOf(ADX2Utils.GetWorkUnitNames(m_options.ExportPath), m_options.WorkUnitName) == -1;

            // Get path for global waveforms
            if (GetGlobalWaveformsPath(bNewWorkUnit, out errorText) == false)
                return false;

            // The first list in the dictionary's enumeration order supplies the base names. Each
            // entry loses its folder and extension, so C:\Rec\EN_hello_en.wav becomes EN_hello_en.
            m_fileNames = files.Values.FirstOrDefault().ToArray();

            // Get the names of the audio sample file renamed without language suffix and prefix
            for (uint i = 0; i < m_fileNames.Length; i++)
                m_fileNames[i] = Path.GetFileNameWithoutExtension(m_fileNames[i]);

            // Get reference language prefix and suffix
            string reprefix = m_options.LanguageSettings[0].Prefix;
            // The reference language is the options' LanguageSettings[0]; its prefix and suffix
            // are removed from the base names below.
            string resuffix = m_options.LanguageSettings[0].Suffix;

            // Test if all file names have prefix and suffix checked
            bool preChk = DoAllFileNamesHavePrefix(m_fileNames, reprefix);
            // Stripping is all or nothing: the prefix is removed only when every name starts with
            // it, and the suffix only when every name ends with it.
            bool sufChk = DoAllFileNamesHaveSuffix(m_fileNames, resuffix);

            // Remove the prefix and suffix in the file name if tests ok
            for (uint i = 0; i < m_fileNames.Length; i++)
            {
                // With prefix EN_ and suffix _en, EN_hello_en becomes hello_en and then hello. A
                // blank prefix or suffix is skipped.
                if (!string.IsNullOrWhiteSpace(reprefix) && preChk)
                    m_fileNames[i] = m_fileNames[i].Remove(0, reprefix.Length);
                if (!string.IsNullOrWhiteSpace(resuffix) && sufChk)
                    m_fileNames[i] = m_fileNames[i].Remove((m_fileNames[i].Length - resuffix.Length));
            }

            // Respect to the settings, let's build the material info file and get the path of the material folder for each language
            string materialInfoFile = "";
            string materialsFolder = "";

            // From here on the flow mirrors ExportToADX2, but uses the dialogue material writers,
            // which copy and name each language's files from m_files.
            if (bNewWorkUnit == true)
            {
                // Create new work unit and add to project
                if (CreateNewWorkUnit(workUnitsFolder, out errorText) == false)
                    return false;

                if (m_options.LocalMaterials == true)
                {
                    // Create Material.info
                    if (CreateDialogueLocalMaterialInfoFile(workUnitsFolder, out errorText) == false)
                        return false;
                }
                else
                {
                    // Create paths to materials folder and material.info file
                    materialInfoFile = Path.ChangeExtension(m_options.ExportPath, ".materialinfo");
                    materialsFolder = Path.GetDirectoryName(m_options.ExportPath) + Path.DirectorySeparatorChar + "Materials";
                    if (m_options.MaterialsSubFolder != "")
                        materialsFolder += Path.DirectorySeparatorChar + m_options.MaterialsSubFolder;

                    if (UpdateDialogueMaterialInfoFile(materialInfoFile, materialsFolder, out errorText) == false)
                        return false;
                }
            }
            else
            {
                // Modify the existing work unit
                if (m_options.Organization == ADX2Options.CueOrganization.MaterialsOnly)
                    m_bWorkUnitUseLocalMaterials = ADX2Utils.AreWorkUnitMaterialsLocal(m_options.WorkUnitName, m_options.ExportPath);
                else if (UpdateWorkUnit(workUnitsFolder, out errorText) == false)
                    return false;

                // if materials are local, use the work unit's material info file and folder
                if (m_bWorkUnitUseLocalMaterials == true)
                {
                    // As in ExportToADX2, local materials are found in the work unit's own folder.
                    m_workUnitFolder = workUnitsFolder + Path.DirectorySeparatorChar + m_options.WorkUnitName;
                    materialInfoFile = m_workUnitFolder + Path.DirectorySeparatorChar + m_options.WorkUnitName + ".materialinfo";
                    materialsFolder = m_workUnitFolder + Path.DirectorySeparatorChar + "Materials";
                }
                else
                {
                    // if materials non-local then fill in project-wide defaults
                    materialInfoFile = Path.ChangeExtension(m_options.ExportPath, ".materialinfo");
                    materialsFolder = Path.GetDirectoryName(m_options.ExportPath) + Path.DirectorySeparatorChar + "Materials";
                }
                if (m_options.MaterialsSubFolder != "")
                    materialsFolder += Path.DirectorySeparatorChar + m_options.MaterialsSubFolder;

                // make sure that the materials are updated with the new dialogue
                if (UpdateDialogueMaterialInfoFile(materialInfoFile, materialsFolder, out errorText) == false)
                    return false;
            }

            errorText = "Dialogue export successful.";
            return true;
        }

        /// <summary>
        /// True when every name starts with prefix. An empty prefix matches every name, and an
        /// empty list gives true.
        /// </summary>
        private bool DoAllFileNamesHavePrefix(string[] fileNames, string prefix)
        {
           return fileNames.Where(fileName => fileName.StartsWith(prefix)).ToArray().Length == fileNames.Length;
        }

        /// <summary>
        /// True when every name ends with suffix. An empty suffix matches every name, and an empty
        /// list gives true.
        /// </summary>
        private bool DoAllFileNamesHaveSuffix(string[] fileNames, string suffix)
        {
            return fileNames.Where(fileName => fileName.EndsWith(suffix)).ToArray().Length == fileNames.Length;
        }

        /// <summary>
        /// Makes the project's global settings file hold every language in the options. A language
        /// already there must have the same Prefix, Suffix and ReplaceFolderName; a missing
        /// attribute counts as equal only to an empty option value, and any difference fails the
        /// export. Missing languages are appended to the language settings folder and added to
        /// m_globalSettings.LanguageSettings, where GetLanguageSetting finds them later. The file
        /// is saved here, before any work unit or material step, so the added languages stay even
        /// if a later step fails.
        /// </summary>
        private bool UpdateLanguageSettings(out string errorText)
        {
            errorText = "";

            // Find file
            string globalSettingsFile = Path.ChangeExtension(m_options.ExportPath, ".atmcglobal");

            if (File.Exists(globalSettingsFile) == false)
            {
                errorText = "Could not find the global settings file: " + globalSettingsFile;
                return false;
            }

            // Get the global settings
            m_newLanguageSettings = new List<LanguageSetting>();
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;

            try
            {
                xmlDoc.Load(globalSettingsFile);
                // Only the first language settings folder is used. If there is none, the [0] index
                // throws and the catch fails this step.
                XmlNodeList languageFolderNodes = xmlDoc.SelectNodes("/OrcaTrees/OrcaTree/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoLanguageSettingFolder']");

                foreach (LanguageSetting language in m_options.LanguageSettings)
                {
                    bool exists = false;

                    // Test if language already present, and if it is check if its setttings are the same
                    for (int i = 0; i < languageFolderNodes[0].ChildNodes.Count; i++)
                    {
                        XmlNode node = languageFolderNodes[0].ChildNodes[i];
                        // Languages are matched by OrcaName against the options' Language name.
                        if (node.Attributes["OrcaName"].Value == language.Language)
                        {
                            // check settings
                            if ((node.Attributes["Prefix"] == null && language.Prefix != "") ||
                                (node.Attributes["Prefix"] != null && node.Attributes["Prefix"].Value != language.Prefix) ||
                                (node.Attributes["Suffix"] == null && language.Suffix != "") ||
                                (node.Attributes["Suffix"] != null && node.Attributes["Suffix"].Value != language.Suffix) ||
                                (node.Attributes["ReplaceFolderName"] == null && language.ReplaceFolder != "") ||
                                (node.Attributes["ReplaceFolderName"] != null && node.Attributes["ReplaceFolderName"].Value != language.ReplaceFolder))
                            {
                                errorText = "Language '" + language.Language + "' has different settings in the project and in the options.";
                                return false;
                            }

                            exists = true;

                            break;
                        }
                    }

                    // A new language node also gets OutputFolderName and ReplaceLanguage, which
                    // the comparison above does not check.
                    if (!exists)
                    {
                        XmlElement languageNode = xmlDoc.CreateElement("Orca");
                        languageNode.SetAttribute("OrcaName", language.Language);
                        languageNode.SetAttribute("OutputFolderName", language.OutputFolder);
                        languageNode.SetAttribute("ReplaceFolderName", language.ReplaceFolder);
                        languageNode.SetAttribute("ReplaceLanguage", language.ReplaceLanguage);
                        languageNode.SetAttribute("Prefix", language.Prefix);
                        languageNode.SetAttribute("Suffix", language.Suffix);
                        languageNode.SetAttribute("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoLanguageSetting");
                        languageFolderNodes[0].AppendChild(languageNode);

                        // This language setting didn't exist in the project, it must be remembered
                        m_globalSettings.LanguageSettings.Add(language);
                        m_newLanguageSettings.Add(language);
                    }
                }

                xmlDoc.Save(globalSettingsFile);
            }
            catch
            {
                errorText = "Could not update the language settings.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds a language in m_globalSettings by name, or returns null when it is absent. The
        /// dialogue writers call it for each key of m_files. ExportDialogue has already checked
        /// that each key has an options entry, and UpdateLanguageSettings has added the ones the
        /// project lacked.
        /// </summary>
        private LanguageSetting GetLanguageSetting(string language)
        {
            foreach (LanguageSetting setting in m_globalSettings.LanguageSettings)
            {
                if (setting.Language == language)
                    return setting;
            }
            return null;
        }

        /// <summary>
        /// Copies every language's files into materialsFolder under names built from the shared
        /// base names, so the same line has the same stem in each language. Entry i of a language
        /// takes base name m_fileNames[i], then its suffix, prefix and the source extension, and
        /// goes into a ReplaceFolder subfolder when the language has one. Base hello, prefix fr_,
        /// ReplaceFolder fr and source x.wav give fr\fr_hello.wav on Windows.
        /// </summary>
        private bool CopyDialogueAudioFilesToMaterialsFolder(string materialsFolder, Dictionary<string, List<string>> files, out string errorText)
        {
            AudioExporter.OnNewPerformedTask("Copying the samples into the project...");
            int count = 0;
            // The progress total assumes every language's list is as long as the first one's.
            // Three languages of ten entries give 30, and the tenth of those entries reports 10 ×
            // 95 / 30 ≈ 31.7 percent.
            uint fileCount = (uint)(files.Keys.Count * files[files.Keys.FirstOrDefault()].Count);

            foreach (string language in files.Keys)
            {
                LanguageSetting setting = GetLanguageSetting(language);
                int fileIndex = 0;

                foreach (string fileName in files[language])
                {
                    if (!string.IsNullOrWhiteSpace(fileName))   // if empty means there is no translation in this language
                    {
                        string destName = m_fileNames[fileIndex];
                        destName = Path.GetFileNameWithoutExtension(destName);

                        if (!string.IsNullOrWhiteSpace(setting.Suffix))
                        {
                            destName += setting.Suffix;
                        }
                        if (!string.IsNullOrWhiteSpace(setting.Prefix))
                        {
                            destName = setting.Prefix + destName;
                        }
                        destName += Path.GetExtension(fileName);

                        // The language subfolder is created on first use, and an existing one is
                        // reused.
                        if (setting.ReplaceFolder != "")
                        {
                            destName = setting.ReplaceFolder + Path.DirectorySeparatorChar + destName;
                            string subFolder = materialsFolder + Path.DirectorySeparatorChar + setting.ReplaceFolder;
                            if (!Directory.Exists(subFolder))
                            {
                                try
                                {
                                    Directory.CreateDirectory(subFolder);
                                }
                                catch
                                {
                                    errorText = "Unable to create subfolder: " + subFolder + Environment.NewLine + "Please make sure you have access rights.";
                                    return false;
                                }
                            }
                        }

                        string copyFile = materialsFolder + Path.DirectorySeparatorChar + destName;

                        try
                        {
                            File.Copy(fileName, copyFile, true);
                        }
                        catch
                        {
                            errorText = "Unable to copy file from: " + fileName + Environment.NewLine + "to: " + copyFile;
                            return false;
                        }
                    }

                    // Empty entries still count, so progress and fileIndex stay aligned with the
                    // base names.
                    count++;
                    fileIndex++;

                    AudioExporter.OnNewCompletionPercentage((count * 95.0f) / fileCount);

                    if (AudioExporter.Cancelled == true)
                    {
                        errorText = "Export cancelled by the user.";
                        return false;
                    }
                }
            }

            errorText = "";
            return true;
        }
        

        /// <summary>
        /// Dialogue counterpart of CreateLocalMaterialInfoFile. After copying every language's
        /// files, it writes one waveform entry for each non-empty, readable entry. Each entry goes
        /// under its language's ReplaceFolder element when one is set and carries the name its copy
        /// was given.
        /// </summary>
        private bool CreateDialogueLocalMaterialInfoFile(string workUnitsFolder, out string errorText)
        {
            string basicFolder = workUnitsFolder + Path.DirectorySeparatorChar + m_options.WorkUnitName + Path.DirectorySeparatorChar;
            string materialsFolder = basicFolder + "Materials";

            if (m_options.MaterialsSubFolder != "")
                materialsFolder += Path.DirectorySeparatorChar + m_options.MaterialsSubFolder;

            try
            {
                Directory.CreateDirectory(materialsFolder);
            }
            catch
            {
                errorText = "Could not create the materials folder: " + materialsFolder + Environment.NewLine + " Make sure you have access rights and that no materials folder already exists.";
                return false;
            }

            if (CopyDialogueAudioFilesToMaterialsFolder(materialsFolder, m_files, out errorText) == false)
                return false;

            string materialInfoFile = basicFolder + m_options.WorkUnitName + ".materialinfo";

            try
            {
                m_writer = new XmlTextWriter(materialInfoFile, Encoding.UTF8);
            }
            catch
            {
                errorText = "Unable to write the file: \n" + materialInfoFile + "\nMake sure that the file is not read-only, and that you have access rights.";
                return false;
            }

            m_writer.Formatting = Formatting.Indented;
            m_writer.Indentation = 2;

            AudioExporter.OnNewPerformedTask("Writing the Materials file...");
            m_writer.WriteStartDocument();
            m_writer.WriteComment("Orca XML File Format");
            m_writer.WriteStartElement("OrcaTrees");
            m_writer.WriteAttributeString("OriginalFilePath", materialInfoFile);
            m_writer.WriteAttributeString("ObjectTypeExpression", "Full");
            m_writer.WriteAttributeString("BinaryEncodingType", "Base64");
            m_writer.WriteAttributeString("FileVersion", "3");
            m_writer.WriteAttributeString("FileRevision", "0");
            m_writer.WriteStartElement("OrcaTree");
            m_writer.WriteAttributeString("OrcaName", "(no name)");

            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", m_options.WorkUnitName + "_MaterialInfo");
            // This writer sets FormatVersion Ver.1.01.01 without a version check.
            m_writer.WriteAttributeString("FormatVersion", "Ver.1.01.01");
            m_writer.WriteAttributeString("VersionInfo", m_versionInfo);
            m_writer.WriteAttributeString("MaterialInfoPath", "");
            m_writer.WriteAttributeString("MaterialRootPath", "Materials");
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoMaterialInfoFile");

            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", "MaterialRootFolder");
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoWaveformFolder");

            if (m_options.MaterialsSubFolder != "")
            {
                m_writer.WriteStartElement("Orca");
                m_writer.WriteAttributeString("OrcaName", m_options.MaterialsSubFolder);
                m_writer.WriteAttributeString("Expand", "True");
                m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoWaveformSubFolder");
            }

            // Languages are written in the order of m_files' keys. A language with a ReplaceFolder
            // gets its own waveform subfolder element, opened here and closed after its files.
            foreach (string language in m_files.Keys)
            {
                LanguageSetting setting = GetLanguageSetting(language);

                if (setting.ReplaceFolder != "")
                {
                    m_writer.WriteStartElement("Orca");
                    m_writer.WriteAttributeString("OrcaName", setting.ReplaceFolder);
                    m_writer.WriteAttributeString("Expand", "True");
                    m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoWaveformSubFolder");
                }

                int index = 0;

                foreach (string srcFileName in m_files[language])
                {
                    // index advances for every entry, skipped or not, so it keeps pointing at the
                    // same line in m_fileNames and m_filesExtraData.
                    if (srcFileName == "")
                    {
                        index++;
                        continue;
                    }

                    AudioFile audioFile = AudioUtils.GetAudioHeader(srcFileName);
                    if (audioFile != null)
                    {
                        m_writer.WriteStartElement("Orca");

                        // This repeats the name that CopyDialogueAudioFilesToMaterialsFolder gave
                        // the copy, without the folder part.
                        string fileName = m_fileNames[index];
                        fileName = Path.GetFileNameWithoutExtension(fileName);

                        if (!string.IsNullOrWhiteSpace(setting.Suffix))
                        {
                            fileName += setting.Suffix;
                        }
                        if (!string.IsNullOrWhiteSpace(setting.Prefix))
                        {
                            fileName = setting.Prefix + fileName;
                        }
                        fileName += Path.GetExtension(srcFileName);
                        m_writer.WriteAttributeString("OrcaName", fileName);

                        FileExtraData extraData = null;
                        if (m_filesExtraData.Keys.Contains(language))
                            extraData = m_filesExtraData[language][index];

                        string comments = "";
                        if (!string.IsNullOrWhiteSpace(m_options.Comments.MaterialComment))
                        {
                            comments = m_options.Comments.MaterialComment;
                        }
                        // With DialogueDataInComments set and extra data present, the comment
                        // becomes the character and line instead of MaterialComment. Ann and Hi
                        // give "Ann: Hi", Ann alone gives "Ann: ", and neither gives no comment.
                        if (m_options.DialogueDataInComments && extraData != null)
                        {
                            comments = "";
                            if (!string.IsNullOrWhiteSpace(extraData.ScriptLine))
                            {
                                comments = extraData.ScriptLine;
                            }
                            if (!string.IsNullOrWhiteSpace(extraData.Character))
                            {
                                comments = extraData.Character + ": " + comments;
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(comments))
                        {
                            m_writer.WriteAttributeString("Comment", comments);
                        }

                        m_writer.WriteAttributeString("SourceFileSize", new System.IO.FileInfo(srcFileName).Length.ToString());
                        m_writer.WriteAttributeString("Channels", audioFile.Channels.ToString());
                        m_writer.WriteAttributeString("SamplingRate", audioFile.SampleRate.ToString());
                        m_writer.WriteAttributeString("SampleFrames", audioFile.Frames.ToString());
                        m_writer.WriteAttributeString("ResamplingRate", audioFile.SampleRate.ToString());
                        m_writer.WriteAttributeString("ReloopEnd", audioFile.Frames.ToString());
                        m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoWaveform");

                        m_writer.WriteEndElement();

                        index++;
                    }
                    else
                    {
                        index++;
                    }
                }

                if (setting.ReplaceFolder != "")
                {
                    m_writer.WriteEndElement(); // end language setting element
                }
            }

            if (m_options.MaterialsSubFolder != "")
            {
                m_writer.WriteEndElement(); // end sub-folder element
            }

            m_writer.WriteEndElement(); // end folder element

            m_writer.WriteEndElement(); // end material info element

            m_writer.WriteEndElement(); // end orca tree element
            m_writer.WriteEndElement(); // end orca trees element
            m_writer.WriteComment("Copyright (c) CRI Middleware Co.,LTD.");
            m_writer.WriteComment("end of document");

            m_writer.WriteEndDocument();
            m_writer.Close();

            errorText = "";
            return true;
        }

        /// <summary>
        /// Dialogue counterpart of UpdateMaterialInfoFile, with the same folder checks, the same
        /// copy-first order and the same root or subfolder lookup; InsertDialogueWaveforms adds the
        /// entries.
        /// </summary>
        private bool UpdateDialogueMaterialInfoFile(string materialInfoFile, string materialsFolder, out string errorText)
        {
            if (m_options.MaterialsSubFolder != "")
            {
                try
                {
                    Directory.CreateDirectory(materialsFolder);
                }
                catch
                {
                    errorText = "Unable to create the global material subfolder.\nMake sure that the location of the project is correct and that you have access rights.";
                    return false;
                }
            }

            if (File.Exists(materialInfoFile) == false || Directory.Exists(materialsFolder) == false)
            {
                errorText = "Unable to find the global material info file or global materials folder.\nMake sure that the location of the project is correct and that you have access rights.";
                return false;
            }

            if (CopyDialogueAudioFilesToMaterialsFolder(materialsFolder, m_files, out errorText) == false)
                return false;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(materialInfoFile);
                XmlNodeList mRFolderNodes = xmlDoc.SelectNodes("/OrcaTrees/OrcaTree/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoWaveformFolder']");

                if (m_options.MaterialsSubFolder == "")
                {
                    m_materialRootName = mRFolderNodes[0].Attributes["OrcaName"].Value;
                    m_materialRootPath = "";
                    if (!InsertDialogueWaveforms(ref xmlDoc, mRFolderNodes[0], out errorText))
                        return false;
                }
                else
                {
                    XmlNodeList materialSubFolderNodes = xmlDoc.SelectNodes("/OrcaTrees/OrcaTree/Orca/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoWaveformSubFolder']");

                    List<string> materialSubFolderNames = new List<string>();
                    if (materialSubFolderNodes.Count != 0)
                    {
                        foreach (XmlNode materialSubFolderNode in materialSubFolderNodes)
                            materialSubFolderNames.Add(GetOrcaName(materialSubFolderNode.OuterXml));
                    }

                    if (materialSubFolderNames.Contains(m_options.MaterialsSubFolder))
                    {
                        m_materialRootPath = m_options.MaterialsSubFolder;
                        XmlNode materialSubFolderNode = materialSubFolderNodes[materialSubFolderNames.IndexOf(m_options.MaterialsSubFolder)];
                        if (!InsertDialogueWaveforms(ref xmlDoc, materialSubFolderNode, out errorText))
                            return false;
                    }
                    else
                    {
                        XmlElement materialSubFolderNode = xmlDoc.CreateElement("Orca");
                        materialSubFolderNode.SetAttribute("OrcaName", m_options.MaterialsSubFolder);
                        materialSubFolderNode.SetAttribute("Expand", "True");
                        materialSubFolderNode.SetAttribute("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoWaveformSubFolder");

                        XmlNode node = mRFolderNodes[0].AppendChild(materialSubFolderNode);
                        m_materialRootPath = m_options.MaterialsSubFolder;
                        if (!InsertDialogueWaveforms(ref xmlDoc, node, out errorText))
                            return false;
                    }

                }

                xmlDoc.Save(materialInfoFile);
            }
            catch
            {
                errorText = "Could not update material info file: " + materialInfoFile;
                return false;
            }

            errorText = "";
            return true;
        }


        /// <summary>
        /// Adds every language's waveform entries under parentNode. When a language has a
        /// ReplaceFolder, its entries go into that subfolder, found by name among parentNode's
        /// children or created. Unlike in InsertWaveforms, an entry whose name already exists in
        /// that folder is removed and written again with new size, format and comment.
        /// </summary>
        private bool InsertDialogueWaveforms(ref XmlDocument xmlDoc, XmlNode parentNode, out string errorText)
        {
            AudioExporter.OnNewPerformedTask("Writing the materials...");

            if (AudioExporter.Cancelled == true)
            {
                errorText = "Export cancelled by the m_user.";
                return false;
            }
                        
            // Remove elements that already exist in the project that we wish to update with dialogue
            foreach (string language in m_files.Keys)
            {
                // Case of translations to create in a separate folder named like the language suffix               
                XmlNode curParentNode = parentNode; // Reset destination to default

                LanguageSetting setting = GetLanguageSetting(language);

                if (setting.ReplaceFolder != "")
                {
                    bool exists = false;
                    foreach (XmlNode node in parentNode.ChildNodes)
                    {
                        if (node.Attributes["OrcaName"].Value == setting.ReplaceFolder)
                        {
                            curParentNode = node;
                            exists = true;
                            break;
                        }
                    }
                    if (!exists)
                    {
                        XmlElement languageFolderNode = xmlDoc.CreateElement("Orca");
                        languageFolderNode.SetAttribute("OrcaName", setting.ReplaceFolder);
                        languageFolderNode.SetAttribute("Expand", "True");
                        languageFolderNode.SetAttribute("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoWaveformSubFolder");

                        curParentNode = parentNode.AppendChild(languageFolderNode);
                    }
                }

                // Existing entries are collected from the folder this language writes into, keyed
                // by name, so replacement only touches that folder.
                XmlNodeList materialNodesInWorkUnit = curParentNode.SelectNodes("Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoWaveform']");

                // Build list of elements names in work unit
                Dictionary<string, XmlNode> materialNamesInWorkUnit = new Dictionary<string, XmlNode>();
                if (materialNodesInWorkUnit.Count != 0)
                {
                    foreach (XmlNode materialNodeInWorkUnit in materialNodesInWorkUnit)
                    {
                        // Two existing entries with the same name make Add throw; the catch in
                        // UpdateDialogueMaterialInfoFile then fails the update without saving.
                        materialNamesInWorkUnit.Add(GetOrcaName(materialNodeInWorkUnit.OuterXml), materialNodeInWorkUnit);
                    }
                }

                int index = 0;

                // Build list of corresponding dialogue elements names
                foreach (string fileName in m_files[language])
                {
                    // As in the local writer, index advances on every entry to stay aligned with
                    // m_fileNames.
                    if (fileName == "")
                    {
                        index++;
                        continue;
                    }

                    AudioFile audioFile = AudioUtils.GetAudioHeader(fileName);

                    if (audioFile != null)
                    {
                        // The name is built as in CopyDialogueAudioFilesToMaterialsFolder, without
                        // the folder part.
                        string name = m_fileNames[index];
                        name = Path.GetFileNameWithoutExtension(name);

                        if (!string.IsNullOrWhiteSpace(setting.Suffix))
                        {
                            name += setting.Suffix;
                        }
                        if (!string.IsNullOrWhiteSpace(setting.Prefix))
                        {
                            name = setting.Prefix + name;
                        }

                        name += Path.GetExtension(fileName);

                        // Remove elements with the same name
                        if (materialNamesInWorkUnit.Keys.Contains(name))
                        {
                            // The old node is removed and the new one appended at the end, so a
                            // replaced entry moves to the bottom of its folder.
                            curParentNode.RemoveChild(materialNamesInWorkUnit[name]);
                        }

                        // Add new material element to that parent node in the form
                        XmlElement materialNode = xmlDoc.CreateElement("Orca");
                        materialNode.SetAttribute("OrcaName", name);

                        FileExtraData extraData = null;
                        if (m_filesExtraData.Keys.Contains(language))
                            extraData = m_filesExtraData[language][index];

                        string comments = "";
                        if (!string.IsNullOrWhiteSpace(m_options.Comments.MaterialComment))
                        {
                            comments = m_options.Comments.MaterialComment;
                        }
                        if (m_options.DialogueDataInComments && extraData != null)
                        {
                            comments = "";
                            if (!string.IsNullOrWhiteSpace(extraData.ScriptLine))
                            {
                                comments = extraData.ScriptLine;
                            }
                            if (!string.IsNullOrWhiteSpace(extraData.Character))
                            {
                                comments = extraData.Character + ": " + comments;
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(comments))
                        {
                            materialNode.SetAttribute("Comment", comments);
                        }

                        materialNode.SetAttribute("SourceFileSize", new System.IO.FileInfo(fileName).Length.ToString());
                        materialNode.SetAttribute("Channels", audioFile.Channels.ToString());
                        materialNode.SetAttribute("SamplingRate", audioFile.SampleRate.ToString());
                        materialNode.SetAttribute("SampleFrames", audioFile.Frames.ToString());
                        materialNode.SetAttribute("ResamplingRate", audioFile.SampleRate.ToString());
                        materialNode.SetAttribute("ReloopEnd", audioFile.Frames.ToString());
                        materialNode.SetAttribute("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoWaveform");

                        curParentNode.AppendChild(materialNode);

                        index++;
                    }
                    else
                    {
                        index++;
                    }
                }
            }
            errorText = "";
            return true;
        }
        #region ADX2 V1
        /// <summary>
        /// Public entry point for plain sample export. It stores the options, fills in the project
        /// version from the project file when none is given and chooses the writer. Below Version_2
        /// a whole project file is written or rewritten according to Mode; otherwise ExportToADX2
        /// works on work unit files.
        /// </summary>
        public bool Export(string[] fileNames, ADX2Options options, out string errorText)
        {
            m_options = options;           
            if (m_options.Version == null)
            {
                m_options.Version = ADX2Utils.GetProjectVersion(m_options.ExportPath);
            }

            if (m_options.Version < ADX2Utils.Version_2)
            {
                if (m_options.Mode == ADX2Options.ProjectMode.New)
                {
                    if (ExportNewProject(fileNames, out errorText) == false)
                        return false;
                }
                else if (m_options.Mode == ADX2Options.ProjectMode.Insert)
                {
                    if (InsertInExistingProject(fileNames, out errorText) == false)
                        return false;
                }
            }
            else
            {
                if (ExportToADX2(fileNames, out errorText) == false)
                    return false;
            }

            errorText = "Export successful.";
            return true;
        }

        /// <summary>
        /// Public entry point for dialogue export. files maps a language name to its file list,
        /// with the lists parallel by line. Every key must name a language in
        /// options.LanguageSettings, and the project must be Version_2 or later; these checks run
        /// before any file is touched.
        /// </summary>
        public bool ExportDialogue(Dictionary<string, List<string>> files, Dictionary<string, List<FileExtraData>> filesExtraData, ADX2Options options, out string errorText)
        {
            m_options = options;

            if (m_options.Version == null)
            {
                m_options.Version = ADX2Utils.GetProjectVersion(m_options.ExportPath);
            }

            if (options.LanguageSettings == null)
            {
                errorText = "Language settings must be specified for dialogue export.";
                return false;
            }

            foreach (string language in files.Keys)
            {
                if (options.LanguageSettings.Where(ls => ls.Language == language).ToList().Count == 0)
                {
                    errorText = "The language setting for '" + language + "' is missing.";
                    return false;
                }
            }

            if (m_options.Version < ADX2Utils.Version_2)
            {
                errorText = "Dialogue export is not supported for AtomCraft projects prior to version 2.0.";
                return false;
            }

            if (ExportDialogueToADX2(files, filesExtraData, out errorText) == false)
                return false;

            errorText = "Dialogue export successful.";
            return true;
        }

        /// <summary>
        /// Inserts samples into an existing single-file project by streaming it. The project is
        /// first copied to a _backup file, the copy is read line by line and echoed into a fresh
        /// writer on the original path, and new content is added as trigger lines pass. A failed
        /// copy or waveform step copies the backup back over the project. m_options must already be
        /// set, as Export does.
        /// </summary>
        public bool InsertInExistingProject(string[] fileNames, out string errorText)
        {
            AudioExporter.OnNewCompletionPercentage(0);
            string backupFile = "";

            if (File.Exists(m_options.ExportPath) == false)
            {
                errorText = "Unable to find the file: \n" + m_options.ExportPath + "\nMake sure that the location of the file is correct and that you have access rights.";
                return false;
            }

            try
            {
                // C:\Proj\Game.ext gives the backup C:\Proj\Game_backup.ext, and an older backup
                // is overwritten.
                backupFile = Path.GetDirectoryName(m_options.ExportPath) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(m_options.ExportPath) + "_backup" + Path.GetExtension(m_options.ExportPath);
                File.Copy(m_options.ExportPath, backupFile, true);
            }
            catch
            {
                errorText = "Unable to make a working copy of the file: \n" + m_options.ExportPath + "\nMake sure that the location of the file is correct and that you have access rights.";
                return false;
            }

            StreamReader reader = new StreamReader(backupFile, Encoding.UTF8);

            try
            {
                // Opening the writer truncates the project file, which is why the rest of the
                // method reads from the backup.
                m_writer = new XmlTextWriter(m_options.ExportPath, Encoding.UTF8);
            }
            catch
            {
                reader.Close();
                errorText = "Unable to write the file: \n" + m_options.ExportPath + "\nMake sure that the file is not read-only, and that you have access rights.";
                return false;
            }

            string line = "";
            string projectName = "";
            while ((line = reader.ReadLine()) != null)
            {
                // Each line is copied unchanged first, so inserted elements land right after the
                // line that triggers them, as children of the element it opens. This works only if
                // each opening tag fits on one line.
                m_writer.WriteRaw(line + Environment.NewLine);

                if (line.Contains("AcOoProject"))
                {
                    projectName = GetOrcaName(line);

                    // 17 skips the 15 characters of ProjectFilePath plus the = and the opening
                    // quote. With ProjectFilePath C:\Proj\Game.ext and MaterialRootPath Materials,
                    // m_materialRootPath becomes C:\Proj\Materials.
                    int start = line.IndexOf("ProjectFilePath") + 17;
                    int end = line.IndexOf("\"", start);
                    m_materialRootPath = line.Substring(start, end - start);
                    m_materialRootPath = Path.GetDirectoryName(m_materialRootPath);

                    // 18 likewise skips the 16 characters of MaterialRootPath plus the = and the
                    // opening quote.
                    start = line.IndexOf("MaterialRootPath") + 18;
                    end = line.IndexOf("\"", start);
                    m_materialRootPath = m_materialRootPath + Path.DirectorySeparatorChar + line.Substring(start, end - start);

                    // Samples are copied when the project line is read, before any waveform entry
                    // is written; on failure the backup is copied back.
                    if (CopySampleFiles(m_materialRootPath, fileNames, out errorText) == false)
                    {
                        // the project is put back as it was before the export
                        reader.Close();
                        m_writer.Close();
                        File.Copy(backupFile, m_options.ExportPath, true);
                        return false;
                    }
                }

                if (line.Contains("AcOoUserFolder"))
                {
                    // The user folder's name is kept for the LinkWaveform paths WriteTrack builds.
                    m_usersName = GetOrcaName(line);
                }
                else if (line.Contains("AcOoWaveformFolder"))
                {
                    // The waveform folder's name is kept for WriteTrack's LinkWaveform paths, and
                    // the new waveform entries become the folder's first children.
                    m_materialRootName = GetOrcaName(line);

                    if (WriteWaveforms(fileNames, out errorText) == false)
                    {
                        reader.Close();
                        m_writer.Close();
                        File.Copy(backupFile, m_options.ExportPath, true);
                        return false;
                    }
                }

                else if (line.Contains("AcOoCueSheetFolder"))
                {
                    // projectName comes from an earlier AcOoProject line; without one, the cue
                    // links carry an empty project name.
                    WriteCueSheet(projectName, fileNames);
                }
            }

            reader.Close();
            m_writer.Close();

            // The backup is kept when BackupProject is set; otherwise it is deleted, and a failed
            // delete is ignored.
            if (m_options.BackupProject == false)
            {
                try
                {
                    File.Delete(backupFile);
                }
                catch { };
            }

            errorText = "Export successful.";
            return true;
        }


        /// <summary>
        /// Writes a complete version 1 project file from scratch. It contains global settings with
        /// fixed defaults, a user folder holding the waveform folder with one entry per sample, a
        /// References folder, and a cue sheet folder with the cues. Samples are copied into a
        /// Materials folder beside the project while the project element is open. m_options must
        /// already be set.
        /// </summary>
        public bool ExportNewProject(string[] fileNames, out string errorText)
        {
            AudioExporter.OnNewCompletionPercentage(0);
            try
            {
                m_writer = new XmlTextWriter(m_options.ExportPath, Encoding.UTF8);
            }
            catch
            {
                errorText = "Unable to write the file: \n" + m_options.ExportPath + "\nMake sure that the file is not read-only, and that you have access rights.";
                return false;
            }

            m_writer.Formatting = Formatting.Indented;
            m_writer.Indentation = 2;


            AudioExporter.OnNewPerformedTask("Writing the header...");
            m_writer.WriteStartDocument();
            m_writer.WriteComment("Orca XML File Format");
            m_writer.WriteStartElement("OrcaTrees");
            m_writer.WriteAttributeString("OriginalFilePath", m_options.ExportPath);
            m_writer.WriteAttributeString("ObjectTypeExpression", "Full");
            m_writer.WriteAttributeString("BinaryEncodingType", "Base64");
            m_writer.WriteAttributeString("FileVersion", "3");
            m_writer.WriteAttributeString("FileRevision", "0");
            m_writer.WriteStartElement("OrcaTree");
            m_writer.WriteAttributeString("OrcaName", "(no name)");


            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", "CRI Atom Craft");
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriGears.Core.OrcaObject");

            m_writer.WriteStartElement("Orca");
            string projectName = Path.GetFileNameWithoutExtension(m_options.ExportPath);
            m_writer.WriteAttributeString("OrcaName", projectName);
            m_writer.WriteAttributeString("OoUniqId", Guid.NewGuid().ToString());
            m_writer.WriteAttributeString("ProjectFilePath", m_options.ExportPath);
            m_writer.WriteAttributeString("BuildRootPath", "");
            m_writer.WriteAttributeString("VersionInfo", "Ver.1.30.16");
            m_writer.WriteAttributeString("MaterialRootPath", "Materials");
            m_writer.WriteAttributeString("RecentProjectPaths", "");
            // Target config and language paths are built from the project name and match the
            // element names written below.
            m_writer.WriteAttributeString("CurrentTargetConfig", "/CRI Atom Craft/" + projectName + "/GlobalSettings/TargetConfigs/PC");
            m_writer.WriteAttributeString("CurrentPreviewTargetConfig", "/CRI Atom Craft/" + projectName + "/GlobalSettings/TargetConfigs/PC");
            m_writer.WriteAttributeString("CurrentLanguageSetting", "/CRI Atom Craft/" + projectName + "/GlobalSettings/LanguageSettings/Default");
            m_writer.WriteAttributeString("UnityInfoOutputFlag", "False");
            m_writer.WriteAttributeString("MakeInGameAcbFlag", "False");
            m_writer.WriteAttributeString("AcbInfoFileOutputFlag", "False");
            m_writer.WriteAttributeString("AcfOutputFlag", "True");
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoProject");

            // m_materialRootPath must be set before WriteWaveforms, which prefixes SrcFilePath
            // with it. CopySampleFiles creates the folder only when Mode is New, as it is when
            // Export calls this method.
            m_materialRootPath = Path.GetDirectoryName(m_options.ExportPath) + Path.DirectorySeparatorChar + "Materials";
            if (CopySampleFiles(m_materialRootPath, fileNames, out errorText) == false)
            {
                m_writer.Close();
                return false;
            }


            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", "GlobalSettings");
            m_writer.WriteAttributeString("OoUniqId", Guid.NewGuid().ToString());
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoGlobalFolder");

            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", "Global AISAC");
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoGlobalAisacFolder");
            m_writer.WriteEndElement();

            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", "AISAC Controls");
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoAisacControlFolder");

            string aisacName = "";
            // Sixteen AISAC controls with ControlId 0 to 15: Any, Distance, then AisacControl02 to
            // AisacControl15.
            for (int i = 0; i < 16; i++)
            {
                if (i == 0)
                    aisacName = "Any";
                else if (i == 1)
                    aisacName = "Distance";
                else
                    aisacName = "AisacControl" + i.ToString("00");

                m_writer.WriteStartElement("Orca");
                m_writer.WriteAttributeString("OrcaName", aisacName);
                m_writer.WriteAttributeString("ControlId", i.ToString());
                m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoAisacControl");
                m_writer.WriteEndElement();
            }

            m_writer.WriteEndElement();

            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", "TargetConfigs");
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoTargetConfigFolder");

            // Some configs are plain elements; others go through WriteTargetConfig, which adds
            // encode type attributes.
            WriteOrcaElement("PC", "CriMw.CriAtomCraft.AcCore.AcOoTargetConfigPc");
            WriteOrcaElement("PS3", "CriMw.CriAtomCraft.AcCore.AcOoTargetConfigPs3");
            WriteTargetConfig("Xbox360", "CriMw.CriAtomCraft.AcCore.AcOoTargetConfigXbox360");
            WriteTargetConfig("Wii", "CriMw.CriAtomCraft.AcCore.AcOoTargetConfigWii");
            WriteTargetConfig("PSP", "CriMw.CriAtomCraft.AcCore.AcOoTargetConfigPsp");
            WriteTargetConfig("3DS", "CriMw.CriAtomCraft.AcCore.AcOoTargetConfig3ds");
            WriteTargetConfig("VITA", "CriMw.CriAtomCraft.AcCore.AcOoTargetConfigPsp2");
            WriteTargetConfig("WiiU", "CriMw.CriAtomCraft.AcCore.AcOoTargetConfigWiiU");
            WriteOrcaElement("Android", "CriMw.CriAtomCraft.AcCore.AcOoTargetConfigAndroid");
            WriteOrcaElement("iPhone", "CriMw.CriAtomCraft.AcCore.AcOoTargetConfigiPhone");
            WriteOrcaElement("Public", "CriMw.CriAtomCraft.AcCore.AcOoTargetConfigPublic");

            m_writer.WriteEndElement();

            WriteOrcaElementStart("LanguageSettings", "CriMw.CriAtomCraft.AcCore.AcOoLanguageSettingFolder");

            // The two arrays are paired by index, so English gets ReplaceFolderName en and Default
            // gets an empty one.
            string[] languageNames = new string[] { "Default", "English", "French", "German", "Japanese", "Korean", "Spanish", "Italian" };
            string[] languageIds = new string[] { "", "en", "fr", "de", "ja", "ko", "es", "it" };
            for (int i = 0; i < languageNames.Length; i++)
            {
                m_writer.WriteStartElement("Orca");
                m_writer.WriteAttributeString("OrcaName", languageNames[i]);
                m_writer.WriteAttributeString("ReplaceFolderName", languageIds[i]);
                m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoLanguageSetting");
                m_writer.WriteEndElement();
            }

            m_writer.WriteEndElement();

            WriteOrcaElementStart("Categories", "CriMw.CriAtomCraft.AcCore.AcOoCategoryFolder");
            WriteOrcaElementStart("CategoryGroup_0", "CriMw.CriAtomCraft.AcCore.AcOoCategoryGroup");
            WriteOrcaElement("Category_0", "CriMw.CriAtomCraft.AcCore.AcOoCategory");
            m_writer.WriteEndElement();
            m_writer.WriteEndElement();

            WriteOrcaElement("REACT", "CriMw.CriAtomCraft.AcCore.AcOoReactFolder");

            WriteOrcaElementStart("VoiceLimitGroups", "CriMw.CriAtomCraft.AcCore.AcOoVoiceLimitGroupFolder");
            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", "VoiceLimitGroup_0");
            m_writer.WriteAttributeString("VoiceLimitNum", "1");
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoVoiceLimitGroup");
            m_writer.WriteEndElement();
            m_writer.WriteEndElement();

            WriteOrcaElementStart("GameVariables", "CriMw.CriAtomCraft.AcCore.AcOoGameVariableFolder");
            WriteOrcaElement("Default", "CriMw.CriAtomCraft.AcCore.AcOoGameVariable");
            m_writer.WriteEndElement();

            WriteOrcaElementStart("DspBusSettings", "CriMw.CriAtomCraft.AcCore.AcOoDspSettingFolder");
            WriteOrcaElementStart("DspBusSetting_0", "CriMw.CriAtomCraft.AcCore.AcOoDspSetting");
            // Buses BUS0 to BUS7 are written; only BUS1 gets children, a send link to BUS0 and a
            // reverb effect.
            for (int i = 0; i <= 7; i++)
            {
                if (i != 1)
                {
                    WriteOrcaElement("BUS" + i, "CriMw.CriAtomCraft.AcCore.AcOoDspBus");
                }
                else
                {
                    WriteOrcaElementStart("BUS" + i, "CriMw.CriAtomCraft.AcCore.AcOoDspBus");
                    m_writer.WriteStartElement("Orca");
                    m_writer.WriteAttributeString("OrcaName", "BusSendToBUS0");
                    m_writer.WriteAttributeString("BusSend", "/CRI Atom Craft/" + projectName + "/GlobalSettings/DspBusSettings/DspBusSetting_0/BUS0");
                    m_writer.WriteAttributeString("BusSendType", "PostPan");
                    m_writer.WriteAttributeString("BusSendLevel", "1");
                    m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoDspBusLink");
                    m_writer.WriteEndElement();

                    m_writer.WriteStartElement("Orca");
                    m_writer.WriteAttributeString("OrcaName", "Reverb");
                    m_writer.WriteAttributeString("ConfigMaxRoomSize", "50");
                    m_writer.WriteAttributeString("RoomSize", "10");
                    m_writer.WriteAttributeString("ConfigMaxPreDelay", "1000");
                    m_writer.WriteAttributeString("PreDelay", "20");
                    m_writer.WriteAttributeString("ReverbTime", "2000");
                    m_writer.WriteAttributeString("CofLow", "0");
                    m_writer.WriteAttributeString("CofHi", "8000");
                    m_writer.WriteAttributeString("ConfigMode", "Surround");
                    m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoDspFxReverb");
                    m_writer.WriteEndElement();

                    m_writer.WriteEndElement();
                }

            }

            // This element opens while DspBusSetting_0 is still open, so it is written as its
            // child. The two ends below close DspBusSetting_0 and DspBusSettings.
            WriteOrcaElementStart("DspBusSettingWiiUAxFx_0", "CriMw.CriAtomCraft.AcCore.AcOoDspSettingWiiUAxFx");
            for (int i = 0; i <= 7; i++)
            {
                WriteOrcaElement("BUS" + i, "CriMw.CriAtomCraft.AcCore.AcOoDspBus");
            }
            m_writer.WriteEndElement();

            m_writer.WriteEndElement();
            m_writer.WriteEndElement();

            WriteOrcaElement("BookMark", "CriMw.CriAtomCraft.AcCore.AcOoBookMarkFolder");

            // Closes GlobalSettings.
            m_writer.WriteEndElement();

            // The user folder and waveform folder names are fixed here and read by WriteTrack for
            // the LinkWaveform paths.
            m_usersName = "Users";
            WriteOrcaElementStart("Users", "CriMw.CriAtomCraft.AcCore.AcOoUserFolder");

            m_materialRootName = "MaterialRootFolder";
            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", "MaterialRootFolder");
            m_writer.WriteAttributeString("LoopInterpretation", "UseAllMarkers");
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoWaveformFolder");

            // The waveform entries are written as children of MaterialRootFolder, which is closed
            // right after.
            if (WriteWaveforms(fileNames, out errorText) == false)
            {
                m_writer.Close();
                return false;
            }

            m_writer.WriteEndElement();

            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", "References");
            m_writer.WriteAttributeString("Expand", "True");
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoReferenceFolder");

            WriteOrcaElement("AISAC", "CriMw.CriAtomCraft.AcCore.AcOoReferenceAisacFolder");

            m_writer.WriteEndElement();

            WriteOrcaElementStart("CueSheetFolder", "CriMw.CriAtomCraft.AcCore.AcOoCueSheetFolder");

            // The cue sheet goes into CueSheetFolder. The ends below close, in turn,
            // CueSheetFolder, Users, the project, the outer Orca, OrcaTree and OrcaTrees.
            WriteCueSheet(projectName, fileNames);

            m_writer.WriteEndElement();

            m_writer.WriteEndElement();

            m_writer.WriteEndElement();
            m_writer.WriteEndElement();
            m_writer.WriteEndElement();
            m_writer.WriteEndElement();
            m_writer.WriteComment("Copyright (c) CRI Middleware Co.,LTD.");
            m_writer.WriteComment("end of document");

            m_writer.WriteEndDocument();
            m_writer.Close();

            // 100 percent is reported only here, because the copy loop stops at 95.
            AudioExporter.OnNewCompletionPercentage(100);
            errorText = "Export successful.";
            return true;
        }

        /// <summary>
        /// Returns the text between the first double quote on the line and the next quote at least
        /// one character after it. For x="ab" y="c", the first quote is at index 2 and the value
        /// starts at 3. The next quote, searched from 4, is at 5, so Substring(3, 2) gives ab. It
        /// is used on raw text lines and on OuterXml, where the first quoted value belongs to the
        /// first attribute.
        /// </summary>
        private string GetOrcaName(string line)
        {
            int firstCharIndex = line.IndexOf("\"") + 1;
            int lastCharIndex = line.IndexOf("\"", firstCharIndex + 1) - 1;
            return line.Substring(firstCharIndex, lastCharIndex - firstCharIndex + 1);
        }

        /// <summary>
        /// Same extraction as GetOrcaName, but starting at the first occurrence of attribute on the
        /// line, so it returns that attribute's value. The attribute must be present, because
        /// IndexOf returning -1 makes Substring throw.
        /// </summary>
        private string GetOrcaAttributeValue(string line, string attribute)
        {
            int attributeIndex = line.IndexOf(attribute);
            line = line.Substring(attributeIndex);
            int firstCharIndex = line.IndexOf("\"") + 1;
            int lastCharIndex = line.IndexOf("\"", firstCharIndex + 1) - 1;
            return line.Substring(firstCharIndex, lastCharIndex - firstCharIndex + 1);
        }


        /// <summary>
        /// Writes a complete, childless Orca element with only a name and a type.
        /// </summary>
        private void WriteOrcaElement(string name, string type)
        {
            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", name);
            m_writer.WriteAttributeString("OrcaType", type);
            m_writer.WriteEndElement();
        }

        /// <summary>
        /// Like WriteOrcaElement, but leaves the element open for children; the caller must close
        /// it with WriteEndElement.
        /// </summary>
        private void WriteOrcaElementStart(string name, string type)
        {
            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", name);
            m_writer.WriteAttributeString("OrcaType", type);
        }

        /// <summary>
        /// Writes a target config element with HCA as TargetUniqueEncodeType3 to
        /// TargetUniqueEncodeType8. PSP skips type 3, and VITA also gets the two ADX encode types.
        /// </summary>
        private void WriteTargetConfig(string name, string type)
        {
            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", name);

            if (name == "VITA")
            {
                m_writer.WriteAttributeString("EncodeType", "ADX");
                m_writer.WriteAttributeString("EncodeTypeStm", "ADX");
            }

            for (int i = 3; i <= 8; i++)
            {
                if (name != "PSP" || i != 3)
                    m_writer.WriteAttributeString("TargetUniqueEncodeType" + i, "HCA");
            }
            m_writer.WriteAttributeString("OrcaType", type);
            m_writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a version 1 track and its waveform child into the open cue. LinkWaveform is the
        /// tree path of the sample's entry, built from projectName, m_usersName, m_materialRootName
        /// and the file name, so those fields must be set first.
        /// </summary>
        private void WriteTrack(string projectName, string fileName)
        {
            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", "Track");
            m_writer.WriteAttributeString("SynthType", "Track");
            m_writer.WriteAttributeString("ObjectColor", "200, 30, 100, 180");
            m_writer.WriteAttributeString("Volume", m_options.TrackVolume.ToString("N2", System.Globalization.CultureInfo.InvariantCulture));
            m_writer.WriteAttributeString("VolumeRnd", m_options.TrackVolumeRandomRange.ToString("N2", System.Globalization.CultureInfo.InvariantCulture));
            m_writer.WriteAttributeString("Pan3dSendCenter", "0");
            m_writer.WriteAttributeString("Pan3dSendLFE", "0");
            m_writer.WriteAttributeString("Pitch", m_options.TrackPitch.ToString());            
            m_writer.WriteAttributeString("PitchRnd", m_options.TrackPitchRandomRange.ToString());            
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoCueSynth");

            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", Path.GetFileName(fileName));
            m_writer.WriteAttributeString("LinkWaveform", "/CRI Atom Craft/" + projectName + "/" + m_usersName + "/" + m_materialRootName + "/" + Path.GetFileName(fileName));
            m_writer.WriteAttributeString("SynthType", "Waveform");            
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoCueSynth");

            m_writer.WriteEndElement();
            m_writer.WriteEndElement();
        }

        /// <summary>
        /// Opens a version 1 cue with CueID index; the caller adds tracks and closes it. Bus sends
        /// 1 to 7 are written at 0.
        /// </summary>
        private void WriteCueStart(string fileName, int index)
        {
            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", Path.GetFileNameWithoutExtension(fileName));
            m_writer.WriteAttributeString("CueID", index.ToString());
            m_writer.WriteAttributeString("SynthType", m_options.TypeOfCue.ToString());
            if (m_options.CueVoiceBehaviour != ADX2Options.VoiceBehaviour.Normal)
                m_writer.WriteAttributeString("SilentMode", m_options.CueVoiceBehaviour.ToString());            
            m_writer.WriteAttributeString("DisplayUnit", "Frame5994");
            m_writer.WriteAttributeString("Volume", m_options.CueVolume.ToString("N2", System.Globalization.CultureInfo.InvariantCulture));
            m_writer.WriteAttributeString("VolumeRnd", m_options.CueVolumeRandomRange.ToString("N2", System.Globalization.CultureInfo.InvariantCulture));
            m_writer.WriteAttributeString("Pitch", m_options.CuePitch.ToString());
            m_writer.WriteAttributeString("PitchRnd", m_options.CuePitchRandomRange.ToString());           
            for (int i = 1; i <= 7; i++)
            {
                m_writer.WriteAttributeString("BusSend" + i, "0");
            }
            // Comment is written even when empty, unlike in the later-version cue writers.
            m_writer.WriteAttributeString("Comment", m_options.Comments.CueComment);
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoCueSynth");
        }

        /// <summary>
        /// Writes a waveform entry into the open waveform folder for each sample that
        /// AudioUtils.GetAudioHeader returns a header for. SrcFilePath joins m_materialRootPath, an
        /// absolute folder on this path, with a forward slash and the file name.
        /// </summary>
        private bool WriteWaveforms(string[] fileNames, out string errorText)
        {
            AudioExporter.OnNewPerformedTask("Writing the materials...");

            if (AudioExporter.Cancelled == true)
            {
                errorText = "Export cancelled by the user.";
                return false;
            }

            foreach (string fileName in fileNames)
            {
                AudioFile audioFile = AudioUtils.GetAudioHeader(fileName);

                if (audioFile != null)
                {
                    m_writer.WriteStartElement("Orca");
                    m_writer.WriteAttributeString("OrcaName", Path.GetFileName(fileName));
                    m_writer.WriteAttributeString("SrcFilePath", m_materialRootPath + "/" + Path.GetFileName(fileName));
                    m_writer.WriteAttributeString("SourceFileSize", new System.IO.FileInfo(fileName).Length.ToString());
                    m_writer.WriteAttributeString("Channels", audioFile.Channels.ToString());
                    m_writer.WriteAttributeString("SamplingRate", audioFile.SampleRate.ToString());
                    m_writer.WriteAttributeString("SampleFrames", audioFile.Frames.ToString());
                    m_writer.WriteAttributeString("ResamplingRate", audioFile.SampleRate.ToString());
                    m_writer.WriteAttributeString("ReloopEnd", audioFile.Frames.ToString());
                    m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoWaveform");

                    m_writer.WriteEndElement();
                }
            }

            errorText = "";
            return true;
        }

        /// <summary>
        /// Writes one version 1 cue sheet into the open cue sheet folder; as in CreateCues, cue IDs
        /// start at 0.
        /// </summary>
        private void WriteCueSheet(string projectName, string[] fileNames)
        {
            // A materials-only export writes no cue sheet.
            if (m_options.Organization == ADX2Options.CueOrganization.MaterialsOnly)
                return;

            AudioExporter.OnNewPerformedTask("Writing the cue sheet...");

            // On cancellation it returns before writing anything, and it has no result through
            // which to report this.
            if (AudioExporter.Cancelled == true)
                return;

            // Write cue sheet
            m_writer.WriteStartElement("Orca");
            m_writer.WriteAttributeString("OrcaName", m_options.CueSheetName);
            m_writer.WriteAttributeString("OoUniqId", Guid.NewGuid().ToString());
            m_writer.WriteAttributeString("CueSheetPaddingSize", "2048");
            m_writer.WriteAttributeString("Expand", "True");
            m_writer.WriteAttributeString("OrcaType", "CriMw.CriAtomCraft.AcCore.AcOoCueSheet");

            if (m_options.Organization == ADX2Options.CueOrganization.OneCuePerSound)
            {
                for (int i = 0; i < fileNames.Length; i++)
                {
                    // Create cue element    
                    WriteCueStart(fileNames[i], i);
                    
                    // Write track and wave information
                    WriteTrack(projectName, fileNames[i]);

                    m_writer.WriteEndElement();
                }
            }
            else if (m_options.Organization == ADX2Options.CueOrganization.OneCueForAllSounds)
            {
                WriteCueStart(fileNames[0], 0);

                for (int i = 0; i < fileNames.Length; i++)
                {
                    // Write track and wave information
                    WriteTrack(projectName, fileNames[i]);
                }

                m_writer.WriteEndElement();
            }

            m_writer.WriteEndElement();
        }

        /// <summary>
        /// Copies samples into materialRootFolder for the version 1 path, overwriting same-named
        /// files. It uses the same 95 percent progress scale and per-file cancellation check as
        /// CopyAudioFilesToMaterialsFolder.
        /// </summary>
        private bool CopySampleFiles(string materialRootFolder, string[] fileNames, out string errorText)
        {
            AudioExporter.OnNewPerformedTask("Copying the samples into the project...");

            // The folder is created only for a new project; on insert, the project's material root
            // must already exist, or the first copy fails.
            if (m_options.Mode == ADX2Options.ProjectMode.New)
            {
                try
                {
                    Directory.CreateDirectory(materialRootFolder);
                }
                catch
                {
                    errorText = "Unable to create the folder: " + materialRootFolder + Environment.NewLine + "Make sure you have access rights.";
                    return false;
                }
            }

            int count = 0;

            foreach (string fileName in fileNames)
            {
                string copyFile = materialRootFolder + Path.DirectorySeparatorChar + Path.GetFileName(fileName);

                try
                {
                    File.Copy(fileName, copyFile, true);
                }
                catch
                {
                    errorText = "Unable to copy file from: " + fileName + Environment.NewLine + "to: " + copyFile;
                    return false;
                }

                count++;
                AudioExporter.OnNewCompletionPercentage((count * 95.0f) / fileNames.Length);

                if (AudioExporter.Cancelled == true)
                {
                    errorText = "Export cancelled by the user.";
                    return false;
                }
            }

            errorText = "";
            return true;
        }
        #endregion
    }
}
