/*
 * Exports audio files into a Wwise project: it copies them under the project's Originals folder,
 * reads the Master Audio Bus and default conversion settings IDs from existing work units, then
 * writes new .wwu XML work units describing containers and sounds, and optionally an events work
 * unit. Export handles sound effects and ExportDialogue handles per-language voice lines; each
 * checks the version, loads busses, copies files and reads IDs before writing anything. All Write*
 * methods share the one XmlTextWriter in m_writer, which CreateXMLFile replaces, so each work unit
 * is written to its end and closed before the next file is created. Container and sound writers
 * fill m_itemRefs and m_topAudioObjects, which switch closing and the events work unit later read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using System.Windows.Forms;
using System.IO;

namespace syleVel
{
  /// <summary>
  /// State lives in fields shared by all the writing methods, so one instance runs one export at a
  /// time.
  /// </summary>
  class WWiseExporter
  {
    /// <summary>
    /// Directory holding the project file at options.ExportPath; every path read or written is
    /// built by appending a backslash-relative subpath to it.
    /// </summary>
    string m_exportFolder = "";

    /// <summary>
    /// ID of the bus named Master Audio Bus, set by GetMasterAudioBusID and written by
    /// WriteBusRouting when no bus name is chosen or when the schema is below 62.
    /// </summary>
    Guid m_guidMasterAudioBus = Guid.Empty;
    /// <summary>
    /// Set as a side effect of GetMasterAudioBusID from the root ID attribute of the master-mixer
    /// work unit; WriteWorkUnitID writes it next to the master bus reference.
    /// </summary>
    Guid m_guidDefaultWorkUnit = Guid.Empty;
    /// <summary>
    /// Set by GetDefaultConversionSettingsID and only written into ConversionInfo when the schema
    /// version is below 69.
    /// </summary>
    Guid m_guidDefaultConversionSettings = Guid.Empty;

    /// <summary>
    /// The single writer every Write* method emits into; CreateXMLFile assigns a new one without
    /// closing the old one, so each work unit writer calls Close before the next file is created.
    /// </summary>
    XmlTextWriter m_writer;
    // the first file that could not be created, reported when the export ends
    string m_fileError;
    /// <summary>
    /// Options of the current export, assigned at the start of Export and ExportDialogue; its
    /// Version is rewritten there to major.minor.
    /// </summary>
    WWiseOptions m_options;
    /// <summary>
    /// Schema number looked up from the major.minor version; its thresholds (62, 69, 80, 94) choose
    /// which XML elements are written and where.
    /// </summary>
    int m_schemaVersion;

    /// <summary>
    /// Name given to the next container; it is set before every WriteContainer call and read by
    /// WriteStartContainer and WriteStartSequence.
    /// </summary>
    string m_containerName = "";
    /// <summary>
    /// Bus name to bus info map, loaded again on every export; WriteBusRouting looks up
    /// m_options.BusName in it.
    /// </summary>
    Dictionary<string, WwiseUtils.BusInfo> m_busses;

    //Item refs are used to make grouping behaviors 
    List<ItemRef> m_itemRefs = new List<ItemRef>();
    //Object refs are to make event objects and play objects
    //Only objects that we place at the top of the tree in the work unit inherit from ObjectRef
    List<ObjectRef> m_topAudioObjects;

    /// <summary>
    /// Resolves the schema, loads busses, copies each file into Originals\sfx, reads the master bus
    /// and conversion settings IDs, writes the actor-mixer work units for the chosen hierarchy
    /// mode, then the events work unit. It returns false with a message on the first failure or
    /// cancellation, and files already copied stay in place. A work unit file that cannot be
    /// created does not stop the writing; it is reported only at the end.
    /// </summary>
    public bool Export(string[] fileNames, WWiseOptions options, out string errorText)
    {
      // Progress runs from 0 to 95 while copying, then takes fixed steps of 96, 97, 99 and 100.
      AudioExporter.OnNewCompletionPercentage(0.0f);

      m_options = options;
      m_fileError = null;

      // A missing version is read from the project at ExportPath; a given one is cut to
      // major.minor so it can match a SchemasVersions key.
      if (m_options.Version == null)
      {
        m_options.Version = WwiseUtils.GetProjectVersion(m_options.ExportPath);
      }
      else
      {
        //Don't take into account minowr versions for schema evolutions: export to version 2017 or 2018.2 only uses version 2017.1 for instance
        m_options.Version = new Version(m_options.Version.Major, m_options.Version.Minor);
      }

      // A version absent from SchemasVersions ends the export here, before any file is copied.
      if (!WwiseUtils.SchemasVersions.TryGetValue(options.Version, out m_schemaVersion))
      {
        errorText = "The version " + options.Version + " is not supported!";
        return false;
      }

      // Busses are loaded before copying, so a project with no bus fails before its Originals
      // folder is touched; a null map and an empty map both count as failure.
      m_busses = WwiseUtils.GetBusses(m_options.ExportPath);
      if (m_busses == null || m_busses.Count == 0)
      {
        errorText = "Could not find a single bus.";
        return false;
      }

      // Cancellation is polled after each task message and after each copied file; it returns
      // false without undoing work already done.
      AudioExporter.OnNewPerformedTask("Copying sound files into the project folder...");
      if (AudioExporter.Cancelled)
      {
        errorText = "Export cancelled by the user.";
        return false;
      }

      // The Originals path ends with a backslash so a file name can be appended to it; the sfx
      // folder is not created here, so if it is missing the first copy fails.
      m_exportFolder = Path.GetDirectoryName(options.ExportPath);
      string originals = m_exportFolder + @"\Originals\sfx\";

      for (uint i = 0; i < fileNames.Length; i++)
      {
        try
        {
          // Copies with overwrite; two sources with the same file name from different folders land
          // on one target, and the one copied last remains.
          File.Copy(fileNames[i], originals + Path.GetFileName(fileNames[i]), true);
        }
        catch
        {
          errorText = "Unable to copy the file '" + fileNames[i] + "' into '" + originals + "'."
            + Environment.NewLine + "Please make sure '" + m_exportFolder + "' is a valid Wwise project path, and that you have access rights.";
          return false;
        }

        // Uses the index before it advances, so with 4 files the calls report 0, 23.75, 47.5 and
        // 71.25; the jump to 96 comes after the master bus is read.
        AudioExporter.OnNewCompletionPercentage((float)(i) * 95.0f / fileNames.Length);
        if (AudioExporter.Cancelled)
        {
          errorText = "Export cancelled by the user.";
          return false;
        }
      }

      AudioExporter.OnNewPerformedTask("Getting master audio bus...");
      if (AudioExporter.Cancelled)
      {
        errorText = "Export cancelled by the user.";
        return false;
      }
      // Also sets m_guidDefaultWorkUnit, which WriteBusRouting needs for the master bus reference.
      if (!GetMasterAudioBusID(out m_guidMasterAudioBus, out errorText))
      {
        return false;
      }

      AudioExporter.OnNewCompletionPercentage(96.0f);
      AudioExporter.OnNewPerformedTask("Get default conversion settings...");
      if (AudioExporter.Cancelled)
      {
        errorText = "Export cancelled by the user.";
        return false;
      }
      if (!GetDefaultConversionSettingsID(out m_guidDefaultConversionSettings, out errorText))
      {
        return false;
      }

      AudioExporter.OnNewCompletionPercentage(97.0f);
      AudioExporter.OnNewPerformedTask("Writing the work unit(s) in the actor-mixer hierarchy...");
      if (AudioExporter.Cancelled)
      {
        errorText = "Export cancelled by the user.";
        return false;
      }

      // A fresh list per export; the hierarchy writers append containers or sounds to it for the
      // events work unit.
      m_topAudioObjects = new List<ObjectRef>();

      // Any other HierarchyMode writes no actor-mixer work unit but still goes on to events and
      // success.
      switch (options.HierarchyMode)
      {
        case WWiseOptions.Hierarchy.OneWorkUnitOneContainer:
          WriteOneWorkUnitOneContainer(fileNames);
          break;

        case WWiseOptions.Hierarchy.OneWorkUnitOneContainerPerFolder:
          WriteOneWorkUnitOneContainerPerFolder(fileNames);
          break;

        case WWiseOptions.Hierarchy.OneWorkUnitPerFolderOneContainerWithin:
          WriteOneWorkUnitPerFolderOneContainerWithin(fileNames);
          break;

        default:
          break;
      }

      AudioExporter.OnNewCompletionPercentage(99.0f);
      // Events are written after all actor-mixer work units because they reference the IDs
      // gathered while those were written.
      if (m_options.CreateEvents)
      {
        AudioExporter.OnNewPerformedTask("Writing the events work unit...");
        if (AudioExporter.Cancelled)
        {
          errorText = "Export cancelled by the user.";
          return false;
        }
        WriteEventWorkUnit(m_options.NewWorkUnitName, m_topAudioObjects);
      }

      AudioExporter.OnNewCompletionPercentage(100.0f);
      // A creation failure recorded by CreateXMLFile turns an otherwise finished export into a
      // failure that carries the first such message.
      if (m_fileError != null)
      {
        errorText = m_fileError;
        return false;
      }
      errorText = "Export successful.";
      return true;

    }
    /// <summary>
    /// Exports voice lines: files maps each language to its list of source paths, and position i
    /// across all the lists is one line; filesExtraData, when not null, is indexed the same way. It
    /// needs a supported version at or above the dialogue minimum and a work unit name not already
    /// in use, copies into Originals\Voices\&lt;language&gt;, then writes one actor-mixer work unit
    /// and optionally events.
    /// </summary>
    public bool ExportDialogue(Dictionary<string, List<string>> files, Dictionary<string, List<FileExtraData>> filesExtraData, WWiseOptions options, out string errorText)
    {
      AudioExporter.OnNewCompletionPercentage(0.0f);

      m_options = options;
      m_fileError = null;

      if (m_options.Version == null)
      {
        m_options.Version = WwiseUtils.GetProjectVersion(m_options.ExportPath);
      }
      else
      {
        //Don't take into account minowr versions for schema evolutions: export to version 2017 or 2018.2 only uses version 2017.1 for instance
        m_options.Version = new Version(m_options.Version.Major, m_options.Version.Minor);
      }

      // Checked before the schema lookup, so an older version gets the dialogue-specific message.
      if (m_options.Version < WwiseUtils.LowestVersionSupportedForDialogue)
      {
        errorText = "Dialogue export is only supported for Wwise version 2017.x or higher.";
        return false;
      }

      if (!WwiseUtils.SchemasVersions.TryGetValue(options.Version, out m_schemaVersion))
      {
        errorText = "The version " + options.Version + " is not supported!";
        return false;
      }

      //Check if a work unit with the same name already exists
      string[] workUnits = WwiseUtils.GetWorkUnits(m_options.ExportPath, "Actor-Mixer Hierarchy");

      // A null list means the hierarchy could not be read; otherwise each returned path is cut to
      // its file name and compared with NewWorkUnitName by exact string equality.
      if (workUnits == null)
      {
        errorText = "Could not locate work units in the Actor-Mixer hierarchy.";
        return false;
      }
      else if (workUnits.Select(Path.GetFileName).Contains(m_options.NewWorkUnitName))
      {
        errorText = "The work unit '" + m_options.NewWorkUnitName + "' already exists in this project.";
        return false;
      }

      //Reload busses, not to be dependent fromthe order of the operations
      m_busses = WwiseUtils.GetBusses(m_options.ExportPath);

      if (m_busses == null || m_busses.Count == 0)
      {
        errorText = "Could not find a single bus.";
        return false;
      }

      AudioExporter.OnNewPerformedTask("Copying voice files into the project folder...");
      if (AudioExporter.Cancelled)
      {
        errorText = "Dialogue export cancelled by user.";
        return false;
      }

      m_exportFolder = Path.GetDirectoryName(options.ExportPath);
      string originals = m_exportFolder + @"\Originals\Voices\";

      //Create folders for the languages
      foreach (string language in files.Keys)
      {
        // Each language key becomes a subfolder; an existing folder is left as it is, and only
        // creating a missing one can fail.
        string languageFolderPath = originals + language;
        if (!Directory.Exists(languageFolderPath))
        {
          try
          {
            Directory.CreateDirectory(languageFolderPath);
          }
          catch
          {
            errorText = "Could not create a language subfolder in Originals\\Voices.";
            return false;
          }
        }
      }

      //Copy files
      Int64 totalAmountOfFiles = files.Keys.Count * files.First().Value.Count;
      // The total above multiplies the language count by the first list's length: 3 languages of
      // 10 lines give 30, and files.First() needs at least one language.
      Int64 fileIndex = 0;
      foreach (string language in files.Keys)
      {
        string languageFolder = originals + language + @"\";
        foreach (string sourceFilePath in files[language])
        {
          //Skip copy if the file path is empty
          //We allow this because during the export, the user may want to skip some asset and there is no reason to keep track of only the lines that are not skipped
          if (sourceFilePath != "")
          {
            //Guard against path excpetions even when a file browser provides basic sanitation
            try
            {
              // The target is only the file name inside the language folder, so two sources with
              // the same name in one language overwrite each other.
              File.Copy(sourceFilePath, languageFolder + Path.GetFileName(sourceFilePath), true);
            }
            catch (Exception)
            {
              errorText = "Unable to copy the file '" + sourceFilePath + "' into '" + languageFolder + "'."
              + Environment.NewLine + "Please make sure '" + m_exportFolder + "' is a valid Wwise project path, and that you have access rights.";
              return false;
            }
            // Progress counts skipped empty paths too, because fileIndex advances for every entry;
            // with 2 languages of 5 lines the sixth entry reports 5 * 95 / 10 = 47.5.
            AudioExporter.OnNewCompletionPercentage((float)(fileIndex) * 95.0f / totalAmountOfFiles);
            if (AudioExporter.Cancelled)
            {
              errorText = "Dialogue export cancelled by user.";
              return false;
            }
          }
            // Advances for skipped entries as well, so the index keeps pace with the position
            // across every language's list.
            fileIndex ++;
            //We don't care about this value if the source file path is null: this sounds will be skipped by the wwise exporer on import
            //Otherwise it is going to result into a warning at games compile time 'Action references a null Audio Object'.
        }
      }

      AudioExporter.OnNewPerformedTask("Getting master audio bus...");
      if (AudioExporter.Cancelled)
      {
        errorText = "Dialogue export cancelled by user.";
        return false;
      }
      if (!GetMasterAudioBusID(out m_guidMasterAudioBus, out errorText))
      {
        return false;
      }

      AudioExporter.OnNewCompletionPercentage(96.0f);
      AudioExporter.OnNewPerformedTask("Get default conversion settings...");
      if (AudioExporter.Cancelled)
      {
        errorText = "Dialogue export cancelled by user.";
        return false;
      }
      if (!GetDefaultConversionSettingsID(out m_guidDefaultConversionSettings, out errorText))
      {
        return false;
      }

      AudioExporter.OnNewCompletionPercentage(97.0f);
      AudioExporter.OnNewPerformedTask("Writing theaudi objects work unit(s)...");
      if (AudioExporter.Cancelled)
      {
        errorText = "Dialogue export cancelled by user.";
        return false;
      }

      // The dialogue path always writes one work unit with one container, whatever HierarchyMode
      // holds.
      m_topAudioObjects = new List<ObjectRef>();
      WriteOneWorkUnitOneContainerForDialogue(files, filesExtraData);

      //Write events work unit
      if (m_options.CreateEvents)
      {
        AudioExporter.OnNewPerformedTask("Writing the events work unit...");
        if (AudioExporter.Cancelled)
        {
          errorText = "Export cancelled by the user.";
          return false;
        }
        WriteEventWorkUnit(m_options.NewWorkUnitName, m_topAudioObjects);
      }

      AudioExporter.OnNewCompletionPercentage(100.0f);
      if (m_fileError != null)
      {
        errorText = m_fileError;
        return false;
      }
      errorText = "Dialogue export successful.";
      return true;

    }

    /// <summary>
    /// Reads the master-mixer Default Work Unit, whose root must be WwiseDocument with exactly one
    /// Busses child. The root ID becomes m_guidDefaultWorkUnit even when the bus is then not found.
    /// Returns true on the first Bus named Master Audio Bus; any parse error, missing attribute or
    /// malformed GUID is caught and reported as an unreadable file.
    /// </summary>
    bool GetMasterAudioBusID(out Guid busID, out string errorText)
    {
      //Find the Master Audio Bus
      string sPath = m_exportFolder + "\\Master-Mixer Hierarchy\\Default Work Unit.wwu";
      if (!File.Exists(sPath))
      {
        errorText = "Unable to read the file '" + sPath + "'."
          + Environment.NewLine + "Please make sure '" + m_exportFolder + "' is a valid Wwise project and that you have access rights.";
        busID = Guid.Empty;
        return false;
      }

      XmlDocument document = new XmlDocument();
      try
      {
        document.Load(sPath);
        XmlElement root = document.DocumentElement;
        if (root == null)
        {
          throw new Exception();
        }

        if (!root.Name.Equals("WwiseDocument"))
        {
          throw new Exception();
        }

        //Read material WorkUnit ID
        m_guidDefaultWorkUnit = Guid.Parse(root.Attributes["ID"].Value);

        //Read Busses
        XmlNodeList busses = root.SelectNodes("Busses");

        // Exactly one Busses element directly under the root is required; zero or several raise an
        // exception that the catch below reports.
        if (busses.Count != 1)
        {
          throw new Exception();
        }

        //Browse the busses
        foreach (XmlNode bus in busses[0].SelectNodes("//Bus"))
        {
          // The query begins with //, so it searches the whole document rather than only below
          // Busses; a Bus without a Name attribute throws and lands in the catch.
          string name = bus.Attributes["Name"].Value;
          if (name == "Master Audio Bus")
          {
            //This is the Master Bus
            busID = new Guid(bus.Attributes["ID"].Value);
            errorText = "";
            return true;
          }
        }
      }
      catch
      {
        errorText = "Error while reading the file: \n" + sPath + "\nMake sure it is a valid Wwise file and that you have access rights.";
        busID = Guid.Empty;
        return false;
      }

      // Reached when the file parsed but no bus had that name.
      errorText = "Error while reading the file: \n" + sPath + "\nCould not find the Master Audio Bus.";
      busID = Guid.Empty;
      return false;
    }

    /// <summary>
    /// Applies the same checks as the master bus lookup to the Conversion Settings Default Work
    /// Unit. It prefers the Conversion named Default Conversion Settings and otherwise takes the
    /// first Conversion in document order. With no Conversion at all, reading the first one fails
    /// and the catch reports a read error.
    /// </summary>
    bool GetDefaultConversionSettingsID(out Guid settingsID, out string errorText)
    {
      string sPath = m_exportFolder + "\\Conversion Settings\\Default Work Unit.wwu";

      errorText = "";

      if (!File.Exists(sPath))
      {
        errorText = "Unable to read the file '" + sPath + "'."
          + Environment.NewLine + "Please make sure '" + m_exportFolder + "' is a valid Wwise project and that you have access rights.";
        settingsID = Guid.Empty;
        return false;
      }

      //Try to load the file
      XmlDocument document = new XmlDocument();
      try
      {
        document.Load(sPath);
        XmlElement root = document.DocumentElement;
        if (root == null)
        {
          throw new Exception();
        }

        if (!root.Name.Equals("WwiseDocument"))
        {
          throw new Exception();
        }

        //Find conversion
        XmlNodeList conversions = root.SelectNodes("Conversions");

        // Exactly one Conversions element under the root is required, as with Busses.
        if (conversions.Count != 1)
        {
          throw new Exception();
        }

        //Get the conversion settings
        XmlNodeList conversionSettings = conversions[0].SelectNodes("//Conversion");
        foreach (XmlNode conversionSetting in conversionSettings)
        {
          string name = conversionSetting.Attributes["Name"].Value;
          if (name == "Default Conversion Settings")
          {
            settingsID = new Guid(conversionSetting.Attributes["ID"].Value);
            return true;
          }
        }

        //Default Conversion Settings wasn't found. Pick one first in the list
        XmlNode firstConversionSetting = conversionSettings[0];
        // The fallback is the first match of //Conversion, which comes in document order.
        settingsID = new Guid(firstConversionSetting.Attributes["ID"].Value);
        return true;
      }
      catch
      {
        errorText = "Error while reading the file: \n" + sPath + "\nMake sure it is a valid Wwise file and that you have access rights.";
        settingsID = Guid.Empty;
        return false;
      }
    }

    /// <summary>
    /// Writes one work unit file named after NewWorkUnitName that holds a single container named
    /// ContainerName, with every file as a sound in it.
    /// </summary>
    void WriteOneWorkUnitOneContainer(string[] fileNames)
    {
      //Create a new work unit
      string path = m_exportFolder + @"\Actor-Mixer Hierarchy\" + m_options.NewWorkUnitName + ".wwu";
      CreateXMLFile(path);

      //<?xml version="1.0" encoding="utf-8"?>
      //<WwiseDocument Type="WorkUnit" ID="{949D08A1-79B9-4866-BDC5-D3A2763C5454}" SchemaVersion="90">
      //  <AudioObjects>
      //    <WorkUnit Name="New_Work_Unit" ID="{A09EB6AE-E357-4E6B-A8F8-494391661EF8}" PersistMode="Standalone">
      //      <ChildrenList>
      m_writer.WriteStartDocument();
      m_writer.WriteStartElement("WwiseDocument");
      m_writer.WriteAttributeString("Type", "WorkUnit");
      // The document and its WorkUnit element share one ID, passed down as the work unit ID for
      // event references.
      Guid guid = Guid.NewGuid();
      m_writer.WriteAttributeString("ID", "{" + guid.ToString() + "}");
      m_writer.WriteAttributeString("SchemaVersion", m_schemaVersion.ToString());

      m_writer.WriteStartElement("AudioObjects");

      m_writer.WriteStartElement("WorkUnit");
      m_writer.WriteAttributeString("Name", m_options.NewWorkUnitName);
      m_writer.WriteAttributeString("ID", "{" + guid.ToString() + "}");
      m_writer.WriteAttributeString("PersistMode", "Standalone");

      WriteComment(m_options.Comments.WorkUnitComment);

      m_writer.WriteStartElement("ChildrenList");

      m_containerName = m_options.ContainerName;
      // The container goes inside ChildrenList; the four WriteEndElement calls after it close
      // ChildrenList, WorkUnit, AudioObjects and WwiseDocument in that order.
      WriteContainer(fileNames, guid);

      m_writer.WriteEndElement();
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();

      m_writer.WriteEndDocument();
      // Close flushes and releases the file; it must come before any later CreateXMLFile replaces
      // m_writer.
      m_writer.Close();

    }

    /// <summary>
    /// Same layout as WriteOneWorkUnitOneContainer, but the container is filled row by row from the
    /// per-language dictionaries.
    /// </summary>
    void WriteOneWorkUnitOneContainerForDialogue(Dictionary<string, List<string>> files, Dictionary<string, List<FileExtraData>> filesExtraData)
    {
      //Create a new work unit
      string path = m_exportFolder + @"\Actor-Mixer Hierarchy\" + m_options.NewWorkUnitName + ".wwu";
      CreateXMLFile(path);


      m_writer.WriteStartDocument();
      m_writer.WriteStartElement("WwiseDocument");
      m_writer.WriteAttributeString("Type", "WorkUnit");

      //The document and its WorkUnit element share the work unit's ID
      Guid workUnitGuid = Guid.NewGuid();
      m_writer.WriteAttributeString("ID", "{" + workUnitGuid.ToString() + "}");
      m_writer.WriteAttributeString("SchemaVersion", m_schemaVersion.ToString());

      m_writer.WriteStartElement("AudioObjects");

      m_writer.WriteStartElement("WorkUnit");
      m_writer.WriteAttributeString("Name", m_options.NewWorkUnitName);

      //This is the Work unit ID: the folder should the same name and guid as the work unit in the Wwise import panel
      m_writer.WriteAttributeString("ID", "{" + workUnitGuid.ToString() + "}");
      m_writer.WriteAttributeString("PersistMode", "Standalone");

      WriteComment(m_options.Comments.WorkUnitComment);

      m_writer.WriteStartElement("ChildrenList");

      m_containerName = m_options.ContainerName;
      // A single container holds every dialogue line; the work unit ID is passed down so the
      // recorded event targets point at this file.
      WriteContainerForDialogue(files, filesExtraData, workUnitGuid);

      m_writer.WriteEndElement();
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();

      m_writer.WriteEndDocument();
      m_writer.Close();

    }

    /// <summary>
    /// Inverts FileUtils.GetFolderNames, which maps each file to a folder name, into folder to file
    /// list. Both maps are sorted by the default string comparer, so folders come out in sorted
    /// order and each list keeps its files in sorted order, e.g. {a\x.wav: A, a\z.wav: A, b\y.wav:
    /// B} gives {A: [a\x.wav, a\z.wav], B: [b\y.wav]}.
    /// </summary>
    SortedDictionary<string, List<string>> GetFilesInFolders(string[] fileNames)
    {
      //We already know that we have at least one file
      SortedDictionary<string, string> filesAndFolders = FileUtils.GetFolderNames(fileNames.ToList());

      SortedDictionary<string, List<string>> filesInFolders = new SortedDictionary<string, List<string>>();

      foreach (KeyValuePair<string, string> pair in filesAndFolders)
      {
        List<string> files;
        // TryGetValue both tests for the folder and finds its list; a new folder starts with the
        // current file already in its list.
        if (!filesInFolders.TryGetValue(pair.Value, out files))
        {
          filesInFolders.Add(pair.Value, new List<string> { pair.Key });
        }
        else
        {
          filesInFolders[pair.Value].Add(pair.Key);
        }
      }

      return filesInFolders;
    }

    /// <summary>
    /// Writes one work unit with one container per source folder, each named after its folder; all
    /// the containers share this work unit's ID.
    /// </summary>
    void WriteOneWorkUnitOneContainerPerFolder(string[] fileNames)
    {
      SortedDictionary<string, List<string>> filesInFolders = GetFilesInFolders(fileNames);

      //Create a new work unit
      string path = m_exportFolder + @"\Actor-Mixer Hierarchy\" + m_options.NewWorkUnitName + ".wwu";
      CreateXMLFile(path);

      //<?xml version="1.0" encoding="utf-8"?>
      //<WwiseDocument Type="WorkUnit" ID="{949D08A1-79B9-4866-BDC5-D3A2763C5454}" SchemaVersion="90">
      //  <AudioObjects>
      //    <WorkUnit Name="New_Work_Unit" ID="{A09EB6AE-E357-4E6B-A8F8-494391661EF8}" PersistMode="Standalone">
      //      <ChildrenList>
      m_writer.WriteStartDocument();
      m_writer.WriteStartElement("WwiseDocument");
      m_writer.WriteAttributeString("Type", "WorkUnit");
      Guid myGuid = Guid.NewGuid();
      m_writer.WriteAttributeString("ID", "{" + myGuid.ToString() + "}");
      m_writer.WriteAttributeString("SchemaVersion", m_schemaVersion.ToString());

      m_writer.WriteStartElement("AudioObjects");

      m_writer.WriteStartElement("WorkUnit");
      m_writer.WriteAttributeString("Name", m_options.NewWorkUnitName);
      m_writer.WriteAttributeString("ID", "{" + myGuid.ToString() + "}");
      m_writer.WriteAttributeString("PersistMode", "Standalone");

      WriteComment(m_options.Comments.WorkUnitComment);

      m_writer.WriteStartElement("ChildrenList");

      foreach (KeyValuePair<string, List<string>> folder in filesInFolders)
      {
        // m_containerName has to be set before each WriteContainer call because the start writers
        // read it.
        m_containerName = folder.Key;
        WriteContainer(folder.Value.ToArray(), myGuid);
      }

      m_writer.WriteEndElement();
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();

      m_writer.WriteEndDocument();
      m_writer.Close();
    }

    /// <summary>
    /// Writes a separate work unit file per folder, named after the folder, each with one container
    /// of the same name and its own new ID.
    /// </summary>
    void WriteOneWorkUnitPerFolderOneContainerWithin(string[] fileNames)
    {
      SortedDictionary<string, List<string>> filesInFolders = GetFilesInFolders(fileNames);

      foreach (KeyValuePair<string, List<string>> folder in filesInFolders)
      {
        //Create a new work unit
        string path = m_exportFolder + @"\Actor-Mixer Hierarchy\" + folder.Key + ".wwu";
        // Each pass replaces m_writer; the Close at the end of the loop body finishes the previous
        // file before the next one is opened.
        CreateXMLFile(path);

        //<?xml version="1.0" encoding="utf-8"?>
        //<WwiseDocument Type="WorkUnit" ID="{949D08A1-79B9-4866-BDC5-D3A2763C5454}" SchemaVersion="90">
        //  <AudioObjects>
        //    <WorkUnit Name="New_Work_Unit" ID="{A09EB6AE-E357-4E6B-A8F8-494391661EF8}" PersistMode="Standalone">
        //      <ChildrenList>
        m_writer.WriteStartDocument();
        m_writer.WriteStartElement("WwiseDocument");
        m_writer.WriteAttributeString("Type", "WorkUnit");
        Guid myGuid = Guid.NewGuid();
        m_writer.WriteAttributeString("ID", "{" + myGuid.ToString() + "}");
        m_writer.WriteAttributeString("SchemaVersion", m_schemaVersion.ToString());

        m_writer.WriteStartElement("AudioObjects");

        m_writer.WriteStartElement("WorkUnit");
        m_writer.WriteAttributeString("Name", folder.Key);
        m_writer.WriteAttributeString("ID", "{" + myGuid.ToString() + "}");
        m_writer.WriteAttributeString("PersistMode", "Standalone");

        WriteComment(m_options.Comments.WorkUnitComment);

        m_writer.WriteStartElement("ChildrenList");

        m_containerName = folder.Key;
        WriteContainer(folder.Value.ToArray(), myGuid);

        m_writer.WriteEndElement();
        m_writer.WriteEndElement();
        m_writer.WriteEndElement();
        m_writer.WriteEndElement();

        m_writer.WriteEndDocument();
        m_writer.Close();
      }
    }

    /// <summary>
    /// Opens the container element chosen by TypeOfContainer, writes each file as a Sound inside
    /// its ChildrenList, then closes with the matching end writer. With a type not listed in the
    /// switches, such as None, no wrapper is written and the sounds go straight into the work
    /// unit's ChildrenList.
    /// </summary>
    void WriteContainer(string[] fileNames, Guid workUnitID)
    {
      switch (m_options.TypeOfContainer)
      {
        case WWiseOptions.ContainerType.Folder:
          WriteStartContainer("Folder", workUnitID);
          break;
        case WWiseOptions.ContainerType.SequenceContainer:
          WriteStartSequence(workUnitID);
          break;
        case WWiseOptions.ContainerType.RandomContainer:
          WriteStartContainer("RandomSequenceContainer", workUnitID);
          break;
        case WWiseOptions.ContainerType.SwitchContainer:
          WriteStartContainer("SwitchContainer", workUnitID);
          break;
        case WWiseOptions.ContainerType.BlendContainer:
          WriteStartContainer("BlendContainer", workUnitID);
          break;
        case WWiseOptions.ContainerType.ActorMixer:
          WriteStartContainer("ActorMixer", workUnitID);
          break;
      }

      foreach (string fileName in fileNames)
      {
        WriteSound(fileName, workUnitID);
      }

      // The closing must pair with the opening: a switch needs WriteEndSwitch to emit GroupingInfo
      // from m_itemRefs, and a folder gets neither end-side bus routing nor conversion info.
      switch (m_options.TypeOfContainer)
      {
        case WWiseOptions.ContainerType.Folder:
          WriteEndFolder();
          break;
        case WWiseOptions.ContainerType.SwitchContainer:
          WriteEndSwitch();
          break;
        case WWiseOptions.ContainerType.ActorMixer:
        case WWiseOptions.ContainerType.RandomContainer:
        case WWiseOptions.ContainerType.SequenceContainer:
        case WWiseOptions.ContainerType.BlendContainer:
          WriteEndContainer();
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Same shape as WriteContainer, but it walks row indexes: for each row it gathers the path per
    /// language and, when given, the extra data per language, then writes one Sound for the row.
    /// </summary>
    void WriteContainerForDialogue(Dictionary<string, List<string>> files, Dictionary<string, List<FileExtraData>> filesExtraData, Guid workUnitID)
    {
      switch (m_options.TypeOfContainer)
      {
        case WWiseOptions.ContainerType.Folder:
          WriteStartContainer("Folder", workUnitID);
          break;
        case WWiseOptions.ContainerType.SequenceContainer:
          WriteStartSequence(workUnitID);
          break;
        case WWiseOptions.ContainerType.RandomContainer:
          WriteStartContainer("RandomSequenceContainer", workUnitID);
          break;
        case WWiseOptions.ContainerType.SwitchContainer:
          WriteStartContainer("SwitchContainer", workUnitID);
          break;
        case WWiseOptions.ContainerType.BlendContainer:
          WriteStartContainer("BlendContainer", workUnitID);
          break;
        case WWiseOptions.ContainerType.ActorMixer:
          WriteStartContainer("ActorMixer", workUnitID);
          break;
      }

      // The row count comes from the first language; every other language list and every
      // extra-data list needs at least that many entries, or the list indexer throws.
      for (int lineRow = 0; lineRow < files.First().Value.Count; lineRow++)
      {
        Dictionary<string, string> fileName = new Dictionary<string, string>();
        foreach (string language in files.Keys)
        {
          // The row dictionary follows the order of files.Keys, and its first path later names the
          // sound.
          fileName.Add(language, files[language][lineRow]);
        }

        Dictionary<string, FileExtraData> fileExtraDataSameLine = new Dictionary<string, FileExtraData>();
        if (filesExtraData != null)
        {
          foreach (string language in filesExtraData.Keys)
          {
            fileExtraDataSameLine.Add(language, filesExtraData[language][lineRow]);
          }
        }

        WriteSoundForDialogue(fileName, fileExtraDataSameLine, workUnitID);
      }

      switch (m_options.TypeOfContainer)
      {
        case WWiseOptions.ContainerType.Folder:
          WriteEndFolder();
          break;
        case WWiseOptions.ContainerType.SwitchContainer:
          WriteEndSwitch();
          break;
        case WWiseOptions.ContainerType.ActorMixer:
        case WWiseOptions.ContainerType.RandomContainer:
        case WWiseOptions.ContainerType.SequenceContainer:
        case WWiseOptions.ContainerType.BlendContainer:
          WriteEndContainer();
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Opens a container element with a new ID and ShortID and writes its comment, plus its bus
    /// routing from schema 62 for anything but a folder, all before ChildrenList. Clearing
    /// m_itemRefs makes the switch grouping list cover only this container's sounds.
    /// </summary>
    void WriteStartContainer(string type, Guid workUnitID)
    {
      m_writer.WriteStartElement(type);
      m_writer.WriteAttributeString("Name", m_containerName);
      Guid guid = Guid.NewGuid();
      WriteGUID(guid);
      m_writer.WriteAttributeString("ShortID", MakeShortID(guid).ToString());

      WriteComment(m_options.Comments.ContainerComment);

      //Wwise 2019 added Bus Routing to folders
      if (m_schemaVersion >= 62 && type != "Folder")
      {
        // From schema 62 the routing goes before the children; below that WriteEndContainer or
        // WriteEndSwitch writes it after them.
        WriteBusRouting();
      }

      //Create a list of references for the grouping behavior of the switch
      m_itemRefs.Clear();

      m_writer.WriteStartElement("ChildrenList");

      // Either the container or its sounds become event targets, never both: random, switch and
      // blend containers get the event here, while with None, Folder or ActorMixer each sound gets
      // its own.
      if (m_options.CreateEvents && !SoundIsTopObject())
      {
        //If this is a folder, this is not a top object and will be added later with the sounds inside
        m_topAudioObjects.Add(new ObjectRef(m_containerName, guid, workUnitID));
      }

    }

    /// <summary>
    /// Closes only ChildrenList and the folder element; folders get no conversion info and no
    /// end-side bus routing.
    /// </summary>
    void WriteEndFolder()
    {
      //End folder children list
      m_writer.WriteEndElement();
      //End folder
      m_writer.WriteEndElement();
    }
    /// <summary>
    /// Writes a RandomSequenceContainer whose RandomOrSequence property is set to 0, and records
    /// the container as an event target whenever events are enabled.
    /// </summary>
    void WriteStartSequence(Guid workUnitID)
    {
      m_writer.WriteStartElement("RandomSequenceContainer");
      m_writer.WriteAttributeString("Name", m_containerName);
      Guid guid = Guid.NewGuid();
      WriteGUID(guid);
      m_writer.WriteAttributeString("ShortID", MakeShortID(guid).ToString());
      WriteComment(m_options.Comments.ContainerComment);

      //Write a fake random or sequence property
      //If we don't do that, Wwise will not generate it and thus play objects referencing this object will assume
      //That this is a random container, and since the default play type for random container is step, only the first
      //sound will play
      m_writer.WriteStartElement("PropertyList");
      m_writer.WriteStartElement("Property");
      m_writer.WriteAttributeString("Name", "RandomOrSequence");
      m_writer.WriteAttributeString("Type", "int16");
      m_writer.WriteStartElement("ValueList");
      m_writer.WriteStartElement("Value");
      m_writer.WriteAttributeString("Platform", "Linked");
      //0 is for sequence
      m_writer.WriteString("0");
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();

      // From schema 62 the bus routing sits before ChildrenList; below 62 WriteEndContainer writes
      // it after the children.
      if (m_schemaVersion >= 62)
      {
        WriteBusRouting();
      }

      m_writer.WriteStartElement("ChildrenList");

      if (m_options.CreateEvents)
      {
        m_topAudioObjects.Add(new ObjectRef(m_containerName, guid, workUnitID));
      }
    }

    /// <summary>
    /// Closes ChildrenList, writes bus routing after the children when the schema is below 62,
    /// writes conversion info, then closes the container; used for actor-mixer, random, sequence
    /// and blend containers.
    /// </summary>
    void WriteEndContainer()
    {

      m_writer.WriteEndElement();

      if (m_schemaVersion < 62)
      {
        WriteBusRouting();
      }

      WriteConversionInfo();
      //End the container
      m_writer.WriteEndElement();
    }
    /// <summary>
    /// Closes like WriteEndContainer, then appends GroupingInfo that lists each sound in m_itemRefs
    /// as a GroupingBehavior, in the order the sounds were written.
    /// </summary>
    void WriteEndSwitch()
    {
      m_writer.WriteEndElement();

      if (m_schemaVersion < 62)
      {
        WriteBusRouting();
      }

      WriteConversionInfo();

      //Grouping Info
      m_writer.WriteStartElement("GroupingInfo");

      //This fake 'GroupingInfo' is to be compatible with shema >= 94
      if (m_schemaVersion < 94)
      {
        // Below schema 94 GroupRef and DefaultSwitchRef placeholders with empty names are written;
        // from 94 they are left out.
        m_writer.WriteStartElement("GroupRef");
        m_writer.WriteAttributeString("Name", "");
        WriteGUID(Guid.Empty);
        m_writer.WriteEndElement();

        m_writer.WriteStartElement("DefaultSwitchRef");
        m_writer.WriteAttributeString("Name", "");
        WriteGUID(Guid.Empty);
        m_writer.WriteEndElement();
      }

      //Write all grouping behaviors
      m_writer.WriteStartElement("GroupingBehaviorList");
      // m_itemRefs holds the sounds written since the last WriteStartContainer cleared it.
      foreach (ItemRef itemRef in m_itemRefs)
      {
        m_writer.WriteStartElement("GroupingBehavior");
        m_writer.WriteStartElement("ItemRef");
        m_writer.WriteAttributeString("Name", itemRef.m_name);
        WriteGUID(itemRef.m_Guid);
        m_writer.WriteEndElement();
        m_writer.WriteEndElement();
      }
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();

      //End switch
      m_writer.WriteEndElement();
    }

    /// <summary>
    /// From schema 62 writes a ReferenceList with an OutputBus ObjectRef; below that it writes a
    /// BusRouting element that always names Master Audio Bus. When BusName is set, the bus is
    /// looked up in m_busses, and a name missing from the map throws KeyNotFoundException out of
    /// the export.
    /// </summary>
    void WriteBusRouting()
    {
      if (m_schemaVersion >= 62)
      {
        m_writer.WriteStartElement("ReferenceList");
        m_writer.WriteStartElement("Reference");
        m_writer.WriteAttributeString("Name", "OutputBus");
        m_writer.WriteStartElement("ObjectRef");
        // Both exports load m_busses; with no BusName the routing goes to the Master Audio Bus,
        // which needs m_guidMasterAudioBus and m_guidDefaultWorkUnit to have been read first.
        if (m_busses == null || m_options.BusName == "")
        {
          //Write Master Audio Bus
          m_writer.WriteAttributeString("Name", "Master Audio Bus");
          WriteGUID(m_guidMasterAudioBus);
          WriteWorkUnitID();
        }
        else
        {
          //Find the bus ID that matches the name the user picked
          WwiseUtils.BusInfo bus = m_busses[m_options.BusName];
          m_writer.WriteAttributeString("Name", bus.BusName);
          WriteGUID(bus.BusID);
          // A chosen bus carries its own work unit ID, while the master bus uses the one read from
          // the master-mixer file.
          m_writer.WriteAttributeString("WorkUnitID", "{" + bus.WorkUnitID.ToString() + "}");
        }

        m_writer.WriteEndElement();
        m_writer.WriteEndElement();
        m_writer.WriteEndElement();
      }
      else
      {
        //Write Master Audio Bus
        m_writer.WriteStartElement("BusRouting");
        m_writer.WriteAttributeString("Name", "Master Audio Bus");
        WriteGUID(m_guidMasterAudioBus);
        m_writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Writes a ConversionInfo pointing at the settings read from the project only when the schema
    /// is below 69; from 69 on it writes nothing.
    /// </summary>
    void WriteConversionInfo()
    {
      if (m_schemaVersion < 69)
      {
        m_writer.WriteStartElement("ConversionInfo");
        m_writer.WriteStartElement("ConversionRef");
        m_writer.WriteAttributeString("Name", "Default Conversion Settings");
        WriteGUID(m_guidDefaultConversionSettings);
        m_writer.WriteEndElement();
        m_writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Shared by work units, containers, sounds and sources, each passing its own text from the
    /// options.
    /// </summary>
    void WriteComment(string comment)
    {
      if (comment != "")
      {
        m_writer.WriteStartElement("Comment");
        // The text is escaped for XML. An empty string writes no Comment element.
        m_writer.WriteString(comment);
        m_writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Each ShortID is computed from the same GUID that was just written as the element's ID.
    /// </summary>
    uint MakeShortID(Guid guid)
    {
      return ShortIDGenerator.Compute(guid);
    }

    /// <summary>
    /// Writes one Sound with a single SFX AudioFileSource for the file, named after the file
    /// without its extension, plus volume, pitch, lowpass and highpass properties. The source GUID
    /// is kept so ActiveSourceList can point at it. The sound always joins m_itemRefs for switch
    /// grouping, and joins the event targets only when sounds are top objects.
    /// </summary>
    void WriteSound(string fileName, Guid workUnitID)
    {
      string name = Path.GetFileNameWithoutExtension(fileName);

      //Write the object. The types are different depending on versions. This is easier to determine once we have the Guid
      m_writer.WriteStartElement("Sound");
      m_writer.WriteAttributeString("Name", name);

      Guid guid = Guid.NewGuid();
      WriteGUID(guid);
      m_writer.WriteAttributeString("ShortID", MakeShortID(guid).ToString());

      //Only Wwise 2017 and below did not have sound type defined
      if (m_schemaVersion < 80)
      {
        m_writer.WriteAttributeString("Type", "SoundFX");
      }

      //Add the sound to the item reference for grouping behaviors and later references
      m_itemRefs.Add(new ItemRef(name, guid));
      if (m_options.CreateEvents && SoundIsTopObject())
      {
        m_topAudioObjects.Add(new ObjectRef(name, guid, workUnitID));
      }

      WriteComment(m_options.Comments.SoundComment);

      m_writer.WriteStartElement("PropertyList");
      // Volume uses the invariant culture so it is written with a decimal point whatever the
      // machine's locale; the voice defaults serve SFX sounds as well.
      WriteProperty("Volume", "Real64", m_options.DefaultVoiceVolume.ToString(System.Globalization.CultureInfo.InvariantCulture));
      WriteProperty("Pitch", "int32", m_options.DefaultVoicePitch.ToString());
      WriteProperty("Lowpass", "int16", m_options.DefaultVoiceLPF.ToString());
      WriteProperty("Highpass", "int16", m_options.DefaultVoiceHPF.ToString());
      m_writer.WriteEndElement();

      // Placement follows the schema: bus routing goes before ChildrenList from 62 and after the
      // sources below 62.
      if (m_schemaVersion >= 62)
      {
        WriteBusRouting();
      }

      m_writer.WriteStartElement("ChildrenList");

      //The source

      //<AudioFileSource Name="SoundName" ShortID="199711075">
      //  <Language>SFX</Language>
      //  <AudioFile>SoundName.wav</AudioFile>
      //</AudioFileSource>
      m_writer.WriteStartElement("AudioFileSource");
      m_writer.WriteAttributeString("Name", name);
      guid = Guid.NewGuid();
      Guid sourceUniqueGuid = guid;
      WriteGUID(guid);
      m_writer.WriteAttributeString("ShortID", MakeShortID(guid).ToString());
      WriteComment(m_options.Comments.AudioSourceComment);
      m_writer.WriteStartElement("Language");
      // SFX sources always use the SFX language.
      m_writer.WriteString("SFX");
      m_writer.WriteEndElement();
      m_writer.WriteStartElement("AudioFile");
      // AudioFile holds only the file name, matching the copy placed directly in Originals\sfx.
      m_writer.WriteString(Path.GetFileName(fileName));
      m_writer.WriteEndElement();

      m_writer.WriteEndElement();
      m_writer.WriteEndElement();

      if (m_schemaVersion < 62)
      {
        WriteBusRouting();
      }

      WriteConversionInfo();

      //All sources are active for SFX
      m_writer.WriteStartElement("ActiveSourceList");
      // The single active source refers back to the AudioFileSource through sourceUniqueGuid.
      m_writer.WriteStartElement("ActiveSource");
      m_writer.WriteAttributeString("Name", name);
      WriteGUID(sourceUniqueGuid);
      m_writer.WriteAttributeString("Platform", "Linked");
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();

      //End original element
      m_writer.WriteEndElement();
    }

    /// <summary>
    /// Writes one Sound for a dialogue row, with one AudioFileSource for each language whose path
    /// is not empty. The sound is named after the first language's file, and IsVoice and
    /// VirtualVoiceQueueBehavior are added to the properties. The sound joins m_itemRefs, and joins
    /// the event targets only when sounds are top objects.
    /// </summary>
    void WriteSoundForDialogue(Dictionary<string, string> file, Dictionary<string, FileExtraData> fileExtraData, Guid workUnitID)
    {
      string name = Path.GetFileNameWithoutExtension(file.Values.First());

      // The whole row is skipped when the first key's path is empty, even if other languages have
      // files, e.g. {en: "", fr: "l01.wav"} writes nothing.
      if (name == "")
      {
        //Skip this sound since we don't have a file name (we may have undefined sources for several languages
        return;
      }

      //Write the object
      m_writer.WriteStartElement("Sound");
      m_writer.WriteAttributeString("Name", name);

      Guid myGuid = Guid.NewGuid();
      WriteGUID(myGuid);
      m_writer.WriteAttributeString("ShortID", MakeShortID(myGuid).ToString());

      //Add the sound to the item reference for grouping behaviors and later references
      m_itemRefs.Add(new ItemRef(name, myGuid));
      if (m_options.CreateEvents && SoundIsTopObject())
      {
        m_topAudioObjects.Add(new ObjectRef(name, myGuid, workUnitID));
      }

      WriteComment(m_options.Comments.SoundComment);

      m_writer.WriteStartElement("PropertyList");
      WriteProperty("IsVoice", "bool", "True");
      WriteProperty("VirtualVoiceQueueBehavior", "int16", "1");
      WriteProperty("Volume", "Real64", m_options.DefaultVoiceVolume.ToString(System.Globalization.CultureInfo.InvariantCulture));
      WriteProperty("Pitch", "int32", m_options.DefaultVoicePitch.ToString());
      WriteProperty("Lowpass", "int16", m_options.DefaultVoiceLPF.ToString());
      WriteProperty("Highpass", "int16", m_options.DefaultVoiceHPF.ToString());
      m_writer.WriteEndElement();

      if (m_schemaVersion >= 62)
      {
        WriteBusRouting();
      }

      m_writer.WriteStartElement("ChildrenList");

      //The sources
      Dictionary<string, Guid> sourceToGuid = new Dictionary<string, Guid>();
      // sourceToLanguage maps each language to its path for the ActiveSourceList pass; a GUID is
      // made for every language even when no source is written for it.
      Dictionary<string, string> sourceToLanguage = new Dictionary<string, string>();
      foreach (string language in file.Keys)
      {
        string fileName = file[language];

        myGuid = Guid.NewGuid();
        Guid sourceGuid = myGuid;
        sourceToGuid.Add(language, sourceGuid);
        sourceToLanguage.Add(language, fileName);

        FileExtraData thisFileExtraData = null;
        // Extra data is optional per language; without it the source keeps the default source
        // comment.
        if (fileExtraData.Keys.Contains(language))
        {
          thisFileExtraData = fileExtraData[language];
        }

        if (fileName != "")
        {
          m_writer.WriteStartElement("AudioFileSource");
          m_writer.WriteAttributeString("Name", Path.GetFileNameWithoutExtension(fileName));
          WriteGUID(myGuid);
          m_writer.WriteAttributeString("ShortID", MakeShortID(myGuid).ToString());

          string comment = m_options.Comments.AudioSourceComment;
          // With DialogueDataInComments the comment becomes "Character: ScriptLine", just the
          // line, or "Character: " as available, e.g. Ann and Hello give "Ann: Hello"; with
          // neither it is empty and no Comment element is written.
          if (m_options.DialogueDataInComments && thisFileExtraData != null)
          {
            comment = "";
            if (!string.IsNullOrWhiteSpace(thisFileExtraData.ScriptLine))
            {
              comment = thisFileExtraData.ScriptLine;
            }
            if (!string.IsNullOrWhiteSpace(thisFileExtraData.Character))
            {
              comment = thisFileExtraData.Character + ": " + comment;
            }
          }

          WriteComment(comment);

          m_writer.WriteStartElement("Language");
          // The language is the dictionary key, which matches the Originals\Voices subfolder the
          // file was copied into.
          m_writer.WriteString(language);
          m_writer.WriteEndElement();
          m_writer.WriteStartElement("AudioFile");
          m_writer.WriteString(Path.GetFileName(fileName));
          m_writer.WriteEndElement();

          m_writer.WriteEndElement();
        }
      }

      m_writer.WriteEndElement();

      if (m_schemaVersion < 62)
      {
        WriteBusRouting();
      }

      WriteConversionInfo();

      //Return active sources
      m_writer.WriteStartElement("ActiveSourceList");
      // Lists one active source per language in the same order, skipping empty paths that wrote no
      // source and reusing the GUIDs made above.
      foreach (string language in file.Keys)
      {
        if (sourceToLanguage[language] != "")
        {
          m_writer.WriteStartElement("ActiveSource");
          m_writer.WriteAttributeString("Name", Path.GetFileNameWithoutExtension(sourceToLanguage[language]));
          WriteGUID(sourceToGuid[language]);
          m_writer.WriteAttributeString("Platform", "Linked");
          m_writer.WriteEndElement();
        }
      }
      m_writer.WriteEndElement();

      //End original element
      m_writer.WriteEndElement();
    }

    /// <summary>
    /// Writes Events\&lt;name&gt;.wwu with one Event per entry in m_topAudioObjects, in the order
    /// they were recorded; the writer creates the file or overwrites an existing one.
    /// </summary>
    void WriteEventWorkUnit(string name, List<ObjectRef> topAudioObjects)
    {
      //Create a new work unit
      string path = m_exportFolder + @"\Events\" + name + ".wwu";
      CreateXMLFile(path);

      //<?xml version="1.0" encoding="utf-8"?>
      //<WwiseDocument Type="WorkUnit" ID="{949D08A1-79B9-4866-BDC5-D3A2763C5454}" SchemaVersion="90">
      //  <AudioObjects>
      //    <WorkUnit Name="New_Work_Unit" ID="{A09EB6AE-E357-4E6B-A8F8-494391661EF8}" PersistMode="Standalone">
      //      <ChildrenList>

      m_writer.WriteStartDocument();
      m_writer.WriteStartElement("WwiseDocument");
      m_writer.WriteAttributeString("Type", "WorkUnit");

      Guid guidWU = Guid.NewGuid();
      m_writer.WriteAttributeString("ID", "{" + guidWU.ToString() + "}");
      m_writer.WriteAttributeString("SchemaVersion", m_schemaVersion.ToString());

      m_writer.WriteStartElement("Events");

      m_writer.WriteStartElement("WorkUnit");
      m_writer.WriteAttributeString("Name", m_options.NewWorkUnitName);
      // The event work unit reuses guidWU as its element ID, as the actor-mixer work units do.
      m_writer.WriteAttributeString("ID", "{" + guidWU.ToString() + "}");
      m_writer.WriteAttributeString("PersistMode", "Standalone");

      WriteComment(m_options.Comments.WorkUnitComment);

      m_writer.WriteStartElement("ChildrenList");

      // Each entry carries the ID of the work unit that holds its object, so an event can point
      // into any of the files written before.
      foreach (ObjectRef topObject in m_topAudioObjects)
      {
        WriteEvent(topObject.m_name, topObject.m_Guid, topObject.m_workUnitGuid);
      }

      m_writer.WriteEndElement();
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();

      m_writer.WriteEndDocument();
      m_writer.Close();
    }
    /// <summary>
    /// Writes an Event with one Action of ActionType 1 that targets the object by name, ID and work
    /// unit ID. Spaces in the event name become underscores, e.g. "Door Open" gives Door_Open,
    /// while the target ObjectRef keeps the name as given.
    /// </summary>
    void WriteEvent(string name, Guid audioObjectID, Guid workUnitID)
    {
      //<Event Name="EventName" ID="{4439D5D2-EAF8-F34B-BFCE-F9F0C13DE803}">
      //  <ChildrenList>
      //    <Action Name="" ID="{FA65961F-6E36-421B-9A31-000439D3B429}" ShortID="0">
      //      <PropertyList>
      //        <Property Name="ActionType" Type="int16" Value="1" />
      //      </PropertyList>
      //      <ReferenceList>
      //        <Reference Name="Target">
      //          <ObjectRef Name="ObjectName" ID="{720512FA-5080-FD46-AAA8-029A63E3D5F2}" WorkUnitID="{076CC837-012F-F44D-BB89-0AA350EF945D}" />
      //        </Reference>
      //      </ReferenceList>
      //    </Action>
      //  </ChildrenList>
      //</Event>

      m_writer.WriteStartElement("Event");
      m_writer.WriteAttributeString("Name", name.Replace(' ', '_'));
      // The event gets a new ID but no ShortID; its action below gets both.
      m_writer.WriteAttributeString("ID", "{" + Guid.NewGuid().ToString() + "}");

      m_writer.WriteStartElement("ChildrenList");

      m_writer.WriteStartElement("Action");
      m_writer.WriteAttributeString("Name", "");

      Guid actionID = Guid.NewGuid();
      WriteGUID(actionID);
      m_writer.WriteAttributeString("ShortID", MakeShortID(actionID).ToString());

      m_writer.WriteStartElement("PropertyList");
      WriteProperty("ActionType", "int16", "1");
      m_writer.WriteEndElement();

      m_writer.WriteStartElement("ReferenceList");

      m_writer.WriteStartElement("Reference");
      m_writer.WriteAttributeString("Name", "Target");

      m_writer.WriteStartElement("ObjectRef");
      m_writer.WriteAttributeString("Name", name);
      m_writer.WriteAttributeString("ID", "{" + audioObjectID.ToString() + "}");
      m_writer.WriteAttributeString("WorkUnitID", "{" + workUnitID.ToString() + "}");
      m_writer.WriteEndElement();

      m_writer.WriteEndElement();

      m_writer.WriteEndElement();
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();
    }

    /// <summary>
    /// True for None, Folder and ActorMixer, where each sound is an event target; for the other
    /// container types the container is the target.
    /// </summary>
    bool SoundIsTopObject()
    {
      return m_options.TypeOfContainer == WWiseOptions.ContainerType.None ||
        m_options.TypeOfContainer == WWiseOptions.ContainerType.Folder ||
        m_options.TypeOfContainer == WWiseOptions.ContainerType.ActorMixer;
    }

    /// <summary>
    /// Writes a Property with its name and type and a ValueList holding one Value element with no
    /// Platform attribute.
    /// </summary>
    void WriteProperty(string name, string type, string value)
    {
      m_writer.WriteStartElement("Property");
      m_writer.WriteAttributeString("Name", name);
      m_writer.WriteAttributeString("Type", type);
      m_writer.WriteStartElement("ValueList");
      m_writer.WriteStartElement("Value");
      m_writer.WriteString(value);
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();
      m_writer.WriteEndElement();
    }

    /// <summary>
    /// Every ID attribute is written in braces around the Guid's default lowercase hyphenated form.
    /// </summary>
    void WriteGUID(Guid guid)
    {
      m_writer.WriteAttributeString("ID", "{" + guid.ToString() + "}");
    }
    /// <summary>
    /// Writes the master-mixer work unit ID read by GetMasterAudioBusID.
    /// </summary>
    void WriteWorkUnitID()
    {
      m_writer.WriteAttributeString("WorkUnitID", "{" + m_guidDefaultWorkUnit.ToString() + "}");
    }

    /// <summary>
    /// Opens a UTF-8 writer on the path, creating or overwriting the file, with two-space
    /// indentation. Only the first failure's message is kept in m_fileError; later failures still
    /// swap in a writer on Stream.Null but leave that message as it is.
    /// </summary>
    void CreateXMLFile(string name)
    {
      try
      {
        //Create a new XML file
        m_writer = new XmlTextWriter(name, System.Text.Encoding.UTF8);
      }
      catch
      {
        // Callers go on writing, into nothing; the export then fails naming this file.
        if (m_fileError == null)
          m_fileError = "Unable to create the file '" + name + "'. Please make sure its folder exists and that you have access rights.";
        m_writer = new XmlTextWriter(System.IO.Stream.Null, System.Text.Encoding.UTF8);
        return;
      }

      //Open the file
      m_writer.Formatting = Formatting.Indented;
      m_writer.Indentation = 2;
    }

    /// <summary>
    /// Name and ID of a written sound, listed under GroupingBehaviorList when a switch is closed.
    /// </summary>
    class ItemRef
    {
      public string m_name;
      public Guid m_Guid;

      public ItemRef(string name, Guid guid)
      {
        m_name = name;
        m_Guid = guid;
      }
    }
    /// <summary>
    /// Target of an event: the object's name and ID, plus the ID of the work unit that holds it.
    /// </summary>
    class ObjectRef
    {
      public string m_name;
      public Guid m_Guid;
      public Guid m_workUnitGuid;

      public ObjectRef(string name, Guid ID, Guid workUnitID)
      {
        m_name = name;
        m_Guid = ID;
        m_workUnitGuid = workUnitID;
      }
    }
  }
}
