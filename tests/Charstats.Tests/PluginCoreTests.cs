/*
 * Tests that drive PluginCore the way Decal does: dispatching messages on EchoFilter, typing
 * commands, raising login and logoff on CharacterFilter, and clicking check boxes. Each test then
 * checks the log files, chat, view rows, the Decorators and PluginCoreInfo statics, or what the
 * shared StatsServer recorded and printed. The character is "Test Server/50001", so records in the
 * shared server's Records overwrite one another across tests.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Decal.Adapter;
using Xunit;

namespace Charstats.Tests
{
    /// <summary>
    /// What the plug-in does, through PluginCore as Decal loads it.
    /// </summary>
    public class PluginCoreTests
    {
        [Fact]
        public void StartClearsTheLogsReadsSetDisAndMakesTheCharactersFolder()
        {
            using (Plugin plugin = new Plugin())
            {
                // A stale Errors.log is written before Load so the assertion proves that startup
                // empties it.
                File.WriteAllText(plugin.InFolder("Errors.log"), "old");
                plugin.Load();
                Assert.Equal("", plugin.Read("Errors.log"));
                Assert.Contains("Debug: True", plugin.Read("FullLog.log"));
                // The bare site in Paths§ shows up in the log with /Incoming.php appended, and the
                // one in Events§ with /Calendar.php appended.
                Assert.Contains("Path: " + Plugin.Website + "/Incoming.php", plugin.Read("FullLog.log"));
                Assert.Contains("Event Path: " + Plugin.Website + "/Calendar.php", plugin.Read("FullLog.log"));
                Assert.True(Directory.Exists(plugin.InFolder("Characters")));
            }
        }

        [Fact]
        public void StartWithoutTheDebugLineOrDataDisLogsItAndCompletes()
        {
            // Set.dis here has no Debug line and there is no Data.dis. Startup still finishes,
            // logging a NullReferenceException to Errors.log and a startup result of False.
            using (Plugin plugin = new Plugin("Paths§" + Plugin.Website, dataDis: false).Load())
            {
                Assert.Contains("NullReferenceException", plugin.Read("Errors.log"));
                Assert.DoesNotContain("Path: ", plugin.Read("FullLog.log"));
                Assert.Contains("Startup callback fired. result = False", plugin.Read("FullLog.log"));
            }
        }

        [Fact]
        public void TestskillAnswersWithASkillNameALine()
        {
            using (Plugin plugin = new Plugin().Login())
            {
                plugin.Core.TypeCommand("testskill");
                // EndsWith ignores the login lines that come first in chat; only the five lines
                // from the command are checked.
                Assert.EndsWith("\n35:Leadership\n36:Loyalty\n37:Fletching\n38:Alchemy\n39:Cooking", plugin.Chat);
            }
        }

        [Fact]
        public void LoginWarnsOfANewerVersionOrAnUnreachableWebsite()
        {
            using (Plugin plugin = new Plugin().Login())
            {
                Assert.Contains("Charstats Started. There are currently 1234 players online on Test Server.", plugin.Chat);
                // The server knows version 9 and the plug-in reports itself as 8 (it uploads
                // version=8 in the dis test), which gives the "v1.8 … v1.9" warning.
                Assert.Contains("old version of Charstats (Installed: v1.8 Latest: v1.9)", plugin.Chat);
            }
            // With Paths on the Closed port, the version request fails and chat shows the fetch
            // error instead.
            using (Plugin plugin = new Plugin("Debug§false\nPaths§" + Plugin.Closed).Login())
            {
                Assert.Contains("Error fetching data from server.", plugin.Chat);
            }
        }

        /// <summary>
        /// Builds one property-update message of the given type, carrying the property key and its
        /// new value.
        /// </summary>
        static Message Update(int type, int key, object value)
        {
            Message message = new Message(type);
            message.Set("key", key).Set("value", value);
            return message;
        }

        [Fact]
        public void DisUploadsTheRecordOfTheServerMessages()
        {
            using (Plugin plugin = new Plugin().Login())
            {
                // Each update below shows up in the uploaded record: skill 37 in trained as
                // 37:5:200:1, augmentation 219 as 219:3, and lum 7, sent as a long, as 7:99.
                plugin.Core.EchoFilter.Dispatch(Update(0x2dd, 37, Host.Skill(5, 1, 200, 1)));
                plugin.Core.EchoFilter.Dispatch(Update(0x2e1, 37, 2));
                plugin.Core.EchoFilter.Dispatch(Update(0x2ce, 219, 3));
                plugin.Core.EchoFilter.Dispatch(Update(0x2cf, 7, 99L));
                plugin.Core.TypeCommand("dis");
                // Records is read straight after the command, keyed by server name and character
                // id.
                NameValueCollection record = Plugin.Server.Records["Test Server/50001"];
                Assert.Equal("name=Arwen location=12.3N, 45.6W version=8 specialized=35:100:5000:10 " +
                    "trained=36:50:4294967295:5|37:5:200:1 untrained= augs=218:1|219:3 lums=6:123456789012|7:99|333:5 " +
                    "allegiancename=Rivendell followers=1 monarchyfollowers=42 monarch=Elrond:1:1:2:30:40:100 " +
                    "patron=Aragorn:1:1:2:30:40:200 vassals=Frodo:1:1:2:30:40:300 buffbot=false showlocation=false",
                    string.Join(" ", "name location version specialized trained untrained augs lums allegiancename followers monarchyfollowers monarch patron vassals buffbot showlocation"
                        .Split(' ').Select(key => key + "=" + record[key])));
            }
        }

        [Fact]
        public void ACharacterHeadingItsAllegianceIsItsOwnMonarchAndPatronAndTheMonarchPatronOfItsVassal()
        {
            // The allegiance holds one record, naming the character's id. The character is then
            // both its own monarch and its own patron, and its data ends in 50001.
            Message allegiance = new Message(0xF7B0);
            allegiance.Set("event", 0x20).Set("allegianceSize", 1).Set("followers", 1).Set("allegianceName", "Rivendell")
                .Set("recordCount", 1).Set("records", new MessageStruct().Add(Host.Record("Frodo", Host.CharacterId, 300)));
            using (Plugin plugin = new Plugin().Login(allegiance))
            {
                Assert.Equal("Arwen:2:3:4:55:110:50001", Decorators.PlayerData.Monarch.GetSendable());
                Assert.Equal("Arwen:2:3:4:55:110:50001", Decorators.PlayerData.Patron.GetSendable());
            }
            // The same message is reused with two records. Elrond, id 100, now comes first, and
            // the patron becomes Elrond.
            allegiance.Set("recordCount", 2).Set("records", new MessageStruct().Add(Host.Record("Elrond", 0, 100))
                .Add(Host.Record("Arwen", 100, Host.CharacterId)));
            using (Plugin plugin = new Plugin().Login(allegiance))
            {
                Assert.Equal("Elrond:1:1:2:30:40:100", Decorators.PlayerData.Patron.GetSendable());
            }
        }

        [Fact]
        public void LogoffSendsTheLogout()
        {
            using (Plugin plugin = new Plugin().Login())
            {
                // StatsServer prints each request to the console. The output is captured to see
                // the logout post and restored in finally so later tests still print.
                TextWriter console = Console.Out;
                StringWriter printed = new StringWriter();
                Console.SetOut(printed);
                try { plugin.Core.CharacterFilter.RaiseLogoff(); }
                finally { Console.SetOut(console); }
                Assert.Contains("/Incoming.php action=logout server=Test Server id=50001", printed.ToString());
            }
        }

        [Fact]
        public void ClickedSettingsAreUploadedSavedAtLogoffAndShownAtTheNextLogin()
        {
            using (Plugin plugin = new Plugin().Login())
            {
                Assert.False(plugin.CheckBox("Hidden").Checked);
                plugin.CheckBox("Hidden").Click();
                plugin.CheckBox("ShowLocation").Click();
                plugin.Core.TypeCommand("dis");
                Assert.Equal("true", Plugin.Server.Records["Test Server/50001"]["hidden"]);
                // Logoff writes the settings to Characters/, in a file named by the id followed by
                // the server name.
                plugin.Core.CharacterFilter.RaiseLogoff();
                Assert.Contains("Hidden§true\nShowLocation§true", plugin.Read("Characters/50001Test Server.set"));
                // Unloading first lets Login load again from the same folder, so the saved
                // ShowLocation comes back checked and the unclicked Buffbot stays unchecked.
                plugin.PluginCore.Unload();
                plugin.Login();
                Assert.True(plugin.CheckBox("ShowLocation").Checked);
                Assert.False(plugin.CheckBox("Buffbot").Checked);
            }
        }

        [Fact]
        public void ShutdownReleasesTheViewAndTheDataWithoutErrors()
        {
            using (Plugin plugin = new Plugin().Login())
            {
                plugin.PluginCore.Unload();
                // Unload is expected to empty the view's controls and null both statics, without
                // writing to Errors.log.
                Assert.Empty(plugin.PluginHost.View.Controls);
                Assert.Null(Decorators.PlayerData);
                Assert.Null(PluginCoreInfo.ChatOutputQueue);
                Assert.Equal("", plugin.Read("Errors.log"));
            }
        }

        /// <summary>
        /// Joins each row's first two cells with a space and the rows with '|'. The first row is
        /// the "Event Leader" header.
        /// </summary>
        static string Rows(Plugin plugin)
        {
            return string.Join("|", plugin.EventList.Rows.Select(row => row[0].Text + " " + row[1].Text));
        }

        [Fact]
        public void LoginShowsThisServersEventsAndEventRefreshesThem()
        {
            // The file is written before login. Calendar.php answers only the lines for Test
            // Server, so one event shows and "Party" does not.
            File.WriteAllText(Plugin.EventsFile, "Test Server\tRaid\tElrond\nOther Server\tParty\tSam\n");
            using (Plugin plugin = new Plugin().Login())
            {
                Assert.Equal("Event Leader|Raid Elrond", Rows(plugin));
                Assert.Contains("There are 1 Events registered on this server.", plugin.Chat);
                // Rewriting the file and typing "event" fetches again, and the list is replaced
                // rather than appended to.
                File.WriteAllText(Plugin.EventsFile, "Test Server\tHunt\tAragorn\n");
                plugin.Core.TypeCommand("event");
                Assert.Equal("Event Leader|Hunt Aragorn", Rows(plugin));
            }
        }

        [Fact]
        public void AFailedEventRequestShowsNoRowsAndTellsZero()
        {
            using (Plugin plugin = new Plugin("Debug§true\nPaths§" + Plugin.Website + "\nEvents§" + Plugin.Closed).Login())
            {
                // told starts at -1, so a 0 afterwards proves the callback ran and reported no
                // events.
                int told = -1;
                PluginCore.RefreshEvents(amount => told = amount);
                Assert.Equal(0, told);
                Assert.Empty(plugin.EventList.Rows);
                // The log text is matched exactly as the plug-in writes it.
                Assert.Contains("Reson : success is false", plugin.Read("FullLog.log"));
            }
        }
    }
}
