/*
 * Reads facts about a Wwise project from its XML files on disk: the release it was saved with,
 * whether a file is a project at all, its work unit files, its languages and the busses in its
 * master-mixer folder. A file counts as a project when its root is WwiseDocument and the root's
 * first attribute is Type with the value Project. GetWorkUnits and GetBusses run that check before
 * scanning folders beside the project file. The release comes from mapping the root's
 * SchemaVersion number back through SchemasVersions. Most failures are logged or swallowed and
 * show up as null, false or partial results.
 */
using System;
using System.IO;
using System.Xml;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;

namespace syleVel
{
    public static class WwiseUtils
    {
        /// <summary>
        /// 2019.1 and 2013.1 are the newest and oldest keys of SchemasVersions below. 2017.1 is the
        /// release whose schema number, 80, is where GetLanguages switches to the newer language
        /// tags.
        /// </summary>
        public static Version LatestVersionSupported = new Version(2019, 1);
        public static Version OldestVersionSupported = new Version(2013, 1);

        public static Version LowestVersionSupportedForDialogue = new Version(2017, 1);

        /// <summary>
        /// The SortedDictionary keeps these in ascending Version order, but lookups here go from
        /// value to key. Each schema number appears once, so the reverse lookup in
        /// GetProjectVersion finds at most one release.
        /// </summary>
        public static SortedDictionary<Version, int> SchemasVersions = new SortedDictionary<Version, int>(){
                { new Version(2019, 1), 94 },
                { new Version(2018, 1), 89 },
                { new Version(2017, 2), 85 },
                { new Version(2017, 1), 80 },
                { new Version(2016, 2), 75 },
                { new Version(2016, 1), 72 },
                { new Version(2015, 1), 70 },
                { new Version(2014, 1), 69 },
                { new Version(2013, 2), 62 },
                { new Version(2013, 1), 58 }
        };

