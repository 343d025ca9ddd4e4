/*
 * Hooks Decal client events at Startup and removes them at Shutdown, turning incoming server
 * messages into character data held in DataContainer and Decorators.PlayerData, such as
 * properties, skills and allegiance. Decal's login-complete event is deferred by one-second
 * retries on m_TimerContainer until the Startup callback has set m_StartupComplete. After that it
 * loads per-character settings, checks the version, refreshes the event list and starts the
 * timers. MainTimer ticks every 500 ms, advancing m_TimerContainer by 0.5 and printing at most one
 * line from PluginCoreInfo.ChatOutputQueue, so that queue is a throttled chat buffer shared by all
 * output. Logoff sends a logout to each upload path and writes the settings file.
 */
namespace Charstats
{
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Decal.Filters;
using EventCalendar;
using MyClasses.MetaViewWrappers;
using Decal.Interop.Core;
using SON;
using Timer=System.Windows.Forms.Timer;
using Message=Decal.Adapter.Message;

[WireUpBaseEvents, FriendlyName("Charstats")]
public class PluginCore : PluginBase
{
    /// <summary>
    /// Passed as the colour argument of every AddChatText call made by WriteToChat.
    /// </summary>
    private int MessageColor = 5;
    /// <summary>
    /// Holds the retry that CharacterFilter_LoginComplete schedules while startup is unfinished;
    /// the retry's own callback sets it back to null once it has run.
    /// </summary>
    private TimerObject m_CharfilterLoginCompleteTimer;
    /// <summary>
    /// Set on the first logoff, so the debug lines in that branch are logged at most once per
    /// plugin instance.
    /// </summary>
    private bool haveDestroyedForLogof;
    /// <summary>
    /// Static; assigned from Core.FileService in the Startup callback, read by the TESTSKILL
    /// command and set to null again in DestroyVitalData.
    /// </summary>
    public static FileService m_FileService;
    private Timer MainTimer;
    /// <summary>
    /// Set only inside the Startup callback; until it is true, CharacterFilter_LoginComplete keeps
    /// rescheduling itself instead of loading settings.
    /// </summary>
    private bool m_StartupComplete;
    /// <summary>
    /// Kept in step with MainView.EventList by RefreshEvents: entry i sits on list row i + 1,
    /// because row 0 is the header.
    /// </summary>
    internal static List<EventItem> m_EventItems;
    /// <summary>
    /// Holds the scheduled actions; MainTimer_Tick advances it by 0.5 on every tick, so the delays
    /// passed to At are counted in those units.
    /// </summary>
    private MyTimer m_TimerContainer;

    /// <summary>
    /// Every handler added here has a matching removal in destroyWorldFilter, so a new subscription
    /// needs a removal there too or it stays attached after Shutdown.
    /// </summary>
    private void initWorldFilter()
    {
        base.Core.WorldFilter.ResetTrade +=
            new EventHandler<ResetTradeEventArgs>(this.WorldFilter_ResetTrade);
        base.Core.WorldFilter.ReleaseObject +=
            new EventHandler<ReleaseObjectEventArgs>(this.WorldFilter_ReleaseObject);
        base.Core.WorldFilter.ReleaseDone +=
            new EventHandler(this.WorldFilter_ReleaseDone);
        base.Core.WorldFilter.MoveObject +=
            new EventHandler<MoveObjectEventArgs>(this.WorldFilter_MoveObject);
        base.Core.WorldFilter.FailToCompleteTrade +=
            new EventHandler(this.WorldFilter_FailToCompleteTrade);
        base.Core.WorldFilter.FailToAddTradeItem +=
            new EventHandler<FailToAddTradeItemEventArgs>(this.WorldFilter_FailToAddTradeItem);
        base.Core.WorldFilter.EnterTrade +=
            new EventHandler<EnterTradeEventArgs>(this.WorldFilter_EnterTrade);
        base.Core.WorldFilter.EndTrade +=
            new EventHandler<EndTradeEventArgs>(this.WorldFilter_EndTrade);
        base.Core.WorldFilter.DeclineTrade +=
            new EventHandler<DeclineTradeEventArgs>(this.WorldFilter_DeclineTrade);
        base.Core.WorldFilter.CreateObject +=
            new EventHandler<CreateObjectEventArgs>(this.WorldFilter_CreateObject);
        base.Core.WorldFilter.ChangeObject +=
            new EventHandler<ChangeObjectEventArgs>(this.WorldFilter_ChangeObject);
        base.Core.WorldFilter.ApproachVendor +=
            new EventHandler<ApproachVendorEventArgs>(this.WorldFilter_ApproachVendor);
        base.Core.WorldFilter.AddTradeItem +=
            new EventHandler<AddTradeItemEventArgs>(this.WorldFilter_AddTradeItem);
        base.Core.WorldFilter.AcceptTrade +=
            new EventHandler<AcceptTradeEventArgs>(this.WorldFilter_AcceptTrade);
    }

    private void WorldFilter_AcceptTrade(object sender, AcceptTradeEventArgs e)
    {
    }

