/*
 * Reads facts from an ADX2 project on disk by loading its XML files and querying Orca nodes:
 * version, validity, work units, cue sheet folders, cue sheets, cue folders, material sub-folders
 * and global settings. Most public methods first call GetProjectVersion and return null or false
 * when the version is unknown or below 2.0. From 2.24, work units sit in a WorkUnits folder beside
 * the project file; earlier layouts are found through the first .atmcunit file under the project
 * folder. Names come from GetOrcaName, and most load failures are caught, either silently or with
 * an error box, so callers get null, false or a possibly empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace syleVel
{
    public static class ADX2Utils
    {
        /// <summary>
        /// Projects below this version take the legacy branch in IsValidProject and make the other
        /// lookups return null or false.
        /// </summary>
        public static System.Version Version_2 = new System.Version(2, 0, 0, 0);
        /// <summary>
        /// Versions compare component by component, so 2.9 is below this 2.24 and uses the older
        /// work unit layout, while 2.30 is above it.
        /// </summary>
        public static System.Version Version_2_24 = new System.Version(2, 24, 0, 0);
        public static System.Version LatestVersionSupported = new System.Version(2, 34, 0, 0);
        
        /// <summary>
        /// Returns null when the file does not exist or when any step inside the try fails.
        /// </summary>
        public static System.Version GetProjectVersion(string projectPath)
        {
            System.Version version = null;

            if (File.Exists(projectPath))
            {
                XmlDocument doc = new XmlDocument();

                try
                {
                    doc.Load(projectPath);

                    // The V2 project node is looked for directly under OrcaTree first, then the
                    // older project node one level deeper.
                    XmlNode orcaNode = doc.SelectSingleNode("/OrcaTrees/OrcaTree/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoProjectV2']");
                    
                    if (orcaNode == null)
                    {
                        orcaNode = doc.SelectSingleNode("/OrcaTrees/OrcaTree/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoProject']");
                    }

                    // Drops the first four characters of VersionInfo and parses the rest, which
                    // must be two to four dot-separated integers; a null node or attribute throws
                    // into the empty catch, so the result stays null.
                    version = new Version(orcaNode.Attributes["VersionInfo"].Value.Remove(0, 4));
                }
                catch
                {
                }

            }

            return version;
        }

        /// <summary>
        /// Check if the project open is valid
        /// </summary>
        /// <param name="projectPath">project path</param>
        /// <returns>true for valid project; otherwise false</returns>
        public static bool IsValidProject(string projectPath)
        {
            // The file is parsed once here for the version and then again below to inspect the
            // first Orca node.
            System.Version projectVersion = GetProjectVersion(projectPath);
            if (projectVersion == null)
            {
                return false;
            }

            // Below 2.0 a project is accepted when the first attribute of the first Orca under the
            // first OrcaTree is OrcaName with the value CRI Atom Craft; the check uses
            // Attributes[0], so attribute order matters.
            if (projectVersion < Version_2)
            {
                // This is a legacy ADX project
                XmlDocument doc = new XmlDocument();

                try
                {
                    doc.Load(projectPath);

                    XmlNode root = doc.DocumentElement;

                    if (root == null)
                    {
                        return false;
                    }

                    if (!(root.Name.Equals("OrcaTrees")))
                    {
                        return false;
                    }

                    // With no OrcaTree or Orca, the list indexer yields null and the chained call
                    // throws, which the catch turns into false.
                    XmlNode firstOrca = root.SelectNodes("OrcaTree")[0].SelectNodes("Orca")[0];

                    if (firstOrca.Attributes[0].Name == "OrcaName" && firstOrca.Attributes[0].Value == "CRI Atom Craft")
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                return false;
            }
            else
            {
                XmlDocument doc = new XmlDocument();

                try
                {
                    doc.Load(projectPath);

                    XmlNode root = doc.DocumentElement;

                    if (root == null)
                    {
                        return false;
                    }

                    if (!(root.Name.Equals("OrcaTrees")))
                    {
                        return false;
                    }

                    XmlNode firstOrca = root.SelectNodes("OrcaTree")[0].SelectNodes("Orca")[0];

                    // From 2.0 the first attribute must still be named OrcaName, but OrcaType is
                    // read by name and only the V2 project type is accepted.
                    if (firstOrca.Attributes[0].Name == "OrcaName" && firstOrca.Attributes["OrcaType"].Value == "CriMw.CriAtomCraft.AcCore.AcOoProjectV2")
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                return false;
            }
        }

        /// <summary>
        /// Returns null for an unknown or pre-2.0 version; otherwise it returns a list that stays
        /// empty when the material info file cannot be loaded or holds no sub-folder nodes.
        /// </summary>
        public static List<string> GetMaterialSubFolders(string projectPath, string workUnitName, bool bLocalMaterials)
        {
            System.Version projectVersion = GetProjectVersion(projectPath);
            if (projectVersion == null)
            {
                return null;
            }

            if (projectVersion < Version_2)
            {
                return null;
            }

            List<string> materialSubFolders = new List<string>();
            
            string materialInfoPath = "";

            // Local materials use a .materialinfo file named after the work unit inside its own
            // folder; shared materials use a .materialinfo file with the project's base name
            // beside the project file.
            if(bLocalMaterials)
            {
                if (projectVersion >= Version_2_24)
                {
                    string worksUnitsFolder = Path.GetDirectoryName(projectPath) + "\\WorkUnits";
                    materialInfoPath = worksUnitsFolder + "\\" + workUnitName + "\\" + workUnitName + ".materialinfo";
                }
                else
                {
                    // Before 2.24 the work units folder is the parent of the folder holding the
                    // first .atmcunit found under the project folder: if that file is
                    // <dir>\Units\A\A.atmcunit, the result is <dir>\Units. With no such file the
                    // [0] index throws outside any try, so the exception reaches the caller.
                    string worksUnitsFolder = Directory.GetParent(Path.GetDirectoryName(Directory.GetFiles(Path.GetDirectoryName(projectPath), "*.atmcunit", System.IO.SearchOption.AllDirectories)[0])).FullName;
                    materialInfoPath = worksUnitsFolder + @"\" + workUnitName + @"\" + workUnitName + ".materialinfo";
                }  
            }
            else
            {
                materialInfoPath = Path.ChangeExtension(projectPath, "materialinfo");
            }
        
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(materialInfoPath);
            
                // Only sub-folder nodes at the third Orca level match this path, so folders nested
                // deeper are not listed.
                XmlNodeList materialSubFoldersNodes = doc.SelectNodes("/OrcaTrees/OrcaTree/Orca/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoWaveformSubFolder']");

                if (materialSubFoldersNodes.Count != 0)
                {
                    foreach (XmlNode materialSubFolderNode in materialSubFoldersNodes)
                    {
                        materialSubFolders.Add(GetOrcaName(materialSubFolderNode.OuterXml));
                    }
                }
            }
            catch
            {
            }

            return materialSubFolders;
        }

        /// <summary>
        /// Takes the project file path and reads the .atmcglobal file with the same base name
        /// beside it; returns null for an unknown or pre-2.0 version, a missing file, or a load
        /// failure.
        /// </summary>
        public static ADX2GlobalSettings GetGlobalSettings(string exportPath)
        {
            System.Version projectVersion = GetProjectVersion(exportPath);
            if (projectVersion == null)
            {
                return null;
            }

            if (projectVersion < Version_2)
            {
                return null;
            }

            ADX2GlobalSettings adx2GlobalSettings = null;
            string globalSettingstPath = Path.ChangeExtension(exportPath, "atmcglobal");
            
            if (File.Exists(globalSettingstPath))
            {
                XmlDocument doc = new XmlDocument();
                
                try
                {
                    doc.Load(globalSettingstPath);

                    // The object is created only after Load succeeds, so a load failure returns
                    // null; a later failure returns it partly filled, for example with
                    // LanguageSettings set but BusMaps and Categories still null.
                    adx2GlobalSettings = new ADX2GlobalSettings();

                    // Get Language settings
                    List<LanguageSetting> languageSettings = new List<LanguageSetting>();
                    XmlNodeList languageSettingsNodes = doc.SelectNodes("/OrcaTrees/OrcaTree/Orca/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoLanguageSetting']");

                    if (languageSettingsNodes.Count != 0)
                    {
                        foreach (XmlNode languageSettingNode in languageSettingsNodes)
                        {
                            string language = "";
                            string outputFolderName = "";
                            string replaceFolderName = "";
                            string replaceLanguage = "";
                            string prefix = "";
                            string suffix = "";
                            
                            // OrcaName is required, and without it the whole read stops in the
                            // catch; the other five attributes fall back to an empty string when
                            // absent.
                            language = languageSettingNode.Attributes["OrcaName"].Value;
                            if(languageSettingNode.Attributes["OutputFolderName"] != null)
                            {
                                outputFolderName = languageSettingNode.Attributes["OutputFolderName"].Value;
                            }
                            if (languageSettingNode.Attributes["ReplaceFolderName"] != null)
                            {
                                replaceFolderName = languageSettingNode.Attributes["ReplaceFolderName"].Value;
                            }
                            if (languageSettingNode.Attributes["ReplaceLanguage"] != null)
                            {
                                replaceLanguage = languageSettingNode.Attributes["ReplaceLanguage"].Value;
                            }
                            if (languageSettingNode.Attributes["Prefix"] != null)
                            {
                                prefix = languageSettingNode.Attributes["Prefix"].Value;
                            }
                            if (languageSettingNode.Attributes["Suffix"] != null)
                            {
                                suffix = languageSettingNode.Attributes["Suffix"].Value;
                            }

                            LanguageSetting languageSetting = new LanguageSetting(language, outputFolderName, replaceFolderName, replaceLanguage, prefix, suffix);

                            languageSettings.Add(languageSetting);
                        }
                    }

                    adx2GlobalSettings.LanguageSettings = languageSettings;
                    
                    // Get Bus maps (new and legacy)
                    List<string> busMaps = new List<string>();
                    // Current bus maps are added before legacy ones, and a name present in both
                    // sets appears twice.
                    XmlNodeList busMapsNodes = doc.SelectNodes("/OrcaTrees/OrcaTree/Orca/Orca/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoBusMap']");

                    if (busMapsNodes.Count != 0)
                    {
                        foreach (XmlNode busMapNode in busMapsNodes)
                        {
                            busMaps.Add(busMapNode.Attributes["OrcaName"].Value);
                        }
                    }

                    XmlNodeList busMapOldsNodes = doc.SelectNodes("/OrcaTrees/OrcaTree/Orca/Orca/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoBusMapOld']");

                    if (busMapOldsNodes.Count != 0)
                    {
                        foreach (XmlNode busMapOldNode in busMapOldsNodes)
                        {
                            busMaps.Add(busMapOldNode.Attributes["OrcaName"].Value);
                        }
                    }

                    adx2GlobalSettings.BusMaps = busMaps;

                    // Get Categories
					Dictionary<string, string> categories = new Dictionary<string, string>();
					XmlNodeList categoriesNodes = doc.SelectNodes("/OrcaTrees/OrcaTree/Orca/Orca/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoCategory']");
					
					if(categoriesNodes.Count != 0)
					{
						foreach(XmlNode catNode in categoriesNodes)
						{
							string parent = GetCategoryGroup(catNode);
							// Dictionary.Add throws on a repeated category name, which ends the
							// read in the catch and leaves Categories null while language settings
							// and bus maps are already set; the key is the name alone, so equal
							// names in different groups also collide.
							categories.Add(catNode.Attributes["OrcaName"].Value, parent);
						}
					}

					adx2GlobalSettings.Categories = categories;
                }
                catch
                {
                }
            }

            return adx2GlobalSettings;
        }
		
		/// <summary>
		/// Returns the parent's OrcaName when the parent is a category group, otherwise an empty
		/// string; a parent without an OrcaType attribute throws, which GetGlobalSettings catches.
		/// </summary>
		private static string GetCategoryGroup(XmlNode node)
		{
			string catGroup = "";
			
			XmlNode parent = node.ParentNode;
			if(parent.Attributes["OrcaType"].Value == "CriMw.CriAtomCraft.AcCore.AcOoCategoryGroup")
			{
				catGroup = parent.Attributes["OrcaName"].Value;
			}
			
			return catGroup;
		}

        /// <summary>
        /// Return the DAW-less list of every work unit of a project
        /// </summary>
        /// <param name="projectPath">Absolute path of an ADX2 project</param>
        /// <returns>The DAW-less list of work units</returns>
        public static string[] GetWorkUnitNames(string projectPath)
        {
            System.Version projectVersion = GetProjectVersion(projectPath);
            if (projectVersion == null)
            {
                return null;
            }

            if (projectVersion < Version_2)
            {
                return null;
            }

            string[] fileNames = null;

            // From 2.24 each folder under WorkUnits counts as a work unit; earlier, every
            // .atmcunit file under the project folder does. Neither call is guarded, so a missing
            // folder throws to the caller.
            if (projectVersion >= Version_2_24)
            {
                fileNames = Directory.GetDirectories(Path.GetDirectoryName(projectPath) + "\\WorkUnits");
            }
            else
            {
                fileNames = Directory.GetFiles(Path.GetDirectoryName(projectPath), "*.atmcunit", System.IO.SearchOption.AllDirectories);
            }
            
            for (int i = 0; i < fileNames.Length; ++i)
            {
                // For folder paths this keeps the last segment but also drops any text from its
                // last dot onward, so a folder named A.B yields A.
                fileNames[i] = Path.GetFileNameWithoutExtension(fileNames[i]);
            }
            
            return fileNames;
        }

		/// <summary>
		/// Return the list of cue sheets folders
		/// </summary>
        public static List<string> GetCueSheetFolders(string workUnitName, string projectPath)
        {
            System.Version projectVersion = GetProjectVersion(projectPath);
            if (projectVersion == null)
            {
                return null;
            }

            if (projectVersion < Version_2)
            {
                return null;
            }

            // The path is <work units folder>\<name>\<name>.atmcunit.
            string workUnitFilePath = GetWorkUnitFileName(workUnitName, projectPath);

            List<string> cueSheetFolderNames = new List<string>();

            XmlDocument doc = new XmlDocument();
            
            try
            {
				doc.Load(workUnitFilePath);
				
				XmlNodeList cueSheetFolderNodes = doc.SelectNodes("/OrcaTrees/OrcaTree/Orca/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoCueSheetSubFolder']");

            	if (cueSheetFolderNodes.Count != 0)
            	{
	                foreach (XmlNode cueSheetFolderNode in cueSheetFolderNodes)
	                {
	                    cueSheetFolderNames.Add(GetOrcaName(cueSheetFolderNode.OuterXml));
	                }
	            }
	        }
            catch
            {
				// On any failure an error box is shown and the names gathered so far, usually
				// none, are returned rather than null.
				System.Windows.Forms.MessageBox.Show("Could not get the cue sheet folders from the file: " + System.Environment.NewLine + workUnitFilePath, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			}

            return cueSheetFolderNames;
        }

        public static bool AreWorkUnitMaterialsLocal(string workUnitName, string projectPath)
        {
            System.Version projectVersion = GetProjectVersion(projectPath);
            if (projectVersion == null)
            {
                return false;
            }

            if (projectVersion < Version_2)
            {
                return false;
            }

            string workUnitFilePath = GetWorkUnitFileName(workUnitName, projectPath);

            XmlDocument doc = new XmlDocument();

            try
            {
                doc.Load(workUnitFilePath);

                XmlNode workUnit = doc.SelectSingleNode("/OrcaTrees/OrcaTree/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoWorkUnit']");

                // A missing UsedMaterialFlag means false, and the value is lower-cased, so True
                // and TRUE both count. A missing work unit node leaves workUnit null, so this line
                // throws into the catch, which shows an error box and falls through to false.
                if (workUnit.Attributes["UsedMaterialFlag"] == null)
                {
                    return false;
                }
                else
                {
                    return (workUnit.Attributes["UsedMaterialFlag"].Value.ToLower() == "true");
                }
            }
            catch
            {
                System.Windows.Forms.MessageBox.Show("Could not get the scope of the materials for: " + System.Environment.NewLine + workUnitFilePath, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            return false;
        }

		/// <summary>
		/// Return the DAW-less list of cue folders in a cue sheet
		/// </summary>
		/// <returns>The DAW-less list of cue folders</returns>
		public static List<string> GetCueFolders(string workUnitName, string cueSheetFolderName, string cueSheetName, string projectPath)
		{
            System.Version projectVersion = GetProjectVersion(projectPath);
            if (projectVersion == null)
            {
                return null;
            }

            if (projectVersion < Version_2)
            {
                return null;
            }

            // An empty work unit name or cue sheet name returns null before any file is read.
            if(workUnitName == "" || cueSheetName == "")
			{
                return null;
			}
			
			string workUnitFilePath = GetWorkUnitFileName(workUnitName, projectPath);
			
			List<string> cueFolderNames = new List<string>();

			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load(workUnitFilePath);
                
                XmlNode csFolderNode = null;

                // An empty folder name selects the root cue sheet folder; otherwise the first
                // sub-folder whose name matches exactly is used, and no match shows an error and
                // returns null.
                if (cueSheetFolderName != "")
                {
                    XmlNodeList cueSheetFolders = doc.SelectNodes("/OrcaTrees/OrcaTree/Orca/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoCueSheetSubFolder']");

                    foreach (XmlNode cueSheetFolder in cueSheetFolders)
                    {
                        if (GetOrcaName(cueSheetFolder.OuterXml) == cueSheetFolderName)
                        {
                            csFolderNode = cueSheetFolder;
                            break;
                        }
                    }

                    if (csFolderNode == null)
                    {
                        System.Windows.Forms.MessageBox.Show("Could not find the CueSheet folder '" + cueSheetFolderName + "' in the WorkUnit '" + workUnitName, "error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return null;
                    }
                }
                else
                {
                    // If the root folder node is absent, csFolderNode stays null and the next
                    // SelectNodes throws into the catch, giving an error box and an empty list.
                    csFolderNode = doc.SelectSingleNode("/OrcaTrees/OrcaTree/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoCueSheetFolder']");
                }

                // Only cue sheets directly inside the chosen folder are searched, and the first
                // one with a matching name is used.
                XmlNodeList cueSheetNodes = csFolderNode.SelectNodes("Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoCueSheet']");

                XmlNode csNode = null;

                foreach (XmlNode cueSheet in cueSheetNodes)
                {
                    if (GetOrcaName(cueSheet.OuterXml) == cueSheetName)
                    {
                        csNode = cueSheet;
                        break;
                    }
                }

                if (csNode == null)
                {
                    System.Windows.Forms.MessageBox.Show("Could not find the CueSheet '" + cueSheetName + "' in the WorUnit '" + workUnitName, "error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return null;
                }

				// Only cue folders that are direct children of the cue sheet are listed, so null
				// from this method means a named item was missing or an input was empty, while an
				// empty list may mean a failed load.
				XmlNodeList cueFolderNodes = csNode.SelectNodes("Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoCueFolder']");

				if (cueFolderNodes.Count != 0)
				{
					foreach (XmlNode cueFolderNode in cueFolderNodes)
					{
						cueFolderNames.Add(GetOrcaName(cueFolderNode.OuterXml));
					}
				}
			}
            catch
            {
                System.Windows.Forms.MessageBox.Show("Could not get the cue folders in the file: " + System.Environment.NewLine + workUnitFilePath, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			}

			return cueFolderNames;
		}

		/// <summary>
		/// Return the DAW-less list of cue sheets in a work unit
		/// </summary>
        /// <param name="cueSheetFolderName">The cue sheet folder name relative to the work unit folder</param>
        public static List<string> GetCueSheetNames(string workUnitName, string cueSheetFolderName, string projectPath)
        {
            System.Version projectVersion = GetProjectVersion(projectPath);
            if (projectVersion == null)
            {
                return null;
            }

            if (projectVersion < Version_2)
            {
                return null;
            }

            string workUnitsFolder = GetWorkUnitsFolder(projectPath);

            // Builds the same path as GetWorkUnitFileName, but with a literal backslash instead of
            // Path.DirectorySeparatorChar.
            string workUnitFilePath = workUnitsFolder + @"\" + workUnitName + @"\" + workUnitName + ".atmcunit";

            List<string> cueSheetNames = new List<string>();

            XmlDocument doc = new XmlDocument();
            
            try
            {
                doc.Load(workUnitFilePath);
                
                XmlNode csFolderNode = null;

                if (cueSheetFolderName != "")
                {
                    XmlNodeList cueSheetFolders = doc.SelectNodes("/OrcaTrees/OrcaTree/Orca/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoCueSheetSubFolder']");

                    foreach (XmlNode cueSheetFolder in cueSheetFolders)
                    {
                        if (GetOrcaName(cueSheetFolder.OuterXml) == cueSheetFolderName)
                        {
                            csFolderNode = cueSheetFolder;
                            break;
                        }
                    }

                    if (csFolderNode == null)
                    {
                        System.Windows.Forms.MessageBox.Show("Could not find the cue sheet folder '" + cueSheetFolderName + "' in the work unit '" + workUnitName, "error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return null;
                    }
                }
                else
                {
                    csFolderNode = doc.SelectSingleNode("/OrcaTrees/OrcaTree/Orca/Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoCueSheetFolder']");
                }
        
                // Cue sheets are listed only from direct children of the chosen folder; folder
                // selection and the not-found case work as in GetCueFolders.
                XmlNodeList cueSheetNodes = csFolderNode.SelectNodes("Orca[@OrcaType='CriMw.CriAtomCraft.AcCore.AcOoCueSheet']");

                foreach (XmlNode cueSheetNode in cueSheetNodes)
                {
                    cueSheetNames.Add(GetOrcaName(cueSheetNode.OuterXml));
                }
            }
            catch
            {
                // Load or query failures show an error box and return the names collected so far.
                System.Windows.Forms.MessageBox.Show("Could not get the CueSheets in the file: " + System.Environment.NewLine + workUnitFilePath, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }

            return cueSheetNames;
        }

		/// <summary>
		/// Returns the text between the first and second double quotes of a node's serialized XML,
		/// which is its first attribute's value, so OrcaName must come first on the node. For
		/// &lt;Orca OrcaName="Bgm" ...&gt; the first quote is at 15, so start is 16; the closing
		/// quote is at 19, and length is (19 - 1) - 16 + 1 = 3, giving Bgm. The second search
		/// begins at start + 1, so the value must be at least one character long.
		/// </summary>
		private static string GetOrcaName(string line)
		{
			int start = line.IndexOf("\"") + 1;
			int length = (line.IndexOf("\"", start + 1) - 1) - start + 1;

            return line.Substring(start, length);
        }

        /// <summary>
        /// Joins the work units folder, a folder named after the work unit and
        /// &lt;name&gt;.atmcunit inside it, so work unit A gives a path ending in A\A.atmcunit.
        /// </summary>
        private static string GetWorkUnitFileName(string workUnitName, string projectPath)
        {
            string workUnitsFolder = GetWorkUnitsFolder(projectPath);

            string workUnitFilePath = workUnitsFolder + Path.DirectorySeparatorChar + workUnitName + Path.DirectorySeparatorChar + workUnitName + ".atmcunit";
            
            return workUnitFilePath;
        }

        /// <summary>
        /// Returns null when the version is unknown; unlike its callers, it does not reject
        /// versions below 2.0. Each call parses the project file again through GetProjectVersion.
        /// </summary>
        private static string GetWorkUnitsFolder(string projectPath)
        {
            System.Version projectVersion = GetProjectVersion(projectPath);
            if (projectVersion == null)
            {
                return null;
            }
            
            string workUnitsFolder = "";

            if (projectVersion >= Version_2_24)
            {
                workUnitsFolder = Path.GetDirectoryName(projectPath) + "\\WorkUnits";
            }
            else
            {
                // Same pre-2.24 lookup as in GetMaterialSubFolders, and it throws when no
                // .atmcunit file exists.
                workUnitsFolder = Directory.GetParent(Path.GetDirectoryName(Directory.GetFiles(Path.GetDirectoryName(projectPath), "*.atmcunit", System.IO.SearchOption.AllDirectories)[0])).FullName;
            }

            return workUnitsFolder;
        }
    }
}
