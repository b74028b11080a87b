using System;
using System.IO;

namespace syleVel
{
    /// <summary>
    /// Class that mirrors a Cocos meta-file.
    /// </summary>
    public class MetaFile
    {
        public enum MetaType
        {
            AudioFile,
            AudioFolder
        }

        private Version  m_version;
        private Guid     m_uuID;
        private MetaType m_type;

        /// <summary>
        /// Version of the meta file.
        /// </summary>
        public Version Version
        {
            get{ return m_version; }
            set { m_version = value;}
        }

        /// <summary>
        /// UUID (UNIQUE IDENTIFIER) of the asset described by this file.
        /// </summary>
        public Guid UUID
        {
            get{ return m_uuID; }
            set { m_uuID = value;}
        }

        /// <summary>
        /// Type of CocosMetaFile.
        /// </summary>
        public MetaType Type
        {
            get{ return m_type; }
            set { m_type = value;}
        }

        /// <summary>
        /// Generate a Cocos meta-file with default values.
        /// </summary>
        /// <param name="version"></param>
        public MetaFile(MetaType type, Version version, Guid uuid)
        {
            m_type    = type;
            m_version = version;
            m_uuID    = uuid;
        }

        /// <summary>
        /// Write the meta file to the given file (.meta).
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="options"></param>
        public bool Write(string fileName, ref CocosOptions options, out string errorText)
        {
            // A failed open returns false with a message; nothing is partly written.
            errorText = "";

            // attempt to open the output file for writing.
            StreamWriter output = null;

            try
            {
                // CreateText overwrites an existing .meta file.
                output = File.CreateText(fileName);
            }
            catch
            {
                errorText = "Unable to write the file: \n" + fileName + "\nMake sure that the file is not already open, that it is not read-only, and that you have access rights.";
                return false;
            }


            // write the meta data.
            output.WriteLine("{");
            output.WriteLine("  \"ver\": \"" + m_version.ToString() + "\",");
            output.WriteLine("  \"uuid\": \"" + m_uuID.ToString() + "\",");

            if(m_type == MetaType.AudioFile)
                output.WriteLine("  \"downloadMode\": " + ((uint)options.DownloadMode).ToString() + ",");
            else if(m_type == MetaType.AudioFolder)
            {
                output.WriteLine("  \"isSubpackage\": false,");
                output.WriteLine("  \"subpackageName\": \"\",");
            }

            // Last key, no trailing comma, so the JSON stays valid whichever type branch ran.
            output.WriteLine("  \"subMetas\": {}");
            output.WriteLine("}");

            output.Close();
            return true;
        }
    }
}
