using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace syleVel
{
    /// <summary>
    /// Copies audio into a Cocos Creator project, adds .meta files, and can add nodes with
    /// AudioSource components to a scene.
    /// </summary>
    class CocosExporter
    {
        private CocosOptions          m_options;
        private string                m_assetsPath = "";
        private string                m_targetPath = "";
        private Dictionary<string,Guid> m_dictAudioGuids;

        /// <summary>
        /// Export to Cocos JS project.
        /// </summary>
        /// <param name="fileNames"></param>
        /// <param name="options"></param>
        /// <returns></returns>
        public bool Export(string[] fileNames, CocosOptions options, out string errorText)
        {
            // reset progress bar.
            AudioExporter.OnNewCompletionPercentage(0);

            // store the export options.
            m_options = options;

            // check if the project exists.
            if(!Directory.Exists(m_options.ExportPath))
            {
                errorText = "The path " + options.ExportPath + " does no exist!";
                return false;
            }

            // check if the resource path contains assets keyword.
            if(!m_options.ResourcesFolder.ToLower().TrimStart('\\').StartsWith("assets"))
            {
                errorText = "The resources folder path must start with \"assets\"";
                return false;
            }

            // if a scene has been selected.. add the scene path. (remember scene path is in the form of "\assets\..."
            string relativeSceneFile = m_options.SceneFile;
            // Turns the stored project-relative SceneFile into an absolute path. This changes the
            // options object itself, so Export must not run twice with the same options.
            m_options.SceneFile = options.ExportPath;
            if(!options.ExportPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                m_options.SceneFile += Path.DirectorySeparatorChar;
            m_options.SceneFile += relativeSceneFile.TrimStart(Path.DirectorySeparatorChar);


            // setup path to assets folder (trim right backspace just in case it's there..).
            m_assetsPath = options.ExportPath;
            if(!options.ExportPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                m_assetsPath += Path.DirectorySeparatorChar;

            // add path to selected assets folder.
            m_targetPath = m_assetsPath + options.ResourcesFolder.TrimStart(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            // if the target folder doesn't exist yet, then we need to iterate over sub-folders and make sure none of them need to be created.
            if(!Directory.Exists(m_targetPath))
            {
                // Walks ResourcesFolder one folder at a time so each folder that gets created also
                // gets its own .meta file, not only the deepest one.
                string tempPath = m_assetsPath.TrimEnd(Path.DirectorySeparatorChar);
                string[] folders = m_options.ResourcesFolder.Split(Path.DirectorySeparatorChar);

                foreach(string folder in folders)
                {
                    tempPath += Path.DirectorySeparatorChar + folder;

                    if(!Directory.Exists(tempPath))
                    {
                        // attempt to create directory.
                        try
                        {
                            Directory.CreateDirectory(tempPath);

                            // generate an associated meta file
                            string metaFile = Directory.GetParent(tempPath).FullName + Path.DirectorySeparatorChar + folder + ".meta";
                            MetaFile meta = new MetaFile(MetaFile.MetaType.AudioFolder, new Version(1, 0, 1), Guid.NewGuid());
                            if(!meta.Write(metaFile, ref m_options, out errorText))
                                return false;
                        }
                        catch
                        {
                            errorText = "Unable to create the folder: " + tempPath;
                            return false;
                        }
                    }
                }
            }

            // update progress bar.
            AudioExporter.OnNewPerformedTask("Copying the sound files into the resources folder...");
            if(AudioExporter.Cancelled)
            {
                errorText = "Export cancelled by the user.";
                return false;
            }



            // iterate over all files.
            m_dictAudioGuids = new Dictionary<string, Guid>();
            HashSet<string> targetFileNames = new HashSet<string>();

            for(uint i=0;i<fileNames.Length;++i)
            {
                // copy the file.
                try
                {
                    string targetFileName              = m_targetPath + Path.GetFileName(fileNames[i]);
                    // A second file of the same name in this export gets a numbered name, so the
                    // first keeps its copy and uuid.
                    for (int n = 2; !targetFileNames.Add(targetFileName); n++)
                        targetFileName = m_targetPath + Path.GetFileNameWithoutExtension(fileNames[i]) + "_" + n + Path.GetExtension(fileNames[i]);

                    // Overwrites a same-named file left by an earlier export, and its .meta then
                    // gets a new uuid.
                    File.Copy(fileNames[i], targetFileName, true);
                                                      
                    // generate a -.meta file for the copied file.
                    Guid assetGuid = Guid.NewGuid(); // create a new GUID for the file being created (and add it to the dictionary).

                    MetaFile meta = new MetaFile(MetaFile.MetaType.AudioFile, new Version(2, 0, 0), assetGuid);
                    if (!meta.Write(targetFileName + ".meta", ref m_options, out errorText))
                        return false;

                    // Add throws on a duplicate source path, and the catch reports it as a failed
                    // copy after that file was already copied.
                    m_dictAudioGuids.Add(fileNames[i], assetGuid);
                }
                catch
                {
                    errorText = "Unable to copy the file '" + fileNames[i] + "' into '" + m_targetPath + "'.";
                    return false;
                }

                // update progress bar.
                AudioExporter.OnNewCompletionPercentage((float)i * 95 / (float)fileNames.Length);
                if(AudioExporter.Cancelled)
                {
                    errorText = "Export cancelled by the user.";
                    return false;
                }
            }

            if(options.ObjectsCreated != CocosOptions.Objects.AudioAssetsOnly)
            {
                // Scene edits come after every copy, because the components need each file's uuid
                // from the dictionary.
                if (!UpdateSceneFile(fileNames, out errorText))
                    return false;

                // copy the scene file into the version in the library, as Cocos Creator does. With the same name as scene file, but using the UUID as file name.
                if(!CopySceneToLibrary(out errorText))
                    return false;
            }

            // update progress bar.
            AudioExporter.OnNewCompletionPercentage(100);

            // report success.
            errorText = "Export successful.";
            return true;
        }

        /// <summary>
        /// Update the scene file.
        /// </summary>
        private bool UpdateSceneFile(string[] fileNames, out string errorText)
        {
            errorText = "";

            // parse the scene file..
            string sceneFile = m_options.SceneFile;

            // if scene file cannot be found.
            if(!File.Exists(sceneFile))
            {
                errorText = "Cannot find the scene: '" + sceneFile + "'.";
                return false;
            }

            // if the file isn't a valid scene file..
            if(!CocosUtils.IsValidSceneFile(sceneFile))
            {
                errorText = "The file '" + sceneFile + "' is not a valid scene.";
                return false;
            }

            // get next available node-id from the scene.
            int nextAvailableNodeID = CocosID.GetNextAvailableNodeID(sceneFile);
            if(nextAvailableNodeID == -1)
            {
                errorText = "Could not get next available ID for node/component.";
                return false;
            }

            // read the scene-file.
            List<string> lines = File.ReadAllLines(sceneFile).ToList();

            // create all childreren references (and add to end of file).
            int childReferencePos = nextAvailableNodeID;
            int insertionPos = GetChildrenReferencesInsertionLine(ref lines);

            if(m_options.ObjectsCreated == CocosOptions.Objects.OneNodePerAudioAsset)
            {
                for(int i=0;i<fileNames.Length;++i)
                {
                    // Closes the previous child entry and opens a new one, so the original closing
                    // "}" then ends the last new entry.
                    lines.Insert(insertionPos++, "      },");
                    lines.Insert(insertionPos++, "      {");
                    lines.Insert(insertionPos++, "        \"__id__\": " + childReferencePos.ToString());
                    
                    childReferencePos += 2;
                }
            }
            else if(m_options.ObjectsCreated == CocosOptions.Objects.OneNodeForAllAudioAssets)
            {
                lines.Insert(insertionPos++, "      },");
                lines.Insert(insertionPos++, "      {");
                lines.Insert(insertionPos++, "        \"__id__\": " + childReferencePos.ToString());
            }

            // create all nodes and components (and add to end of file).
            childReferencePos = nextAvailableNodeID;
            // Inserting in front of the last line keeps the closing "]" at the end of the file.
            insertionPos = lines.Count - 1;
            // The object that used to be last now needs a comma because new objects follow it.
            lines[insertionPos-1] += ","; // last line (after last })

            if(m_options.ObjectsCreated == CocosOptions.Objects.OneNodePerAudioAsset)
            {
                for(int i=0;i<fileNames.Length;++i)
                {
                    Node newNode = new Node(Path.GetFileNameWithoutExtension(fileNames[i]), 1, new List<uint>() { (uint)(childReferencePos + 1) });
                    newNode.Write(ref lines, ref insertionPos, ref m_options, false);

                    AudioSource newSource = new AudioSource((uint)childReferencePos, m_dictAudioGuids[fileNames[i]], CocosID.ConvertGuidToStringID(Guid.NewGuid()));
                    newSource.Write(ref lines, ref insertionPos, ref m_options, i == fileNames.Length - 1);

                    childReferencePos += 2;
                }
            }
            else if(m_options.ObjectsCreated == CocosOptions.Objects.OneNodeForAllAudioAssets)
            {
                List<uint> childrenIDs = new List<uint>();
                for(uint i=0; i<fileNames.Length;++i)
                    childrenIDs.Add((uint)(childReferencePos + 1) + i);

                Node newNode = new Node(m_options.NodeName, 1, childrenIDs);
                newNode.Write(ref lines, ref insertionPos, ref m_options, false);

                for(int i = 0; i<fileNames.Length;++i)
                {
                    // Every component points back to the single shared node at childReferencePos.
                    AudioSource newSource = new AudioSource((uint)childReferencePos, m_dictAudioGuids[fileNames[i]], CocosID.ConvertGuidToStringID(Guid.NewGuid()));
                    newSource.Write(ref lines, ref insertionPos, ref m_options, i == fileNames.Length-1);
                }
            }

            // save the scene file.
            File.WriteAllLines(sceneFile, lines.ToArray());

            return true;
        }


        /// <summary>
        /// Copy the scene file into the library. With its guid as its name, and the original scene name appended between quotes.
        /// </summary>
        /// <param name="errorText"></param>
        /// <returns></returns>
        private bool CopySceneToLibrary(out string errorText)
        {
            CocosID.ObjectID objID = new CocosID.ObjectID();

            // retrieve the intended relative object path. First get substring for path (relative to \assets\ folder).
            string relativeObjectPath = m_options.SceneFile;
            // Keeps the path after "\assets\" (8 characters). If that text is missing, IndexOf
            // gives -1 and the whole path is kept from index 7.
            relativeObjectPath = relativeObjectPath.Substring(relativeObjectPath.ToLower().IndexOf("\\assets\\") + 8);

            // replace all backspaces with double backspaces.
            relativeObjectPath = "\"" + relativeObjectPath.Replace("\\","\\\\");

            // add quote at the end if forgotten..
            if(!relativeObjectPath.EndsWith("\""))
                relativeObjectPath += "\"";

            if(!CocosID.GetLibraryObjectIDs(m_options.ExportPath, relativeObjectPath, out objID, out errorText))
                return false;

            string targetPath      = m_options.ExportPath;
            if(!m_options.ExportPath.EndsWith("\\"))
                targetPath += "\\";

            targetPath += "library\\imports\\" + objID.Guid.ToString().Substring(0,2);
            string targetFileName  = targetPath + "\\" + objID.Guid.ToString() + ".json";

            // attempt to copy the scene file into the library.
            try
            {
                File.Copy(m_options.SceneFile, targetFileName, true);
            }
            catch
            {
                errorText = "Cannot copy the scene file into the library.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Find first insertion line in the scene file that's within the children array given a list of lines of said scene file.
        /// </summary>
        /// <param name="lines"></param>
        /// <returns></returns>
        private int GetChildrenReferencesInsertionLine(ref List<string> lines)
        {
            int pos = 0;

            // first find the scene node identifier (cc.Scene).
            for(pos = 0; pos<lines.Count; ++pos)
            {
                if (lines[pos].Contains("\"__type__\": \"cc.Scene\","))
                    break;
            }

            // next lines should be the "_children" reference (we want the next line.).
            while(pos < lines.Count)
            {
                if(lines[pos].Contains("\"_children\": ["))
                    break;

                pos++;
            }

            // iterate till we find an ending } element..
            while(pos < lines.Count)
            {
                if(lines[pos].Contains("}"))
                    break;

                pos++;
            }

            return pos;
        }
    }
}
