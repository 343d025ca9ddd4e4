using System.Collections.Generic;

namespace Charstats
{
    class TimerObject
    {
        private readonly double m_Seconds;
        private readonly TimerCallback m_Callback;
        private double m_Left;

        /// <summary>
        /// A repeatable timer runs again every m_Seconds; any other runs once and is dropped.
        /// </summary>
        public bool Repetable { get; set; }

        public TimerObject(double seconds, TimerCallback callback)
        {
            m_Seconds = seconds;
            m_Left = seconds;
            m_Callback = callback;
        }

        /// <summary>
        /// Returns true when the timer is done and can be dropped.
        /// </summary>
        public bool Update(double elapsed)
        {
            m_Left -= elapsed;
            if (m_Left > 0)
                return false;
            m_Callback();
            m_Left += m_Seconds;
            return !Repetable;
        }
    }

    /// <summary>
    /// Holds the plug-in's timers; the main timer moves them on with Update.
    /// </summary>
    class MyTimer
    {
        private readonly List<TimerObject> m_Timers = new List<TimerObject>();

        public TimerObject At(double seconds, TimerCallback callback)
        {
            TimerObject timer = new TimerObject(seconds, callback);
            m_Timers.Add(timer);
            return timer;
        }

        public void Update(double elapsed)
        {
            // A copy, because a callback may add timers while this runs.
            foreach (TimerObject timer in m_Timers.ToArray())
            {
                if (timer.Update(elapsed))
                    m_Timers.Remove(timer);
            }
        }

        public void RemoveAll()
        {
            m_Timers.Clear();
        }
    }
}