    private void WorldFilter_AddTradeItem(object sender, AddTradeItemEventArgs e)
    {
    }

    private void WorldFilter_ApproachVendor(object sender, ApproachVendorEventArgs e)
    {
    }

    private void WorldFilter_ChangeObject(object sender, ChangeObjectEventArgs e)
    {
    }

    private void WorldFilter_CreateObject(object sender, CreateObjectEventArgs e)
    {
    }

    private void WorldFilter_DeclineTrade(object sender, DeclineTradeEventArgs e)
    {
    }

    private void WorldFilter_EndTrade(object sender, EndTradeEventArgs e)
    {
    }

    private void WorldFilter_EnterTrade(object sender, EnterTradeEventArgs e)
    {
    }

    private void WorldFilter_FailToAddTradeItem(object sender, FailToAddTradeItemEventArgs e)
    {
    }

    private void WorldFilter_FailToCompleteTrade(object sender, EventArgs e)
    {
    }

    private void WorldFilter_MoveObject(object sender, MoveObjectEventArgs e)
    {
    }

    private void WorldFilter_ReleaseDone(object sender, EventArgs e)
    {
    }

    private void WorldFilter_ReleaseObject(object sender, ReleaseObjectEventArgs e)
    {
    }

    private void WorldFilter_ResetTrade(object sender, ResetTradeEventArgs e)
    {
    }

    /// <summary>
    /// Mirrors initWorldFilter one for one; delegates made from the same instance method compare
    /// equal, so each -= removes the handler added earlier.
    /// </summary>
    private void destroyWorldFilter()
    {
        base.Core.WorldFilter.ResetTrade -= this.WorldFilter_ResetTrade;
        base.Core.WorldFilter.ReleaseObject -= this.WorldFilter_ReleaseObject;
        base.Core.WorldFilter.ReleaseDone -= this.WorldFilter_ReleaseDone;
        base.Core.WorldFilter.MoveObject -= this.WorldFilter_MoveObject;
        base.Core.WorldFilter.FailToCompleteTrade -= this.WorldFilter_FailToCompleteTrade;
        base.Core.WorldFilter.FailToAddTradeItem -= this.WorldFilter_FailToAddTradeItem;
        base.Core.WorldFilter.EnterTrade -= this.WorldFilter_EnterTrade;
        base.Core.WorldFilter.EndTrade -= this.WorldFilter_EndTrade;
        base.Core.WorldFilter.DeclineTrade -= this.WorldFilter_DeclineTrade;
        base.Core.WorldFilter.CreateObject -= this.WorldFilter_CreateObject;
        base.Core.WorldFilter.ChangeObject -= this.WorldFilter_ChangeObject;
        base.Core.WorldFilter.ApproachVendor -= this.WorldFilter_ApproachVendor;
        base.Core.WorldFilter.AddTradeItem -= this.WorldFilter_AddTradeItem;
        base.Core.WorldFilter.AcceptTrade -= this.WorldFilter_AcceptTrade;
    }

    /// <summary>
    /// Only logoff and login-complete are hooked; destroyCharStats undoes both during Shutdown.
    /// </summary>
    private void initCharStats()
    {
        base.Core.CharacterFilter.Logoff +=
            new EventHandler<LogoffEventArgs>(this.CharacterFilter_Logoff);
        base.Core.CharacterFilter.LoginComplete +=
            new EventHandler(this.CharacterFilter_LoginComplete);
    }

    /// <summary>
    /// The freshly built delegates equal the subscribed ones (same target and method), so the
    /// removal succeeds even though they are new objects.
    /// </summary>
    private void destroyCharStats()
    {
        base.Core.CharacterFilter.Logoff -=
            new EventHandler<LogoffEventArgs>(this.CharacterFilter_Logoff);
        base.Core.CharacterFilter.LoginComplete -=
            new EventHandler(this.CharacterFilter_LoginComplete);
    }

    private void CharacterFilter_ActionComplete(object sender, EventArgs e)
    {
    }

    private void CharacterFilter_SpellCast(object sender, SpellCastEventArgs e)
    {
    }

    private void CharacterFilter_ChangeEnchantments(object sender, ChangeEnchantmentsEventArgs e)
    {
    }

    private void CharacterFilter_ChangeFellowship(object sender, ChangeFellowshipEventArgs e)
    {
    }

    private void CharacterFilter_ChangePlayer(object sender, ChangePlayerEventArgs e)
    {
    }

    private void CharacterFilter_ChangePortalMode(object sender, ChangePortalModeEventArgs e)
    {
    }

    private void CharacterFilter_ChangeSettings(object sender, SettingsEventArgs e)
    {
    }

    private void CharacterFilter_ChangeShortcut(object sender, ChangeShortcutEventArgs e)
    {
    }

    private void CharacterFilter_ChangeSpellbar(object sender, ChangeSpellbarEventArgs e)
    {
    }

    private void CharacterFilter_ChangeVital(object sender, ChangeVitalEventArgs e)
    {
    }

