using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

namespace syleVel
{
    /// <summary>
    /// Misc util functions for dealing with Cocos Creator.
    /// </summary>
    public static class CocosUtils
    {
        /// <summary>
        /// Returns true if the given project path is a valid Cocos Creator project.
        /// </summary>
        /// <param name="projectPath"></param>
        /// <returns></returns>
        public static bool IsValidProject(string projectPath, out string errorText)
        {
            // the project folder has to contain a "project.json" file,
            // and first line has to be "{", second line has to also read "      \"engine\": \"cocos2d-html5\","
            string projectFile = projectPath + Path.DirectorySeparatorChar + "project.json";

            // if no project file exists..
            if(!File.Exists(projectFile))
            {
                errorText = "Could not find the project.json file in the project folder.";
                return false;
            }

            // else verify it's a valid project.
            // Check out the top lines of the file..
            string[] projectLines = File.ReadAllLines(projectFile);
            string secondLine = projectLines.Length > 1 ? projectLines[1].Trim(new char[]{' '}) : "";
            if(secondLine != "\"engine\": \"cocos2d-html5\"," && secondLine != "\"engine\": \"cocos-creator-js\",")
            {
                errorText = "The header of the project file was not recognized.";
                return false;
            }

            // assets folder must exist...
            if(!Directory.Exists(projectPath + Path.DirectorySeparatorChar + "assets"))
            {
                errorText = "Could not locate the asset folder.";
                return false;
            }

            // well, let's leave it at that for the moment...
            errorText = "";
            return true;
        }

        /// <summary>
        /// Returns all scene files (.fire) in the given project path.
        /// </summary>
        /// <param name="projectPath"></param>
        /// <returns></returns>
        public static List<string> GetSceneFiles(string projectPath)
        {
            // get all scene files.
            List<string> allSceneFiles = new List<string>();

            // Searches all subfolders; a large project tree makes this slow.
            string[] sceneFiles = Directory.GetFiles(projectPath, "*.fire", System.IO.SearchOption.AllDirectories);

            foreach(string sceneFile in sceneFiles)
            {
                // make sure the file is not in the "backupassets" folder (as that folder apparently is a remnant left over from something that should have been deleted...
                if (!sceneFile.ToLower().Contains("backupassets"))
                    allSceneFiles.Add(sceneFile);
                   
            }

            return allSceneFiles;
        }

        /// <summary>
        /// Returns true if the given scene file is a valid Cocos Creator scene.
        /// </summary>
        /// <param name="sceneFile"></param>
        /// <returns></returns>
        public static bool IsValidSceneFile(string sceneFile)
        {
            // exists?
            if(!File.Exists(sceneFile))
                return false;

            // ends with ".fire"?
            if(Path.GetExtension(sceneFile).ToLower() != ".fire")
                return false;

            // read both lines.
            string[] lines = File.ReadAllLines(sceneFile);

            // is the first line a [ and the second a { and third is a "\"__type__\": \"cc.SceneAsset\"?.
            if(lines.Length < 3 || lines[0] != "[" || lines[1] != "  {" || lines[2] != "    \"__type__\": \"cc.SceneAsset\",")
                return false;

            return true;
        }
    }
}
