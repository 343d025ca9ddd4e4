/*
 * Asks each calendar path in turn for a server's events and hands the merged list to the callbacks
 * registered since the last refresh. Post answers before it returns, so every path's lambda has
 * filled the shared items and success before any callback is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Charstats;

namespace EventCalendar
{
    /// <summary>
    /// Fetches the events of a server from every calendar path (PluginCoreInfo.CalendarPaths).
    /// </summary>
    class CalendarClient
    {
        private readonly List<EventListCallback> m_Callbacks = new List<EventListCallback>();

        /// <summary>
        /// The callback is called once, after the next RefreshEventList, and then dropped.
        /// </summary>
        public void RegisterCallback(EventListCallback callback)
        {
            m_Callbacks.Add(callback);
        }

        public void RefreshEventList(string server)
        {
            bool success = true;
            List<EventItem> items = new List<EventItem>();
            foreach (string calendarPath in PluginCoreInfo.CalendarPaths)
            {
                PlayerData.Post(calendarPath, new NameValueCollection { { "server", server } }, (result, answer) =>
                {
                    // One failed path fails the whole refresh: the callbacks get false and null
                    // even when other paths' events were read. With no paths, they get true and an
                    // empty list.
                    success &= result;
                    if (!result)
                    {
                        Debug.LogString("Calendar " + calendarPath + ": " + answer);
                        return;
                    }
                    foreach (string line in answer.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] fields = line.Split('\t');
                        items.Add(new EventItem { Name = fields[0], User = fields[1] });
                    }
                });
            }

            // The list is copied and cleared first, so a callback that registers again waits for
            // the next refresh.
            List<EventListCallback> callbacks = new List<EventListCallback>(m_Callbacks);
            m_Callbacks.Clear();
            foreach (EventListCallback callback in callbacks)
            {
                callback(success, success ? items : null);
            }
        }
    }
}