    private void CharacterFilter_ChangeExperience(object sender, ChangeExperienceEventArgs e)
    {
    }

    private void CharacterFilter_Death(object sender, DeathEventArgs e)
    {
    }

    private void CharacterFilter_Login(object sender, LoginEventArgs e)
    {
    }

    /// <summary>
    /// If Decal reports login before the Startup callback has run, the method schedules itself
    /// again in 1.0 with the same sender and args, repeating until m_StartupComplete is true; only
    /// then does the else-branch run.
    /// </summary>
    private void CharacterFilter_LoginComplete(object sender, EventArgs e)
    {
        if (!this.m_StartupComplete)
        {
            // The handle is kept while the retry is pending; the callback clears it after the
            // retried call returns.
            this.m_CharfilterLoginCompleteTimer = this.m_TimerContainer.At(1.0, () =>
            {
                this.CharacterFilter_LoginComplete(sender, e);
                this.m_CharfilterLoginCompleteTimer = null;
            });
        }
        else
        {
            PluginCoreInfo.CharName = base.Core.CharacterFilter.Name;
            Debug.LogDebug("Login complete message arrived.");
            try
            {
                // Queued rather than written at once; MainTimer, started at the end of this
                // branch, prints one queued line per half-second tick.
                PluginCoreInfo.ChatOutputQueue.Enqueue("Charstats Started. There are currently " + base.Core.CharacterFilter.ServerPopulation + " players online on " + base.Core.CharacterFilter.Server + ".");
                // The version check only ever asks the first upload path, and is skipped when there
                // is none.
                if (PluginCoreInfo.UploadPaths.Count > 0)
                Decorators.PlayerData.RequestVersionNumber(PluginCoreInfo.UploadPaths[0], ((success, msg) =>
                {
                    if (success)
                    {
                        int latestVersion = 0;
                        // A reply that does not parse as an int is dropped with no message; only a
                        // parsed number above Version warns. Example: Version 8, reply "9" gives
                        // "Installed: v1.8 Latest: v1.9".
                        if (int.TryParse(msg, out latestVersion))
                        {
                            if (PluginCoreInfo.Version < latestVersion)
                            {
                                Debug.LogDebug("Old version. Currently Using: " + PluginCoreInfo.Version + " New: " + latestVersion);
                                PluginCoreInfo.ChatOutputQueue.Enqueue(
                                    string.Concat("You are using a old version of Charstats (Installed: v1.", PluginCoreInfo.Version, " Latest: v1.", latestVersion, ") Please check homepage for a new version."));
                            }
                        }
                    }
                    else
                    {
                        PluginCoreInfo.ChatOutputQueue.Enqueue("Error fetching data from server.");
                    }
                }));

                // Settings live in Characters/<Id><Server>.set, with the id and server name joined
                // with no separator; for example id 12345 on server "Alpha" gives
                // Characters/12345Alpha.set.
                PluginCoreInfo.Setting = new Setting('§');
                Debug.LogDebug(base.Path + "/Characters/" + base.Core.CharacterFilter.Id + base.Core.CharacterFilter.Server + ".set");
                if (File.Exists(base.Path + "/Characters/" + base.Core.CharacterFilter.Id + base.Core.CharacterFilter.Server + ".set"))
                {
                    Debug.LogDebug("File exist. Reading...");
                    PluginCoreInfo.Setting.Read(
                        base.Path + "/Characters/" + base.Core.CharacterFilter.Id + base.Core.CharacterFilter.Server + ".set");
                }
                else
                {
                    // Without a file the character gets six default keys, all "false"; they reach
                    // disk only when SaveSettings runs at logoff.
                    this.CreateSettingsForNewChar();
                }
                // Called once Setting holds either the file contents or the defaults, so the view
                // shows the current values.
                MainView.SetupSettings();

                // The callback gets 0 on a failed fetch or an empty list, so the chat line appears
                // only when at least one event came back.
                RefreshEvents(amount =>
                {
                    if (amount > 0)
                    {
                        PluginCoreInfo.ChatOutputQueue.Enqueue("There are " + amount +
                                                               " Events registered on this server. Check Events tab for more info. - Charstats");
                    }
                });
                
                // Timers start last; MainTimer is created here, so the lines queued above are
                // printed only from this point on.
                this.SetUpTimers();
            }
            catch (Exception exception)
            {
                Debug.LogError(exception);
                // Logs and then rethrows, so the exception still propagates out of the event
                // handler.
                throw;
            }
        }
    }

