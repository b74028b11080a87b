/*
 * A plain holder for a character, an actor, a script line and a list of meta tags, all null until
 * set. MetaTags hands out the stored list itself, so changes made through it affect this object.
 */
using System;
using System.Collections.Generic;

namespace syleVel
{
    public class FileExtraData
    {
        private string m_character;
        private string m_actor;
        private string m_scriptLine;
        private List<String> m_metaTags;

        public String Character
        {
            get { return m_character; }
            set { m_character = value; }
        }

        public String Actor
        {
            get { return m_actor; }
            set { m_actor = value; }
        }

        public String ScriptLine
        {
            get { return m_scriptLine; }
            set { m_scriptLine = value; }
        }

        public List<String> MetaTags
        {
            get { return m_metaTags; }
            set { m_metaTags = value; }
        }
    }
}
