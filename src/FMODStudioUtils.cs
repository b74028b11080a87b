/*
 * Reads FMOD Studio project folders to find their format version and to list banks, bank folders,
 * event folders and audio folders as name-to-GUID maps sorted by name. GetProjectVersion inspects
 * the root of the project XML. Each list method calls it first and picks a layout by version: from
 * 1.7, one XML metadata file per object under MetaData; for most older projects, file names of the
 * form "name {guid}.ext". The list methods return null when no version is found, or when any
 * single metadata file fails to load or parse. Names read from properties or file names are added
 * only if not yet present, so the first GUID found wins.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;

namespace syleVel
{
    public static class FMODStudioUtils
    {
        /// <summary>
        /// Bounds of the supported project versions, from 1.2 through 2.0.
        /// </summary>
        public static Version LatestVersionSupported = new Version(2, 0, 0);
        public static Version OldestVersionSupported = new Version(1, 2, 0);

        /// <summary>
        /// Each is built with a build number of 0, so equality with one of them holds only for a
        /// version with build 0 and no revision.
        /// </summary>
        public static Version Version_2_0 = new Version(2, 0, 0);
        public static Version Version_1_10 = new Version(1, 10, 0);
        public static Version Version_1_9 = new Version(1, 9, 0);
        public static Version Version_1_8 = new Version(1, 8, 0);
        public static Version Version_1_7 = new Version(1, 7, 0);
        public static Version Version_1_6 = new Version(1, 6, 0);
        public static Version Version_1_5 = new Version(1, 5, 0);
        public static Version Version_1_4 = new Version(1, 4, 0);
        public static Version Version_1_3 = new Version(1, 3, 0);
        public static Version Version_1_2 = new Version(1, 2, 0);

        /// <summary>
        /// Returns null when the file is missing, fails to load, has a root other than "objects",
        /// has a first attribute that cannot be parsed, or has a first attribute that is neither
        /// recognized name. A root with no attributes also ends up in the catch.
        /// </summary>
        public static Version GetProjectVersion(string projectPath)
        {
            Version version = null;

            if (File.Exists(projectPath))
            {
                XmlDocument projectDoc = new XmlDocument();

                try
                {
                    projectDoc.Load(projectPath);

                    XmlNode rootNode = projectDoc.DocumentElement;
                    if (rootNode == null)
                        return null;

                    if (!rootNode.Name.Equals("objects"))
                        return null;

                    // Only the first attribute of the root element is checked.
                    // "managedObjectVersionString" marks the 1.2 layout. Otherwise the first 7
                    // characters of the serializationModel value are dropped before the rest is
                    // parsed as a version; 1.4 projects are written as model 01.03.01.
                    if (rootNode.Attributes[0].Name == "managedObjectVersionString")
                        version = Version_1_2;
                    else if (rootNode.Attributes[0].Name == "serializationModel")
                        version = new Version(rootNode.Attributes[0].Value.Remove(0, 7));
                    // Version parsing ignores leading zeros, so a remainder of "01.03.01" equals
                    // 1.3.1 and is renumbered to 1.4.0.
                    if (version == new Version(1, 3, 1))
                        version = Version_1_4;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return version;
        }

        /// <summary>
        /// Returns true only when the file loads as XML, the root is "objects", and its first
        /// attribute is one of the two names GetProjectVersion recognizes. There is no File.Exists
        /// check here; a missing file throws inside Load and yields false.
        /// </summary>
        public static bool IsValidProject(string fileName)
        {
            XmlDocument projectDoc = new XmlDocument();

            try
            {
                projectDoc.Load(fileName);

                XmlNode rootNode = projectDoc.DocumentElement;
                if (rootNode == null)
                    return false;

                if (!rootNode.Name.Equals("objects"))
                    return false;

                if (rootNode.Attributes[0].Name == "managedObjectVersionString" || rootNode.Attributes[0].Name == "serializationModel")
                    return true;
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Written as the negation of the 1.6 test, so it is its exact complement: 1.5.9 gives
        /// true, while 1.6.0 and 2.0 give false.
        /// </summary>
        public static bool IsLowerThanVersion_1_6(Version version)
        {
            return !(version >= Version_1_6);
        }

        /// <summary>
        /// Versions are ordered, so 2.1 or 1.7.5 count as 1.7 and over too.
        /// </summary>
        public static bool IsEqualOrOverVersion_1_7(Version version)
        {
            return version >= Version_1_7;
        }

        /// <summary>
        /// True for 1.8.0 and above, such as 2.0. GetAudioFolders uses it to choose the Asset
        /// layout.
        /// </summary>
        public static bool IsEqualOrOverVersion_1_8(Version version)
        {
            return version >= Version_1_8;
        }

        /// <summary>
        /// From 1.7, each *.xml under MetaData\Bank describes one object; only objects of class
        /// Bank or MasterBank add entries. Before 1.7, names and GUIDs come from the *.bank file
        /// names in the Banks folder. Both paths call Directory.GetFiles on a folder beside the
        /// project file, which throws if that folder is absent.
        /// </summary>
        public static SortedDictionary<string, Guid> GetBanks(string projectPath)
        {
            Version version = GetProjectVersion(projectPath);

            if (version == null)
                return null;

            SortedDictionary<string, Guid> banks = new SortedDictionary<string, Guid>();

            if (IsEqualOrOverVersion_1_7(version))
            {
                string[] files = Directory.GetFiles(Path.GetDirectoryName(projectPath) + "\\MetaData\\Bank", "*.xml");

                for (int i = 0; i < files.Length; ++i)
                {
                    XmlDocument document = new XmlDocument();

                    try
                    {
                        document.Load(files[i]);

                        XmlNode rootNode = document.DocumentElement;
                        // A file without a root or without an "object" child fails the whole call
                        // with null, not just that file.
                        if (rootNode == null)
                            return null;

                        XmlNode objectNode = rootNode.SelectSingleNode("object");
                        if (objectNode == null)
                            return null;

                        if (objectNode.Attributes["class"].Value == "Bank" || objectNode.Attributes["class"].Value == "MasterBank")
                        {
                            // The id holds a GUID in braces. GetFileName keeps the text after any
                            // path separator, and Substring(1, Length - 2) cuts the first and last
                            // characters, so "{G}" leaves G for Guid.Parse.
                            string name = Path.GetFileName(objectNode.Attributes["id"].Value);
                            name = name.Substring(1, name.Length - 2);
                            Guid guid = Guid.Parse(name);

                            // Only the property named "name" supplies the key; other properties
                            // are skipped.
                            foreach (XmlNode propertyNode in objectNode.SelectNodes("property"))
                            {
                                if (propertyNode.Attributes["name"].Value == "name")
                                {
                                    string bankName = propertyNode.SelectSingleNode("value").InnerText;

                                    Guid temp = Guid.Empty;
                                    // Keeps the first GUID for a repeated name instead of letting
                                    // Add throw.
                                    if (!banks.TryGetValue(bankName, out temp))
                                        banks.Add(bankName, guid);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
            else
            {
                string[] files = Directory.GetFiles(Path.GetDirectoryName(projectPath) + "\\Banks", "*.bank");

                foreach (string file in files)
                {
                    string fileName = Path.GetFileName(file);
                    string fileNameNoGuid = fileName;
                    int braceIndex = fileName.IndexOf("{");

                    // Substring(0, braceIndex - 1) stops one character before the brace, dropping
                    // the separator in front of it, so "Music {G}.bank" gives "Music".
                    fileName = fileName.Substring(0, braceIndex - 1);
                    // The GUID text starts after the brace. Its length leaves out the trailing
                    // "}.bank", which is six characters, so only G is parsed.
                    fileNameNoGuid = fileNameNoGuid.Substring(braceIndex + 1, fileNameNoGuid.Length - braceIndex - 1 - 6);

                    Guid guid = Guid.Parse(fileNameNoGuid);

                    Guid temp = Guid.Empty;
                    if (!banks.TryGetValue(fileName, out temp))
                        banks.Add(fileName, guid);
                }
            }

            return banks;
        }

        /// <summary>
        /// Uses the same per-file scan as GetBanks, over MetaData\BankFolder with classes
        /// BankFolder and MasterBankFolder. Projects older than 1.7 get an empty map.
        /// </summary>
        public static SortedDictionary<string, Guid> GetBankFolders(string projectPath)
        {
            Version version = GetProjectVersion(projectPath);

            if (version == null)
                return null;

            SortedDictionary<string, Guid> banks = new SortedDictionary<string, Guid>();

            if (IsEqualOrOverVersion_1_7(version))
            {
                string[] files = Directory.GetFiles(Path.GetDirectoryName(projectPath) + "\\MetaData\\BankFolder", "*.xml");

                for (int i = 0; i < files.Length; ++i)
                {
                    XmlDocument document = new XmlDocument();

                    try
                    {
                        document.Load(files[i]);

                        XmlNode rootNode = document.DocumentElement;
                        if (rootNode == null)
                            return null;

                        XmlNode objectNode = rootNode.SelectSingleNode("object");
                        if (objectNode == null)
                            return null;

                        if (objectNode.Attributes["class"].Value == "BankFolder" || objectNode.Attributes["class"].Value == "MasterBankFolder")
                        {
                            string name = Path.GetFileName(objectNode.Attributes["id"].Value);
                            name = name.Substring(1, name.Length - 2);
                            Guid guid = Guid.Parse(name);

                            XmlNodeList propertyNodes = objectNode.SelectNodes("property");

                            // Master Bank Folder doesn't have a 'name' property 
                            if (propertyNodes.Count == 0)
                            {
                                // An object with no property nodes at all is stored under the
                                // fixed key "MasterBankFolder". This Add has no duplicate check,
                                // so a second such file throws inside the try and the call returns
                                // null.
                                banks.Add("MasterBankFolder", guid);
                            }
                            else
                            {
                                foreach (XmlNode propertyNode in propertyNodes)
                                {
                                    if (propertyNode.Attributes["name"].Value == "name")
                                    {
                                        string bankName = propertyNode.SelectSingleNode("value").InnerText;

                                        Guid temp = Guid.Empty;
                                        if (!banks.TryGetValue(bankName, out temp))
                                            banks.Add(bankName, guid);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }

            return banks;
        }

        /// <summary>
        /// Event folders use the same scheme: from 1.7, MetaData\EventFolder XML files with classes
        /// EventFolder and MasterEventFolder; otherwise the *.folder file names in the Folders
        /// directory.
        /// </summary>
        public static SortedDictionary<string, Guid> GetEventFolders(string projectPath)
        {
            Version version = GetProjectVersion(projectPath);

            if (version == null)
                return null;

            SortedDictionary<string, Guid> foldersList = new SortedDictionary<string, Guid>();

            if (IsEqualOrOverVersion_1_7(version))
            {
                string[] files = Directory.GetFiles(Path.GetDirectoryName(projectPath) + "\\MetaData\\EventFolder", "*.xml");

                for (int i = 0; i < files.Length; ++i)
                {
                    XmlDocument document = new XmlDocument();

                    try
                    {
                        document.Load(files[i]);

                        XmlNode rootNode = document.DocumentElement;
                        if (rootNode == null)
                            return null;

                        XmlNode objectNode = rootNode.SelectSingleNode("object");
                        if (objectNode == null)
                            return null;

                        if (objectNode.Attributes["class"].Value == "EventFolder" || objectNode.Attributes["class"].Value == "MasterEventFolder")
                        {
                            string name = Path.GetFileName(objectNode.Attributes["id"].Value);
                            name = name.Substring(1, name.Length - 2);
                            Guid guid = Guid.Parse(name);

                            foreach (XmlNode propertyNode in objectNode.SelectNodes("property"))
                            {
                                if (propertyNode.Attributes["name"].Value == "name")
                                {
                                    string folderName = propertyNode.SelectSingleNode("value").InnerText;

                                    Guid temp = Guid.Empty;
                                    if (!foldersList.TryGetValue(folderName, out temp))
                                        foldersList.Add(folderName, guid);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
            else
            {
                string[] files = Directory.GetFiles(Path.GetDirectoryName(projectPath) + "\\Folders", "*.folder");

                foreach (string file in files)
                {
                    string fileName = Path.GetFileName(file);
                    string fileNameNoGuid = fileName;
                    int braceIndex = fileName.IndexOf("{");

                    fileName = fileName.Substring(0, braceIndex - 1);
                    // Here the trailing text cut off is "}.folder", which is eight characters.
                    fileNameNoGuid = fileNameNoGuid.Substring(braceIndex + 1, fileNameNoGuid.Length - braceIndex - 1 - 8);

                    Guid guid = Guid.Parse(fileNameNoGuid);

                    Guid temp = Guid.Empty;
                    if (!foldersList.TryGetValue(fileName, out temp))
                        foldersList.Add(fileName, guid);
                }
            }

            return foldersList;
        }

        /// <summary>
        /// There are three layouts. From 1.8, asset metadata under MetaData\Asset, keyed by asset
        /// path. At a version equal to 1.7.0, audio bin metadata under MetaData\AudioFolder, keyed
        /// by name. For any other version, the *.binfolder file names under "Audio Bin".
        /// </summary>
        public static SortedDictionary<string, Guid> GetAudioFolders(string projectPath)
        {
            Version version = GetProjectVersion(projectPath);

            if (version == null)
                return null;

            SortedDictionary<string, Guid> audioFolderList = new SortedDictionary<string, Guid>();

            if (IsEqualOrOverVersion_1_8(version))
            {
                string[] files = Directory.GetFiles(Path.GetDirectoryName(projectPath) + "\\MetaData\\Asset", "*.xml");

                for (int i = 0; i < files.Length; ++i)
                {
                    XmlDocument document = new XmlDocument();

                    try
                    {
                        document.Load(files[i]);

                        XmlNode rootNode = document.DocumentElement;
                        if (rootNode == null)
                            return null;

                        XmlNode objectNode = rootNode.SelectSingleNode("object");
                        if (objectNode == null)
                            return null;

                        if (objectNode.Attributes["class"].Value == "EncodableAsset" || objectNode.Attributes["class"].Value == "MasterAssetFolder")
                        {
                            // Unlike the other readers, the id is used without Path.GetFileName.
                            // The braces are still cut off before parsing.
                            string name = objectNode.Attributes["id"].Value;
                            name = name.Substring(1, name.Length - 2);
                            Guid guid = Guid.Parse(name);


                            if (objectNode.Attributes["class"].Value == "MasterAssetFolder")
                            {
                                // The master folder is stored under the fixed key "Main Folder",
                                // whatever its properties hold.
                                audioFolderList.Add("Main Folder", guid);
                            }
                            else
                            {
                                foreach (XmlNode propertyNode in objectNode.SelectNodes("property"))
                                {
                                    if (propertyNode.Attributes["name"].Value == "assetPath")
                                    {
                                        // Keyed by the folder name without the trailing "/" of the assetPath.
                                        string folderName = propertyNode.SelectSingleNode("value").InnerText.TrimEnd('/');

                                        // For example, an assetPath of "Voice/Intro/" gives the
                                        // key "Voice/Intro", and nested folders keep their inner
                                        // slashes.
                                        Guid temp = Guid.Empty;
                                        if (!audioFolderList.TryGetValue(folderName, out temp))
                                            audioFolderList.Add(folderName, guid);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
            else if (version == Version_1_7)
            {
                // Chosen only when the version equals Version_1_7 exactly.
                string[] files = Directory.GetFiles(Path.GetDirectoryName(projectPath) + "\\MetaData\\AudioFolder", "*.xml");

                for (int i = 0; i < files.Length; ++i)
                {
                    XmlDocument document = new XmlDocument();

                    try
                    {
                        document.Load(files[i]);

                        XmlNode rootNode = document.DocumentElement;
                        if (rootNode == null)
                            return null;

                        XmlNode objectNode = rootNode.SelectSingleNode("object");
                        if (objectNode == null)
                            return null;

                        if (objectNode.Attributes["class"].Value == "AudioBinFolder" || objectNode.Attributes["class"].Value == "MasterAudioBinFolder")
                        {
                            string name = Path.GetFileName(objectNode.Attributes["id"].Value);
                            name = name.Substring(1, name.Length - 2);
                            Guid guid = Guid.Parse(name);


                            // The MasterAudioBinFolder object is keyed "Main Folder" as in the
                            // asset layout; AudioBinFolder objects use their name property.
                            if (objectNode.Attributes["class"].Value == "MasterAudioBinFolder")
                            {
                                audioFolderList.Add("Main Folder", guid);
                            }
                            else
                            {
                                foreach (XmlNode propertyNode in objectNode.SelectNodes("property"))
                                {
                                    if (propertyNode.Attributes["name"].Value == "name")
                                    {
                                        string folderName = propertyNode.SelectSingleNode("value").InnerText;

                                        Guid temp = Guid.Empty;
                                        if (!audioFolderList.TryGetValue(folderName, out temp))
                                            audioFolderList.Add(folderName, guid);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
            }
            else
            {
                string[] files = Directory.GetFiles(Path.GetDirectoryName(projectPath) + "\\Audio Bin", "*.binfolder");

                foreach (string file in files)
                {
                    string fileName = Path.GetFileName(file);
                    string fileNameNoGuid = fileName;
                    int braceIndex = fileName.IndexOf("{");

                    fileName = fileName.Substring(0, braceIndex - 1);
                    // The trailing "}.binfolder" removed here is eleven characters.
                    fileNameNoGuid = fileNameNoGuid.Substring(braceIndex + 1, fileNameNoGuid.Length - braceIndex - 1 - 11);

                    Guid guid = Guid.Parse(fileNameNoGuid);

                    Guid temp = Guid.Empty;
                    if (!audioFolderList.TryGetValue(fileName, out temp))
                        audioFolderList.Add(fileName, guid);
                }
            }

            return audioFolderList;
        }
    }
}