    /// <summary>
    /// For each upload path, sends a logout with the character's server and id, ignoring the
    /// result, then writes the settings to the same per-character file that login read.
    /// </summary>
    private void CharacterFilter_Logoff(object sender, LogoffEventArgs e)
    {
        try
        {
            foreach (string uploadPath in PluginCoreInfo.UploadPaths)
            {
                var server = base.Core.CharacterFilter.Server;
                var id = base.Core.CharacterFilter.Id;
                Decorators.PlayerData.SendLogOutMessageToServer(uploadPath, ((res,msg) =>
                {
                }), server, id);
            }
            this.SaveSettings();

            // Only the first logoff logs these lines; later logoffs still send messages and save
            // settings.
            if (!this.haveDestroyedForLogof)
            {
                this.haveDestroyedForLogof = true;
                Debug.LogDebug("Sent log-out message.");
                Debug.LogDebug("Timers destroyed.");
            }
        }
        catch (Exception exception)
        {
            Debug.LogError(exception);
        }
    }

    private void CharacterFilter_SpellbookChange(object sender, SpellbookEventArgs e)
    {
    }

    private void CharacterFilter_StatusMessage(object sender, StatusMessageEventArgs e)
    {
    }

    /// <summary>
    /// Failures while hooking are logged, not rethrown, so Startup goes on to the remaining hooks.
    /// </summary>
    private void InitServerDispatch()
    {
        try
        {
            base.Core.EchoFilter.ServerDispatch += new EventHandler<NetworkMessageEventArgs>(this.PluginCore_ServerDispatch);
        }
        catch (Exception exception)
        {
            Debug.LogError(exception);
        }
    }

    private void DestroyServerDispatch()
    {
        try
        {
            base.Core.EchoFilter.ServerDispatch -= new EventHandler<NetworkMessageEventArgs>(this.PluginCore_ServerDispatch);
        }
        catch (Exception exception)
        {
            Debug.LogError(exception);
        }
    }

    /// <summary>
    /// Returns early until Decorators.Create has built PlayerData. It dispatches by message type:
    /// 0x2dd to UpdateSkill, 0x2e1 to UpdateSkillState, 0x2ce and 0x2cf to the int and long stores,
    /// and 0xF7B0 by its "event" field.
    /// </summary>
    private void PluginCore_ServerDispatch(object sender, NetworkMessageEventArgs e)
    {
        if (Decorators.PlayerData == null)
        {
            return;
        }

        try
        {
            if (e.Message.Type == 0x2dd)
            {
                this.UpdateSkill(e.Message);
            }
            else if (e.Message.Type == 0x2e1)
            {
                this.UpdateSkillState(e.Message);
            }
            else if (e.Message.Type == 0x2ce)
            {
                this.CharacterDwordUpdate(e.Message.Value<int>("key"), e.Message.Value<int>("value"));
            }
            else if (e.Message.Type == 0x2cf)
            {
                this.CharacterQwordUpdate(e.Message.Value<int>("key"), e.Message.Value<long>("value"));
            }
            else if (e.Message.Type == 0xF7B0)
            {
                // Event 0x13 stores the character id before filling properties and skills; event
                // 0x20 goes to the allegiance parser.
                if (e.Message.Value<int>("event") == 0x13)
                {
                    Decorators.PlayerData.Id = e.Message.Value<int>("character");
                    this.CharacterLogin(e.Message.Struct("properties"));
                    this.CharacterSkillSetup(e.Message.Struct("vectors"));
                }
                else if (e.Message.Value<int>("event") == 0x20)
                {
                    this.AllegainceDataRecieved(e.Message);
                }
            }
        }
        catch (Exception exception)
        {
            // Errors from one message are logged and not rethrown to the event source.
            Debug.LogError(exception);
        }
    }

    /// <summary>
    /// These Character*Update helpers forward one typed property to the DataContainer singleton
    /// created at the top of Startup.
    /// </summary>
    private void CharacterDwordUpdate(int key, int value)
    {
        DataContainer.Instance.SetIntValue(key, value);
    }

    private void CharacterQwordUpdate(int key, long value)
    {
        DataContainer.Instance.SetLongValue(key, value);
    }

    private void CharacterBoolUpdate(int key, bool value)
    {
        DataContainer.Instance.SetBoolValue(key, value);
    }

    private void CharacterDoubleUpdate(int key, double value)
    {
        DataContainer.Instance.SetDoubleValue(key, value);
    }

    private void CharacterStringUpdate(int key, string value)
    {
        DataContainer.Instance.SetStringValue(key, value);
    }

