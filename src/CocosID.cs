using System;
using System.IO;
using System.Text.RegularExpressions;

namespace syleVel
{
    /// <summary>
    /// Helpers for Cocos scene object indexes, short string ids and library lookups.
    /// </summary>
    static class CocosID
    {
        /// <summary>
        /// Returns the next available ID based on the ID's in the given scene file. Returns -1 upon failure to parse scene file.
        /// </summary>
        /// <param name="sceneFile"></param>
        /// <returns></returns>
        public static int GetNextAvailableNodeID(string sceneFile)
        {
            // can't parse the scene file if it doesn't exist!
            if (!File.Exists(sceneFile))
                return -1;

            // only attempt to parse fire files.
            if(Path.GetExtension(sceneFile).ToLower() != ".fire")
                return -1;

            int nextAvailableID = 0;

            // parse all lines.
            string[] lines = File.ReadAllLines(sceneFile);
            foreach(string line in lines)
            {
                // look for __id__ element.
                if(line.Contains("\"__id__\""))
                {
                    // get the identifier zone..
                    string[] idChunks = line.Split(':');

                    // convert to integer and make sure it is larger than next available ID.
                    int id = Convert.ToInt32(idChunks[1].TrimEnd(new char[]{' ', ','}));
                    if(id > nextAvailableID)
                        nextAvailableID = id;
                }
            }

            // return the next available id (add one).
            return ++nextAvailableID;
        }

        public static Guid ConvertStringIDToGuid(string stringID)
        {
            // FromBase64String needs the '=' padding back that ConvertGuidToStringID removes.
            return new Guid(Convert.FromBase64String(stringID + new string('=', (4 - stringID.Length % 4) % 4)));
        }

        public static string ConvertGuidToStringID(Guid guid)
        {
            // 16 Guid bytes make 24 Base64 characters, two of them '=' padding; trimming leaves
            // 22.
            string stringId = Convert.ToBase64String(guid.ToByteArray()).TrimEnd(new char[] {'='});
            return stringId;
        }


        public struct ObjectID
        {
            public Guid Guid;
            public long AssetTimeID;
            public long MetaTimeID;
        }

        // returns true if the guid and timestamps could be determined for the given object path. All input and output paths are relative paths for file objects, ie. they start with "assets"
        // and use a double backspace as folder delimiter
        public static bool GetLibraryObjectIDs(string projectPath, string objectPath, out ObjectID objectID, out string errorText) 
        {
            objectID = new ObjectID();
            errorText = "";

            // the object path must be within quotes.
            if(!objectPath.StartsWith("\"") || !objectPath.EndsWith("\""))
            {
                errorText = "The object path must be between quotes";
                return false;
            }

            // first get the uuid-to-mtime as that holds all the lines to the ID and timestamp info.
            string uuidToMTimePath = projectPath + "\\library\\uuid-to-mtime.json";

            // if the file doesn't exit..
            if(!File.Exists(uuidToMTimePath))
            {
                errorText = "Could not open the uuid-to-mtime.json file.";
                return false;
            }

            // read all lines from the file.
            string[] lines = File.ReadAllLines(uuidToMTimePath);

            // find the entry associated with the given object's path.
            for(int i=0;i<lines.Length;++i)
            {
                string line = lines[i].Trim();

                // find the right guid line first..
                if(line.StartsWith("\"") && line.EndsWith(": {"))
                {
                    // at last 3 lines after GUID look for right path..
                    string path = lines[i+3].Split(':')[1].Trim();

                    if(path == objectPath)
                    {
                        objectID.Guid        = new Guid(line.Split('\"')[1]);
                        // Keeps digits only, so decimal points and signs in the timestamp are
                        // dropped before parsing.
                        objectID.AssetTimeID = System.Convert.ToInt64(Regex.Replace(lines[i+1], "[^\\d]",""));
                        objectID.MetaTimeID  = System.Convert.ToInt64(Regex.Replace(lines[i+2], "[^\\d]",""));

                        return true;
                    }
                }
            }

            errorText = "Could not find the object in the uuid-to-mtime.json file.";
            return false;
        }
    }
}
