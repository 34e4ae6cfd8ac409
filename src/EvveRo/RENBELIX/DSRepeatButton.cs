/*
 * Turns a standard button into one that keeps clicking while a mouse button is held down.
 * MouseDown starts a WinForms timer with the initial delay. Each tick switches the timer to the
 * repeat delay and clicks through PerformClick while the press lasts, and MouseUp stops the timer.
 * The once flag lets OnClick drop the ordinary click raised on release after repeats have fired.
 */
using System;
using System.Windows.Forms;

namespace EvveRo.RENBELIX
{
    public class DSRepeatButton : System.Windows.Forms.Button
    {
        private System.Windows.Forms.Timer m_timer;
        private int m_initdelay = 500;
        private int m_repdelay = 100;
        private bool down = false;
        private bool once = false;

        public DSRepeatButton()
        {
            this.MouseUp += new MouseEventHandler(RepeatButton_MouseUp);
            this.MouseDown += new MouseEventHandler(RepeatButton_MouseDown);

            m_timer = new System.Windows.Forms.Timer();
            m_timer.Tick += new System.EventHandler(TimerProcess);
            m_timer.Enabled = false;
        }

        private void TimerProcess(Object o1, EventArgs e1)
        {
            // The interval is reset on every tick, so the first wait uses InitialDelay and later
            // ones RepeatDelay. With the defaults, holding for 750 ms gives clicks near 500, 600
            // and 700 ms, and the release click is dropped.
            m_timer.Interval = m_repdelay;

            if (down)
            {
                once = true;
                this.PerformClick();
            }
        }

        protected override void OnClick(EventArgs e)
        {
            // Clicks from the timer always pass because down is true then. Other clicks pass only
            // while no repeat has fired during the current press.
            if (!once || down)
            {
                base.OnClick(e);
            }
        }

        private void RepeatButton_MouseDown(Object sender, MouseEventArgs e)
        {
            m_timer.Interval = m_initdelay;
            m_timer.Enabled = true;
            down = true;
            once = false;
        }

        private void RepeatButton_MouseUp(Object sender, MouseEventArgs e)
        {
            m_timer.Enabled = false;
            down = false;
        }

        public int InitialDelay
        {
            get { return m_initdelay; }
            set
            {
                m_initdelay = value;
                // Values below 100 ms are raised to 100. A new value applies from the next press.
                if (m_initdelay < 100) m_initdelay = 100;
            }
        }

        public int RepeatDelay
        {
            get { return m_repdelay; }
            set
            {
                m_repdelay = value;
                if (m_repdelay < 100) m_repdelay = 100;
            }
        }
    }//public class DSRepeatButton : System.Windows.Forms.Button
}