    /// <summary>
    /// Reads allegiance size, follower count and name, then sorts each record into monarch, patron
    /// or vassal by its treeParent and character ids.
    /// </summary>
    private void AllegainceDataRecieved(Message msg)
    {
        Decorators.PlayerData.MonarchyFollowers = msg.Value<int>("allegianceSize");
        Decorators.PlayerData.Followers = msg.Value<int>("followers");
        Decorators.PlayerData.AllegainceName = msg.Value<string>("allegianceName");

        // The vassal list is cleared first, so a repeated message replaces the vassals instead of
        // appending duplicates.
        Decorators.PlayerData.ClearVassals();
        short recordCount = msg.Value<short>("recordCount");
        MessageStruct records = msg.Struct("records");

        // Records are indexed 0 to recordCount - 1; a count of 0 skips the loop and leaves only
        // the fallbacks below.
        for (short i = 0; i < recordCount; i++)
        {
            MessageStruct recordStruct = records.Struct(i);

            string name = recordStruct.Value<string>("name");
            byte gender = recordStruct.Value<byte>("gender");
            byte race = recordStruct.Value<byte>("race");
            byte rank = recordStruct.Value<byte>("rank");
            short loyalty = recordStruct.Value<short>("loyalty");
            short leadership = recordStruct.Value<short>("leadership");

            // treeParent 0 makes a record the monarch; a nonzero parent that is not this
            // character, on a record that is not this character, makes it a patron; the rest are
            // vassals, except this character's own record, which is skipped.
            if (recordStruct.Value<int>("treeParent") == 0)
            {
                Decorators.PlayerData.SetMonarch(name, gender, race, rank, loyalty, leadership,
                    recordStruct.Value<int>("character"));
            }
            else if (recordStruct.Value<int>("treeParent") != base.Core.CharacterFilter.Id && recordStruct.Value<int>("treeParent") != 0 && recordStruct.Value<int>("character") != base.Core.CharacterFilter.Id)
            {
                Decorators.PlayerData.SetPatron(name, gender, race, rank, loyalty, leadership, recordStruct.Value<int>("character"));
            }
            else
            {
                if (recordStruct.Value<int>("character") != base.Core.CharacterFilter.Id)
                    Decorators.PlayerData.AddVassal(name, gender, race, rank, loyalty, leadership,
                        recordStruct.Value<int>("character"));
            }
        }

        // With no monarch record, an Id of 0 means the character heads its own allegiance and is
        // stored as its own monarch; with no patron record, the patron is the monarch, or the
        // character itself when it is the monarch.
        if (Decorators.PlayerData.Monarch.Id == 0)
        {
            Decorators.PlayerData.SetMonarch(base.Core.CharacterFilter.Name, Decorators.PlayerData.Gender,
                    Decorators.PlayerData.Race, Decorators.PlayerData.Rank, Decorators.PlayerData.Loyalty,
                    Decorators.PlayerData.Leadership, Decorators.PlayerData.Id);
        }
        if (Decorators.PlayerData.Patron.Id == 0 && Decorators.PlayerData.Monarch.Id != Decorators.PlayerData.Id)
        {
            Decorators.PlayerData.Patron = Decorators.PlayerData.Monarch;
        }
        else if (Decorators.PlayerData.Patron.Id == 0)
        {
            Decorators.PlayerData.SetPatron(base.Core.CharacterFilter.Name, Decorators.PlayerData.Gender,
                Decorators.PlayerData.Race, Decorators.PlayerData.Rank, Decorators.PlayerData.Loyalty,
                Decorators.PlayerData.Leadership, Decorators.PlayerData.Id);
        }

    }

    /// <summary>
    /// Copies the three property tables of the login message (dwords, qwords, strings) into
    /// DataContainer; each table's count field bounds its loop, and a count of 0 skips that table.
    /// </summary>
    private void CharacterLogin(MessageStruct propertyStruct)
    {
        MessageStruct ints = propertyStruct.Struct("dwords");
        for (short i = 0; i < propertyStruct.Value<short>("dwordCount"); i++)
        {
            int key = ints.Struct(i).Value<int>("key");
            int value = ints.Struct(i).Value<int>("value");
            this.CharacterDwordUpdate(key, value);
        }
        MessageStruct longs = propertyStruct.Struct("qwords");
        for (short i = 0; i < propertyStruct.Value<short>("qwordCount"); i++)
        {
            int key = longs.Struct(i).Value<int>("key");
            long value = longs.Struct(i).Value<long>("value");
            this.CharacterQwordUpdate(key, value);
        }
        MessageStruct strings = propertyStruct.Struct("strings");
        for (short i = 0; i < propertyStruct.Value<short>("stringCount"); i++)
        {
            int key = strings.Struct(i).Value<int>("key");
            string value = strings.Struct(i).Value<string>("value");
            this.CharacterStringUpdate(key, value);
        }
    }

    /// <summary>
    /// Each entry holds a skill key and a value struct with raised, state, bonus and xp; the state
    /// is cast to eSkillState and passed with the data to Skills.UpdateSkill.
    /// </summary>
    private void CharacterSkillSetup(MessageStruct vectorStruct)
    {
        MessageStruct skills = vectorStruct.Struct("skills");
        int count = vectorStruct.Value<short>("skillCount");

        for (int i = 0; i < count; i++)
        {
            int key = skills.Struct(i).Value<int>("key");
            MessageStruct skillStruct = skills.Struct(i).Struct("value");

            short raised = skillStruct.Value<short>("raised");
            int state = skillStruct.Value<int>("state");
            int bonus = skillStruct.Value<int>("bonus");
            int xp = skillStruct.Value<int>("xp");

            // SkillData takes xp before bonus, the reverse of the order the fields are read above.
            Decorators.PlayerData.Skills.UpdateSkill((eSkillState)state, new SkillData(key, raised, xp, bonus));
        }
    }

