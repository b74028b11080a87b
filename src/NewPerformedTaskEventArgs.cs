/*
 * Event data carrying the text of the task being performed, set by the constructor, and a Cancel
 * flag that starts false.
 */
using System;

namespace syleVel
{
    public class NewPerformedTaskEventArgs : System.EventArgs
    {
        private string m_task = "";
        private bool m_bCancel;

        public string Task
        {
            get { return m_task; }
            set { m_task = value; }
        }

        public bool Cancel
        {
            get { return m_bCancel; }
            set { m_bCancel = value; }
        }

        public NewPerformedTaskEventArgs(string task)
        {
            m_task = task;
        }
    }
}
