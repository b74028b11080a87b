using System.Collections.Generic;
using System.IO;

namespace syleVel
{
    static class FileUtils
    {
        /// <summary>
        /// Maps each file path to a display name for its folder. Different folders that share a
        /// last path segment get " 2", " 3" and so on added. For example, a\Drums gets Drums and
        /// b\Drums gets Drums 2. Duplicate file paths throw, because files2.Add rejects a key it
        /// already has.
        /// </summary>
        public static SortedDictionary<string, string> GetFolderNames(List<string> files)
        {
            SortedDictionary<string, string> folders = new SortedDictionary<string, string>();
            SortedDictionary<string, string> files2 = new SortedDictionary<string, string>();

            foreach (string file in files)
            {
                string folder = Path.GetDirectoryName(file);
                string folderName = new DirectoryInfo(folder).Name;
                string curName = folderName;
                string curFolder = "";
                uint num = 2;
                bool bNumbered = false;

                // Check if this folder was already added
                if (folders.TryGetValue(curName, out curFolder) == true)
                {
                    // Oh but the folder name is the same!
                    // Let's try with a number appended and so on until we succeed.
                    while (folders.TryGetValue(curName, out curFolder) == true && curFolder != folder)
                    {
                        curName = folderName + " " + num.ToString();
                        num++;
                        bNumbered = true;
                    }

                    // If we found a number not already used, add it, so we can map it later on
                    if (bNumbered == true && folders.TryGetValue(curName, out curFolder) != true)
                    {
                        folders.Add(curName, folder);
                    }
                }
                else // This folder was not already added
                {
                    // Add it as is
                    folders.Add(curName, folder);
                }
                files2.Add(file, curName);
            }
            return files2;
        }
    }
}
