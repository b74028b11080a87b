/*
 * Event data carrying a completion percentage as a float, plus a Cancel flag that starts false and
 * that anyone holding the object may set.
 */
using System;

namespace syleVel
{
    public class NewCompletionPercentageEventArgs : System.EventArgs
    {
        private float m_percentage;
        private bool m_bCancel;

        public float Percentage
        {
            get { return m_percentage; }
            set { m_percentage = value; }
        }

        public bool Cancel
        {
            get { return m_bCancel; }
            set { m_bCancel = value; }
        }

        public NewCompletionPercentageEventArgs(float percentage)
        {
            m_percentage = percentage;
        }
    }
}
