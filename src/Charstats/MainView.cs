using System.Collections.Generic;
using System.IO;
using Decal.Adapter.Wrappers;
using MyClasses.MetaViewWrappers;

namespace Charstats
{
    /// <summary>
    /// The plug-in's view, from mainView.xml: the settings' checkboxes and the event list.
    /// </summary>
    static class MainView
    {
        /// <summary>
        /// The keys of the character's settings, each shown by the checkbox of the same name.
        /// </summary>
        public static readonly string[] SettingKeys = { "Buffbot", "Tradebot", "CraftBot", "Components", "Hidden", "ShowLocation" };

        private static View m_View;
        private static List<ICheckBox> m_CheckBoxes;
        public static IList EventList;

        public static void ViewInit(PluginHost host)
        {
            using (StreamReader reader = new StreamReader(typeof(MainView).Assembly.GetManifestResourceStream("Charstats.mainView.xml")))
            {
                m_View = host.LoadView(reader.ReadToEnd());
            }
            EventList = new DecalList("EventList", (ListControl)m_View.Controls["EventList"]);
            m_CheckBoxes = new List<ICheckBox>();
            foreach (string key in SettingKeys)
            {
                ICheckBox checkBox = new DecalCheckBox(key, (CheckBoxControl)m_View.Controls[key]);
                // A click is kept in the character's settings, which SaveSettings writes at logoff.
                checkBox.Change += (sender, e) => PluginCoreInfo.Setting.AddValue(checkBox.Name, checkBox.Checked ? "true" : "false");
                m_CheckBoxes.Add(checkBox);
            }
        }

        /// <summary>
        /// Ticks each box from the character's settings.
        /// </summary>
        public static void SetupSettings()
        {
            foreach (ICheckBox checkBox in m_CheckBoxes)
            {
                checkBox.Checked = PluginCoreInfo.Setting.GetValue(checkBox.Name) == "true";
            }
        }

        public static void ViewDestroy()
        {
            foreach (ICheckBox checkBox in m_CheckBoxes)
            {
                checkBox.Dispose();
            }
            EventList.Dispose();
            m_View.Dispose();
            m_CheckBoxes = null;
            EventList = null;
            m_View = null;
        }
    }
}
