using Decal.Adapter;
using Decal.Adapter.Wrappers;
using EventCalendar;

namespace Charstats
{
    /// <summary>
    /// The objects that live from the plug-in's start to its shutdown; null before Create and after
    /// Destroy.
    /// </summary>
    static class Decorators
    {
        public static CoreManager Core { get; private set; }
        public static PlayerData PlayerData { get; private set; }
        public static CalendarClient EventCalendar { get; private set; }

        public static void Create(CoreManager core, PluginHost host)
        {
            Core = core;
            PlayerData = new PlayerData();
            EventCalendar = new CalendarClient();
        }

        public static void Destroy()
        {
            Core = null;
            PlayerData = null;
            EventCalendar = null;
        }
    }
}
