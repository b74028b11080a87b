/*
 * Holds the language settings, bus map names and the map from category name to category group that
 * ADX2Utils.GetGlobalSettings fills from a project's global settings file. It has no logic of its
 * own.
 */
using System.Collections.Generic;

namespace syleVel
{
    public class ADX2GlobalSettings
    {
        private List<LanguageSetting> m_languageSettings;
        public List<LanguageSetting> LanguageSettings
        {
            get { return m_languageSettings; }
            set { m_languageSettings = value; }
        }

        private List<string> m_busMaps;
        public List<string> BusMaps
        {
            get { return m_busMaps; }
            set { m_busMaps = value; }
        }
        
        private Dictionary<string, string> m_categories;
		public Dictionary<string, string> Categories
		{
			get { return m_categories; }
			set { m_categories = value; }
		}
    }
}