    /// <summary>
    /// Same fields as one login skill entry, except the key sits on the message itself and the
    /// values in its "value" struct.
    /// </summary>
    private void UpdateSkill(Message message)
    {
        MessageStruct skillStruct = message.Struct("value");
        int key = message.Value<int>("key");
        short raised = skillStruct.Value<short>("raised");
        int state = skillStruct.Value<int>("state");
        int xp = skillStruct.Value<int>("xp");
        int bonus = skillStruct.Value<int>("bonus");

        Decorators.PlayerData.Skills.UpdateSkill((eSkillState)state, new SkillData(key, raised, xp, bonus));
    }

    /// <summary>
    /// Only the skill key and new state are read; raised, xp and bonus are not part of this
    /// message.
    /// </summary>
    private void UpdateSkillState(Message message)
    {
        int newState = message.Value<int>("value");
        int skillId = message.Value<int>("key");

        Decorators.PlayerData.Skills.MoveSkill(skillId, (eSkillState)newState);
    }

    private void initChatEvents()
    {
        base.Core.CommandLineText += Core_CommandLineText;
    }

    /// <summary>
    /// Commands match by substring after ToUpper, so matching ignores case and any word containing
    /// the text counts; for example "display" contains DIS. TESTSKILL runs regardless of DebugMode,
    /// the other two only in debug mode.
    /// </summary>
    private void Core_CommandLineText(object sender, ChatParserInterceptEventArgs e)
    {
        if (e.Text.ToUpper().Contains("TESTSKILL"))
        {
            // Walks ids 35 to 35 + Length - 1; for example a length of 3 lists 35, 36 and 37. An
            // id that throws prints "<id>Error." and the loop goes on.
            for (var i = 35; i < m_FileService.SkillTable.Length + 35; i++)
            {
                try
                {
                    PluginCoreInfo.ChatOutputQueue.Enqueue(i + ":" + m_FileService.SkillTable.GetById(i).Name);
                }
                catch (Exception)
                {
                   PluginCoreInfo.ChatOutputQueue.Enqueue(i + "Error.");
                }
            }
        }

        if (e.Text.ToUpper().Contains("EVENT") && PluginCoreInfo.DebugMode)
        {
            try
            {
                RefreshEvents(amount=>{/*No logic required.*/});
            }
            catch (Exception exception)
            {
                Debug.LogError(exception);
            }
        }

        if (e.Text.ToUpper().Contains("DIS") && PluginCoreInfo.DebugMode)
        {
            try
            {
                Debug.LogDebug("Sending data.");
                // Sends the coordinates of the character's own world object to every upload path;
                // only successful replies are logged.
                foreach (string uploadPath in PluginCoreInfo.UploadPaths)
                {
                    Decorators.PlayerData.SendDataToServer(uploadPath, 
                        ((result, message) => { if (result) { Debug.LogDebug(message); } }),
                        base.Core.WorldFilter[base.Core.CharacterFilter.Id].Coordinates().ToString());
                }
            }
            catch (Exception exception)
            {
                Debug.LogError(exception);
            }
        }
    }

    private void Core_ChatBoxMessage(object sender, ChatTextInterceptEventArgs e)
    {
    }

    private void destroyChatEvents()
    {
        base.Core.CommandLineText -= Core_CommandLineText;
    }

    /// <summary>
    /// Writes nothing unless DebugMode is set; otherwise it adds the " - Debug." suffix and calls
    /// WriteToChat.
    /// </summary>
    private void WriteToChatDebug(string message)
    {
        if (!PluginCoreInfo.DebugMode)
        {
            return;
        }
        this.WriteToChat(message + " - Debug.");
    }

    /// <summary>
    /// Writes straight to the chat window, bypassing the queue; exceptions are logged, not thrown.
    /// </summary>
    private void WriteToChat(string message)
    {

        try
        {
            Debug.LogDebug("ChatOutput: " + message);
            base.Host.Actions.AddChatText(message, this.MessageColor);
        }
        catch (Exception exception)
        {
            Debug.LogError(exception);
        }

    }

