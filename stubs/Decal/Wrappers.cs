// Stand-in for Decal's wrappers (see Adapter.cs): the host, the character and world filters, the
// event-args types that Charstats's handlers name, and a view that holds its controls in memory.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Decal.Interop.Core;

namespace Decal.Adapter.Wrappers
{
    public class PluginHost
    {
        public HooksWrapper Actions { get; } = new HooksWrapper();
        public View View { get; private set; }

        public View LoadView(string xml)
        {
            View = new View(xml);
            return View;
        }
    }

    public class HooksWrapper
    {
        /// <summary>
        /// Prints the text to standard output and ignores the color, unlike Decal, which writes it
        /// to the game's chat window in that color.
        /// </summary>
        public void AddChatText(string text, int color) { Console.WriteLine(text); }
    }

    public class CharacterFilter
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public string Server { get; set; }
        public int ServerPopulation { get; set; }
        public event EventHandler LoginComplete;
        public event EventHandler<LogoffEventArgs> Logoff;

        public void RaiseLoginComplete() { Events.Raise(LoginComplete, this, EventArgs.Empty); }
        public void RaiseLogoff() { Events.Raise(Logoff, this, new LogoffEventArgs()); }
    }

    public class WorldFilter
    {
        public Dictionary<int, WorldObject> Objects { get; } = new Dictionary<int, WorldObject>();
        public WorldObject this[int id] { get { return Objects[id]; } }

        public event EventHandler<ResetTradeEventArgs> ResetTrade;
        public event EventHandler<ReleaseObjectEventArgs> ReleaseObject;
        public event EventHandler ReleaseDone;
        public event EventHandler<MoveObjectEventArgs> MoveObject;
        public event EventHandler FailToCompleteTrade;
        public event EventHandler<FailToAddTradeItemEventArgs> FailToAddTradeItem;
        public event EventHandler<EnterTradeEventArgs> EnterTrade;
        public event EventHandler<EndTradeEventArgs> EndTrade;
        public event EventHandler<DeclineTradeEventArgs> DeclineTrade;
        public event EventHandler<CreateObjectEventArgs> CreateObject;
        public event EventHandler<ChangeObjectEventArgs> ChangeObject;
        public event EventHandler<ApproachVendorEventArgs> ApproachVendor;
        public event EventHandler<AddTradeItemEventArgs> AddTradeItem;
        public event EventHandler<AcceptTradeEventArgs> AcceptTrade;
    }

    public class WorldObject
    {
        private readonly CoordsObject m_Coordinates;
        public WorldObject(double northSouth, double eastWest) { m_Coordinates = new CoordsObject(northSouth, eastWest); }
        public CoordsObject Coordinates() { return m_Coordinates; }
    }

    public class CoordsObject
    {
        private readonly double m_NorthSouth, m_EastWest;
        public CoordsObject(double northSouth, double eastWest) { m_NorthSouth = northSouth; m_EastWest = eastWest; }

        /// <summary>Prints like "12.3N, 45.6E".</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.0}{1}, {2:0.0}{3}", Math.Abs(m_NorthSouth),
                m_NorthSouth < 0 ? "S" : "N", Math.Abs(m_EastWest), m_EastWest < 0 ? "W" : "E");
        }
    }

    public class LogoffEventArgs : EventArgs { }
    public class ResetTradeEventArgs : EventArgs { }
    public class ReleaseObjectEventArgs : EventArgs { }
    public class MoveObjectEventArgs : EventArgs { }
    public class FailToAddTradeItemEventArgs : EventArgs { }
    public class EnterTradeEventArgs : EventArgs { }
    public class EndTradeEventArgs : EventArgs { }
    public class DeclineTradeEventArgs : EventArgs { }
    public class CreateObjectEventArgs : EventArgs { }
    public class ChangeObjectEventArgs : EventArgs { }
    public class ApproachVendorEventArgs : EventArgs { }
    public class AddTradeItemEventArgs : EventArgs { }
    public class AcceptTradeEventArgs : EventArgs { }
    public class SpellCastEventArgs : EventArgs { }
    public class ChangeEnchantmentsEventArgs : EventArgs { }
    public class ChangeFellowshipEventArgs : EventArgs { }
    public class ChangePlayerEventArgs : EventArgs { }
    public class ChangePortalModeEventArgs : EventArgs { }
    public class SettingsEventArgs : EventArgs { }
    public class ChangeShortcutEventArgs : EventArgs { }
    public class ChangeSpellbarEventArgs : EventArgs { }
    public class ChangeVitalEventArgs : EventArgs { }
    public class ChangeExperienceEventArgs : EventArgs { }
    public class DeathEventArgs : EventArgs { }
    public class LoginEventArgs : EventArgs { }
    public class SpellbookEventArgs : EventArgs { }
    public class StatusMessageEventArgs : EventArgs { }

    /// <summary>A plug-in's view: its lists and checkboxes by name, read from the view XML.</summary>
    public class View : IDisposable
    {
        public Dictionary<string, object> Controls { get; } = new Dictionary<string, object>();

        public View(string xml)
        {
            foreach (XElement control in XDocument.Parse(xml).Descendants("control"))
            {
                string name = (string)control.Attribute("name");
                // Only list and checkbox controls are made in this stub, and controls of any other
                // type are left out of Controls, unlike Decal, which builds every control that the
                // view XML declares.
                if ((string)control.Attribute("type") == "list")
                    Controls[name] = new ListControl((int)control.Attribute("columns"));
                else if ((string)control.Attribute("type") == "checkbox")
                    Controls[name] = new CheckBoxControl { Text = (string)control.Attribute("text") };
            }
        }

        public void Dispose()
        {
            Controls.Clear();
        }
    }

    public class ListControl
    {
        private readonly int m_Columns;
        public ListControl(int columns) { m_Columns = columns; }
        public List<ListControlCell[]> Rows { get; } = new List<ListControlCell[]>();

        public ListControlCell[] Add()
        {
            ListControlCell[] row = Enumerable.Range(0, m_Columns).Select(i => new ListControlCell()).ToArray();
            Rows.Add(row);
            return row;
        }
    }

    public class ListControlCell
    {
        public Color Color { get; set; }
        public string Text { get; set; }
    }

    public class CheckBoxControl
    {
        public string Text { get; set; }
        public bool Checked { get; set; }
        public event EventHandler Change;

        /// <summary>The user clicked the box.</summary>
        public void Click()
        {
            Checked = !Checked;
            Events.Raise(Change, this, EventArgs.Empty);
        }
    }
}
