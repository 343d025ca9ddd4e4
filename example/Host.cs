// The host's part: plays Decal and the game client for Charstats. It loads the plug-in from the folder
// of Charstats.dll, logs one character in with its server messages, passes each line typed on standard
// input to the plug-in as a chat command, and at the end of input logs off and shuts the plug-in down.
using System.IO;
using System.Threading;

using Charstats;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Decal.Filters;

public static class Host
{
    public const int CharacterId = 50001;

    public static CoreManager MakeCore()
    {
        CoreManager core = new CoreManager();
        core.CharacterFilter.Name = "Arwen";
        core.CharacterFilter.Id = CharacterId;
        core.CharacterFilter.Server = "Test Server";
        core.CharacterFilter.ServerPopulation = 1234;
        core.WorldFilter.Objects[CharacterId] = new WorldObject(12.3, -45.6);
        FileService fileService = new FileService();
        string[] skills = { "Leadership", "Loyalty", "Fletching", "Alchemy", "Cooking" };
        for (int i = 0; i < skills.Length; i++)
            fileService.SkillTable.Add(35 + i, skills[i]);
        core.FileService = fileService;
        return core;
    }

    public static MessageStruct Pair(int key, object value)
    {
        return new MessageStruct().Set("key", key).Set("value", value);
    }

    public static MessageStruct Skill(int raised, int state, int xp, int bonus)
    {
        return new MessageStruct().Set("raised", raised).Set("state", state).Set("xp", xp).Set("bonus", bonus);
    }

    /// <summary>The login message: gender, heritage, allegiance rank, an augmentation, luminance and a skill in each state.</summary>
    public static Message LoginMessage()
    {
        Message message = new Message(0xF7B0);
        message.Set("event", 0x13).Set("character", CharacterId)
            .Set("properties", new MessageStruct()
                .Set("dwordCount", 5).Set("dwords", new MessageStruct().Add(Pair(113, 2)).Add(Pair(188, 3))
                    .Add(Pair(30, 4)).Add(Pair(218, 1)).Add(Pair(333, 5)))
                .Set("qwordCount", 1).Set("qwords", new MessageStruct().Add(Pair(6, 123456789012L)))
                .Set("stringCount", 1).Set("strings", new MessageStruct().Add(Pair(1, "Arwen"))))
            .Set("vectors", new MessageStruct()
                .Set("skillCount", 3).Set("skills", new MessageStruct().Add(Pair(35, Skill(100, 3, 5000, 10)))
                    .Add(Pair(36, Skill(50, 2, -1, 5))).Add(Pair(37, Skill(0, 1, 0, 0)))));
        return message;
    }

    public static MessageStruct Record(string name, int treeParent, int character)
    {
        return new MessageStruct().Set("name", name).Set("gender", 1).Set("race", 1).Set("rank", 2)
            .Set("loyalty", 30).Set("leadership", 40).Set("treeParent", treeParent).Set("character", character);
    }

    /// <summary>The allegiance message: a monarch, a patron, the character and one vassal.</summary>
    public static Message AllegianceMessage()
    {
        Message message = new Message(0xF7B0);
        message.Set("event", 0x20).Set("allegianceSize", 42).Set("followers", 1).Set("allegianceName", "Rivendell")
            .Set("recordCount", 4).Set("records", new MessageStruct().Add(Record("Elrond", 0, 100))
                .Add(Record("Aragorn", 100, 200)).Add(Record("Arwen", 200, CharacterId)).Add(Record("Frodo", CharacterId, 300)));
        return message;
    }

    public static void Main()
    {
        var ui = new System.Windows.Forms.WindowsFormsSynchronizationContext();
        SynchronizationContext.SetSynchronizationContext(ui);
        CoreManager core = MakeCore();
        PluginCore plugin = new PluginCore();
        plugin.Load(core, new PluginHost(), Path.GetDirectoryName(typeof(PluginCore).Assembly.Location));
        core.EchoFilter.Dispatch(LoginMessage());
        core.EchoFilter.Dispatch(AllegianceMessage());
        core.CharacterFilter.RaiseLoginComplete();

        new Thread(() =>
        {
            string line;
            while ((line = System.Console.ReadLine()) != null)
            {
                string text = line;
                ui.Post(state => core.TypeCommand(text), null);
            }
            ui.Post(state =>
            {
                core.CharacterFilter.RaiseLogoff();
                plugin.Unload();
                System.Windows.Forms.Application.ExitThread();
            }, null);
        }) { IsBackground = true }.Start();
        System.Windows.Forms.Application.Run();
    }
}