    /// <summary>
    /// DataContainer, the timer container and the log paths come first; Decorators must exist
    /// before the hooks, because the dispatch handler checks PlayerData. The Startup callback then
    /// finishes setup and sets m_StartupComplete.
    /// </summary>
    protected override void Startup()
    {
        DataContainer.Create();
        this.m_TimerContainer = new MyTimer();
        // DebugFiles has one slot per eFileType value; all slots are filled before ClearFiles runs
        // below.
        PluginCoreInfo.DebugFiles[(int)eFileType.Errors] = base.Path + "/Errors.log";
        PluginCoreInfo.DebugFiles[(int)eFileType.Warnings] = base.Path + "/Warnings.log";
        PluginCoreInfo.DebugFiles[(int)eFileType.FullLog] = base.Path + "/FullLog.log";
        SON.Debug.m_File = base.Path + "/Debug.xml";
        Debug.ClearFiles();
        try
        {
            Decorators.Create(base.Core, base.Host);
            this.InitServerDispatch();
            MainView.ViewInit(base.Host);
            this.initCharStats();
            this.initWorldFilter();
            this.initChatEvents();

            // The callback reads Set.dis, creates the chat queue and the event list, loads the Aug
            // and Lum collections and only then sets m_StartupComplete, which
            // CharacterFilter_LoginComplete waits on.
            new Startup(base.Path, (success, settings) =>
            {
                PluginCoreInfo.CharName = base.Core.CharacterFilter.Name;
                m_FileService = (FileService)base.Core.FileService;
                this.ReadSettings();
                // ChatOutputQueue starts as null in PluginCoreInfo; the login handler enqueues
                // only after m_StartupComplete, which is set after this line.
                PluginCoreInfo.ChatOutputQueue = new Queue<string>();

                m_EventItems = new List<EventItem>();
                Decorators.PlayerData.SetLumAndAugData(settings.GetCollection("Aug"),settings.GetCollection("Lum"));

                m_StartupComplete = true;
                Debug.LogDebug("Startup callback fired. result = " + success);
            });
        }
        catch (Exception exception)
        {
            Debug.LogError(exception);
        }
    }

    /// <summary>
    /// Receives the number of events fetched, or 0 when the fetch failed or returned nothing.
    /// </summary>
    public delegate void eventRequestCountResponce(int amount);

    /// <summary>
    /// Registers a result handler on the event calendar, then requests the list for the current
    /// server; the handler rebuilds the view and m_EventItems on success and reports the count
    /// either way.
    /// </summary>
    public static void RefreshEvents(eventRequestCountResponce responceCallback)
    {
      Decorators.EventCalendar.RegisterCallback((success, items) =>
      {
        if (success && items != null && items.Count > 0)
        {
          Debug.LogDebug("Succeeded in fetching events.");
          // The view list and m_EventItems are cleared together, so item i stays on row i + 1.
          MainView.EventList.Clear();
          m_EventItems.Clear();
          // Header row: column 0 says "Event", column 1 says "Leader", and only column 0 is
          // coloured white.
          IListRow header = MainView.EventList.AddRow();
          header[0].Color = System.Drawing.Color.White;
          header[0][0] = "Event";
          header[1][0] = "Leader";
          foreach (EventItem eventItem in items)
          {
            m_EventItems.Add(eventItem);
            IListRow listRow = MainView.EventList.AddRow();
            listRow[0].Color = System.Drawing.Color.LightGray;
            listRow[1].Color = System.Drawing.Color.LightGray;
            listRow[0][0] = eventItem.Name;
            listRow[1][0] = eventItem.User;
          }
          // Example: 3 items give 4 list rows (header plus 3), 3 entries in m_EventItems and a
          // callback with 3.
          responceCallback(items.Count);
        }
        else
        {
          // On failure the old rows and m_EventItems stay as they were; only the reason is logged
          // before 0 is reported.
          if (!success)
          {
            Debug.LogDebug("Fetching Events failed. Reson : success is false");
          }
          else if (items == null)
          {
            Debug.LogDebug("Fetching Events failed. Reson : items is null");
          }
          else
          {
            Debug.LogDebug("Fetching Events failed. Reson : items count == 0, no events.");
          }
          responceCallback(0);
        }
      });

      // The server name comes from Decorators.Core, so the list is the one for the server the
      // character is logged into.
      Decorators.EventCalendar.RefreshEventList(Decorators.Core.CharacterFilter.Server);
    }

    /// <summary>
    /// Six default keys for a character without a settings file; all of them start as the string
    /// "false".
    /// </summary>
    private void CreateSettingsForNewChar()
    {
        PluginCoreInfo.Setting.AddValue("Buffbot", "false");
        PluginCoreInfo.Setting.AddValue("Tradebot", "false");
        PluginCoreInfo.Setting.AddValue("CraftBot", "false");
        PluginCoreInfo.Setting.AddValue("Components", "false");
        PluginCoreInfo.Setting.AddValue("Hidden", "false");
        PluginCoreInfo.Setting.AddValue("ShowLocation", "false");
    }

    /// <summary>
    /// Writes to the same Characters/&lt;Id&gt;&lt;Server&gt;.set path that
    /// CharacterFilter_LoginComplete reads.
    /// </summary>
    private void SaveSettings()
    {
        PluginCoreInfo.Setting.Write(
            base.Path + "/Characters/" + base.Core.CharacterFilter.Id + base.Core.CharacterFilter.Server + ".set");
    }

