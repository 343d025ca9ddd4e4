/*
 * A disposable test fixture. It gives each test its own temp folder holding Set.dis and,
 * optionally, a copy of Data.dis, along with a fresh CoreManager from Host, a PluginHost and a
 * PluginCore. One StatsServer is shared by every instance. Tests call Load or Login before reading
 * Chat or the view controls. Dispose unloads the plug-in and deletes the folder.
 */
using System;
using System.IO;
using Charstats;
using Decal.Adapter;
using Decal.Adapter.Wrappers;
using Xunit;

// The plug-in keeps its state in statics, as under Decal, where one plug-in runs at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Charstats.Tests
{
    /// <summary>
    /// PluginCore loaded through the Decal stand-in from a folder of its own, with Host's character,
    /// against a website stand-in on loopback that knows version 9.
    /// </summary>
    sealed class Plugin : IDisposable
    {
        /// <summary>
        /// Website is the address the shared server listens on. Nothing here listens on Closed, so
        /// the tests use it as an address that fails.
        /// </summary>
        public const string Website = "http://127.0.0.1:18080", Closed = "http://127.0.0.1:18081";
        /// <summary>
        /// Every instance shares this temp file, so a test that rewrites it changes what
        /// Calendar.php answers to every later request.
        /// </summary>
        public static readonly string EventsFile = Path.GetTempFileName();
        /// <summary>
        /// The server answers 9 to action=version, which the login test expects to see as "Latest:
        /// v1.9".
        /// </summary>
        public static readonly StatsServer Server = new StatsServer(Website + "/", 9, EventsFile);

        /// <summary>
        /// A Guid-named folder keeps each test's logs, settings and Characters folder apart.
        /// </summary>
        public readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        public readonly CoreManager Core = Host.MakeCore();
        public readonly PluginHost PluginHost = new PluginHost();
        public readonly PluginCore PluginCore = new PluginCore();

        static Plugin()
        {
            // The static constructor starts the shared server once, before any fixture sends a
            // request.
            Server.Start();
        }

        /// <summary>
        /// By default, debug is on and both Paths and Events point at the server, one key§value
        /// pair a line. dataDis false leaves Data.dis out.
        /// </summary>
        public Plugin(string setDis = "Debug§true\nPaths§" + Website + "\nEvents§" + Website, bool dataDis = true)
        {
            File.WriteAllText(InFolder("Set.dis"), setDis);
            if (dataDis)
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data.dis"), InFolder("Data.dis"));
        }

        public Plugin Load()
        {
            PluginCore.Load(Core, PluginHost, Folder);
            return this;
        }

        /// <summary>
        /// Login also loads the plug-in, so a test that has already loaded must Unload before
        /// calling it again.
        /// </summary>
        public Plugin Login(Message allegiance = null)
        {
            Load();
            Core.EchoFilter.Dispatch(Host.LoginMessage());
            Core.EchoFilter.Dispatch(allegiance ?? Host.AllegianceMessage());
            Core.CharacterFilter.RaiseLoginComplete();
            return this;
        }

        public string InFolder(string file) { return Path.Combine(Folder, file); }
        public string Read(string file) { return File.ReadAllText(InFolder(file)); }
        public string Chat { get { return string.Join("\n", PluginCoreInfo.ChatOutputQueue); } }
        public CheckBoxControl CheckBox(string name) { return (CheckBoxControl)PluginHost.View.Controls[name]; }
        public ListControl EventList { get { return (ListControl)PluginHost.View.Controls["EventList"]; } }

        public void Dispose()
        {
            // Unload runs here even after tests that have already unloaded.
            PluginCore.Unload();
            Directory.Delete(Folder, true);
        }
    }
}