        public static Version GetProjectVersion(string projectPath)
        {
            XmlDocument document = new XmlDocument();

            try
            {
                document.Load(projectPath);
                XmlElement rootElement = document.DocumentElement;
                if (rootElement == null)
                {
                    Debug.WriteLine("WWise Project XML Document error");
                    return null;
                }

                if (!rootElement.Name.Equals("WwiseDocument"))
                {
                    Debug.WriteLine("WWise Project Document does not have the right element to be considered a project");
                    return null;
                }

                // Type must be the root's first attribute. A root with no attributes throws, and
                // the catch turns that into null.
                if (rootElement.Attributes[0].Name == "Type" && rootElement.Attributes[0].Value == "Project")
                {
                    // Convert.ToUInt16 throws on negative values and on values above 65535, and
                    // the catch below turns that into null.
                    int schema = Convert.ToUInt16(rootElement.Attributes["SchemaVersion"].Value);

                    // Reverse lookup: SchemaVersion 85 gives 2017.2. An unlisted number such as 90
                    // matches nothing, and FirstOrDefault's default pair has a null Key, so
                    // unknown releases also come back as null.
                    return SchemasVersions.FirstOrDefault(x => x.Value == schema).Key;
                }
                else
                {
                    Debug.WriteLine("WWWise Project Document has an unrecognized type, not a proper WWise project type");
                }
               
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Runs the same checks as GetProjectVersion and returns true instead of reading the
        /// schema. The whole file is parsed on each call.
        /// </summary>
        public static bool IsValidProject(string fileName)
        {
            XmlDocument document = new XmlDocument();

            try
            {
                document.Load(fileName);
                XmlElement rootElement = document.DocumentElement;
                if (rootElement == null)
                {
                    Debug.WriteLine("WWise Project XML Document error");
                    return false;
                }

                if (!rootElement.Name.Equals("WwiseDocument"))
                {
                    Debug.WriteLine("WWise Project Document does not have the right element to be considered a project");
                    return false;
                }

                if (rootElement.Attributes[0].Name == "Type" && rootElement.Attributes[0].Value == "Project")
                {
                    return true;
                }
                else
                {
                    Debug.WriteLine("WWWise Project Document has an unrecognized type, not a proper WWise project type");
                }
                
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Returns null for an invalid project or a missing folder, and an empty array when the
        /// folder holds no .wwu files. The folder path is relative to the directory holding the
        /// project file, and the search includes all subfolders.
        /// </summary>
        public static string[] GetWorkUnits(string projectPath, string folder)
        {
            if (!IsValidProject(projectPath))
            {
                return null;
            }

            string projectFolder = Path.GetDirectoryName(projectPath);
            string workUnitPath = projectFolder + Path.DirectorySeparatorChar + folder;
            
            if (!Directory.Exists(workUnitPath))
            {
                return null;
            }

            // look for .wwu files in the folder passed as a parameter
            string[] projects = Directory.GetFiles(workUnitPath, "*.wwu", SearchOption.AllDirectories);

            // remove the extension before returning
            for (uint i = 0; i < projects.Length; i++)
            {
                // Drops the last four characters, the .wwu extension, so a path ending in Default
                // Work Unit.wwu becomes the full path ending in Default Work Unit.
                projects[i] = projects[i].Remove(projects[i].Length - 4);
            }

            return projects;
        }

        /// <summary>
        /// Indexed by the numeric DefaultLanguage value that projects below schema 80 store. The
        /// order must not change: a stored value of 12 yields English(US) only because of that
        /// entry's position.
        /// </summary>
        private static string[] AllLanguages = {
            "SFX",
            "Arabic",
            "Bulgarian",
            "Chinese(HK)",
            "Chinese(PRC)",
            "Chinese(Taiwan)",
            "Czech",
            "Danish",
            "Dutch",
            "English(Australia)",
            "English(India)",
            "English(UK)",
            "English(US)",
            "Finnish",
            "French(Canada)",
            "French(France)",
            "German",
            "Greek",
            "Hebrew",
            "Hungarian",
            "Indonesian",
            "Italian",
            "Japanese",
            "Korean",
            "Latin",
            "Norwegian",
            "Polish",
            "Portuguese(Brazil)",
            "Portuguese(Portugal)",
            "Romanian",
            "Russian",
            "Slovenian",
            "Spanish(Mexico)",
            "Spanish(Spain)",
            "Spanish(US)",
            "Swedish",
            "Turkish",
            "Ukrainian",
            "Vietnamese",
            "ExternalSources"
        };

        /// <summary>
        /// Never returns null. Any failure ends reading and returns the languages gathered so far,
        /// leaving referenceLanguage empty.
        /// </summary>
        public static string[] GetLanguages(string projectPath, out string referenceLanguage)
        {
            List<string> languages = new List<string>();

            referenceLanguage = "";

            XmlDocument document = new XmlDocument();
            try
            {
                // read the project XML file
                document.Load(projectPath);

                // grab the languages *but* ignore External/Mixed/SFX as they are unmodifiable ones
                if (Convert.ToUInt16(document.DocumentElement.Attributes["SchemaVersion"].Value) >= 80)
                {
                    // version 2017.1 use new tags
                    XmlNodeList languageList = document.SelectNodes("/WwiseDocument/ProjectInfo/Project/LanguageList/Language");

                    foreach (XmlNode mic in languageList)
                    {
                        // A Language element without a Name attribute throws here and ends the
                        // whole read.
                        string language = mic.Attributes.GetNamedItem("Name").Value;
                        if (!language.Equals("External") &&
                            !language.Equals("Mixed") &&
                            !language.Equals("SFX"))
                        {
                            languages.Add(language);
                        }
                    }

                    // Retrieve the reference language from the File Info
                    languageList = document.SelectNodes("/WwiseDocument/ProjectInfo/Project/PropertyList/Property[@Name='DefaultLanguage']");
                    // Read after the list, so a project without a DefaultLanguage property still
                    // returns its languages, with the reference left empty.
                    referenceLanguage = languageList[0].Attributes.GetNamedItem("Value").Value;
                }
                else
                {
                    // Older projects store each name as element text, and this branch does no
                    // filtering, so External, Mixed or SFX entries are kept if present.
                    foreach (XmlNode mic in document.SelectNodes("/WwiseDocument/ProjectInfo/Project/UsedLanguageList/Language"))
                    {
                        languages.Add(mic.InnerText);
                    }
                    // retrieve the reference language from the File Info
                    XmlNodeList referenceNodes = document.SelectNodes("/WwiseDocument/ProjectInfo/Project/PropertyList/Property[@Name='DefaultLanguage']");
                    uint referenceLanguageIndex = Convert.ToUInt32(referenceNodes[0].Attributes["Value"].Value);
                    // An index of 40 or more is past the end of AllLanguages and throws, which
                    // leaves the reference empty.
                    referenceLanguage = AllLanguages[referenceLanguageIndex];
                }
            }
            catch
            { }

            return languages.ToArray();
        }

        /// <summary>
        /// Holds a bus's name and ID plus the ID of the work unit file that defines it, taken from
        /// that file's root ID attribute.
        /// </summary>
        public class BusInfo
        {
            public string BusName;
            public Guid BusID;
            public Guid WorkUnitID;

            public BusInfo(string busName, Guid busID, Guid workUnitID)
            {
                this.BusName = busName;
                this.BusID = busID;
                this.WorkUnitID = workUnitID;
            }
        }

        /// <summary>
        /// Keyed by bus name. Returns null for an invalid project or a missing Master-Mixer
        /// Hierarchy folder. Otherwise each .wwu file under that folder is read on its own; a file
        /// that fails stops at that point, and busses already added from it and from earlier files
        /// remain.
        /// </summary>
        public static Dictionary<string, BusInfo> GetBusses(string projectPath)
        {
            if (!IsValidProject(projectPath))
            {
                return null;
            }

            string projectFolder = Path.GetDirectoryName(projectPath);
            string workUnitPath = projectFolder + Path.DirectorySeparatorChar + "Master-Mixer Hierarchy";

            if (!Directory.Exists(workUnitPath))
            {
                return null;
            }

            // look for .wwu files in the folder passed as a parameter
            string[] projects = Directory.GetFiles(workUnitPath, "*.wwu", SearchOption.AllDirectories);

            Dictionary<string, BusInfo> BusList = new Dictionary<string, BusInfo>();

            foreach (string project in projects)
            {
                XmlDocument document = new XmlDocument();

                try
                {
                    document.Load(project);
                    XmlElement rootElement = document.DocumentElement;
                    if (rootElement == null)
                    {
                        throw new Exception();
                    }

                    if (!rootElement.Name.Equals("WwiseDocument"))
                    {
                        throw new Exception();
                    }

                    Guid workUnitID = Guid.Parse(rootElement.Attributes["ID"].Value);

                    // Only Busses elements that are direct children of the root count, and a file
                    // with none or with several is skipped.
                    XmlNodeList list = rootElement.SelectNodes("Busses");
                    if (list.Count != 1)
                    {
                        throw new Exception();
                    }

                    // A path starting with // is absolute, so this selects every Bus element in
                    // the whole document, not only those below list[0].
                    foreach (XmlNode node in list[0].SelectNodes("//Bus"))
                    {
                        string busName = node.Attributes["Name"].Value;
                        Guid busID = new Guid(node.Attributes["ID"].Value);
                        BusInfo busInfo = new BusInfo(busName, busID, workUnitID);
                        // Dictionary.Add throws on a name already present, which ends the loop for
                        // this file; the first bus seen under that name is kept.
                        BusList.Add(busName, busInfo);
                    }
                }
                catch
                {
                }
            }

            return BusList;
        }
    }
}