    /// <summary>
    /// Schedules a repeating 840 upload plus event refresh and a one-off upload at 10, then starts
    /// MainTimer. With 0.5 added per 500 ms tick, 840 is 1680 ticks, or 14 minutes.
    /// </summary>
    private void SetUpTimers()
    {
        try
        {
            // Repetable is set on the handle At returns, so this action is marked to repeat
            // instead of firing once like the 10 one below.
            this.m_TimerContainer.At(840, () =>
                {
                    foreach (string uploadPath in PluginCoreInfo.UploadPaths)
                    {
                        Decorators.PlayerData.SendDataToServer(uploadPath, 
                            ((result,msg) => { if (result) { Debug.LogDebug(msg);} else { Debug.LogString(msg); } }),
                            base.Core.WorldFilter[base.Core.CharacterFilter.Id].Coordinates().ToString());
                    }
                    RefreshEvents(amount => { /*no logic required on this road.*/ });
                }).Repetable = true;

            this.m_TimerContainer.At(10, () =>
            {
                foreach (string uploadPath in PluginCoreInfo.UploadPaths)
                {
                    Decorators.PlayerData.SendDataToServer(uploadPath,
                        ((result, msg) => 
                        {
                            if (result)
                            {
                                Debug.LogDebug(msg);
                            }
                            else
                            {
                                Debug.LogString(msg);
                            }
                        }),
                        base.Core.WorldFilter[base.Core.CharacterFilter.Id].Coordinates().ToString());
                }
            }); //Update all values 10 seconds after initial startup.

            // A Windows Forms timer raises Tick through the UI message loop; the 500 ms interval
            // matches the 0.5 passed to Update in the handler.
            this.MainTimer = new Timer();
            this.MainTimer.Interval = 500;
            this.MainTimer.Tick += new EventHandler(this.MainTimer_Tick);
            this.MainTimer.Start();
           
        }
        catch (Exception exception)
        {
            Debug.LogError(exception);
        }
    }

    /// <summary>
    /// Each tick prints at most one queued line, so a burst of five lines takes about 2.5 seconds
    /// to appear.
    /// </summary>
    private void MainTimer_Tick(object sender, EventArgs e)
    {
        this.m_TimerContainer.Update(.5);
        if (PluginCoreInfo.ChatOutputQueue.Count > 0)
        {
            this.WriteToChat(PluginCoreInfo.ChatOutputQueue.Dequeue());
        }
    }

    /// <summary>
    /// Reads Set.dis from the plugin folder: the Debug flag, compared as lowercase "true", and the
    /// Paths and Events collections, each entry getting "/Incoming.php" or "/Calendar.php"
    /// appended, so "srv" becomes "srv/Incoming.php".
    /// </summary>
    private void ReadSettings()
    {
        try
        {
            Setting setting = new Setting('§');
            setting.Read(base.Path + @"/Set.dis");
            PluginCoreInfo.DebugMode = setting.GetValue("Debug").ToLower() == "true";

            // Both lists are cleared first, so reading the file again replaces the entries instead
            // of duplicating them.
            PluginCoreInfo.UploadPaths.Clear();
            PluginCoreInfo.CalendarPaths.Clear();
            IList<string> paths = setting.GetCollection("Paths");
            IList<string> events = setting.GetCollection("Events");

            foreach (string path in paths)
            {
                PluginCoreInfo.UploadPaths.Add(path + "/Incoming.php");
            }

            foreach (string eventpath in events)
            {
                PluginCoreInfo.CalendarPaths.Add(eventpath + "/Calendar.php");
            }
            Debug.LogDebug("Settings read. Version: " + PluginCoreInfo.Version + " Debug: " + PluginCoreInfo.DebugMode);
            foreach (string uploadPath in PluginCoreInfo.UploadPaths)
            {
                Debug.LogDebug("Path: " + uploadPath);
            }
            foreach (string eventPath in PluginCoreInfo.CalendarPaths)
            {
                Debug.LogDebug("Event Path: " + eventPath);
            }
        }
        catch (Exception exception)
        {
            Debug.LogError(exception);
        }
    }

    /// <summary>
    /// Unhooks every event source before the views and shared data are torn down, so no handler
    /// runs against data that DestroyVitalData has set to null.
    /// </summary>
    protected override void Shutdown()
    {
        try
        {
            this.destroyChatEvents();
            this.destroyCharStats();
            this.destroyWorldFilter();
            this.DestroyServerDispatch();

            MainView.ViewDestroy();
            this.DestroyVitalData();
        }
        catch (Exception exception)
        {
            Debug.LogError(exception);
        }
    }

    /// <summary>
    /// Clears and nulls the shared statics, tears down Decorators, stops MainTimer and drops every
    /// scheduled action, including the repeating upload.
    /// </summary>
    private void DestroyVitalData()
    {
        try
        {
            m_EventItems.Clear();
            m_EventItems = null;
            PluginCoreInfo.ChatOutputQueue.Clear();
            PluginCoreInfo.ChatOutputQueue = null;
            PluginCoreInfo.CharName = "";
            m_FileService = null;
            PluginCoreInfo.Setting = null;
            Debug.LogDebug("Filters and Data null.");
            Decorators.Destroy();
            // If login never completed, MainTimer was never created, and there is nothing to stop.
            if (this.MainTimer != null)
                this.MainTimer.Stop();
            this.MainTimer = null;
            this.m_TimerContainer.RemoveAll();
        }
        catch (Exception exception)
        {
            Debug.LogError(exception);
        }
    }
}
}
