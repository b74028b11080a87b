/*
 * Holds one language entry from the global settings file: the language name plus an output folder,
 * a replacement folder, a replacement language, a prefix and a suffix, each kept as given through
 * plain properties.
 */
namespace syleVel
{
    public class LanguageSetting
    {
        /// <summary>
        /// Leaves every field null, whereas GetGlobalSettings uses the six-argument constructor and
        /// passes empty strings for absent attributes.
        /// </summary>
        public LanguageSetting()
        {
        }

        /// <summary>
        /// Stores the arguments in the order shown without checks, so null or empty values are kept
        /// as they are.
        /// </summary>
        public LanguageSetting(string language, string outputFolder, string replaceFolder, string replaceLanguage, string prefix, string suffix)
        {
            this.m_language = language;
            this.m_outputFolder = outputFolder;
            this.m_replaceFolder = replaceFolder;
            this.m_replaceLanguage = replaceLanguage;
            this.m_prefix = prefix;
            this.m_suffix = suffix;

        }

        private string m_language;
        public string Language
        {
            get { return m_language; }
            set { m_language = value; }
        }

        private string m_outputFolder;
        public string OutputFolder
        {
            get { return m_outputFolder; }
            set { m_outputFolder = value; }
        }

        private string m_replaceFolder;
        public string ReplaceFolder
        {
            get { return this.m_replaceFolder; }
            set { this.m_replaceFolder = value; }
        }

        private string m_replaceLanguage;
        public string ReplaceLanguage
        {
            get { return m_replaceLanguage; }
            set { m_replaceLanguage = value; }
        }

        private string m_prefix;
        public string Prefix
        {
            get { return this.m_prefix; }
            set { this.m_prefix = value; }
        }

        private string m_suffix;
        public string Suffix
        {
            get { return this.m_suffix; }
            set { this.m_suffix = value; }
        }
    }
}
