// Stand-in for Decal, the add-on framework of the game client, which can't be had here. It holds only
// the members that Charstats calls and what a host program needs to load it and play the game's part:
// raising events, passing server messages and typed lines. Nothing is drawn and no game is reached.
using System;
using System.Collections.Generic;
using Decal.Adapter.Wrappers;
using Decal.FileService;
using Decal.Interop.Core;

namespace Decal.Adapter
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class WireUpBaseEventsAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class FriendlyNameAttribute : Attribute
    {
        public FriendlyNameAttribute(string name) { }
    }

    public abstract class PluginBase
    {
        public CoreManager Core { get; private set; }
        public PluginHost Host { get; private set; }
        public string Path { get; private set; }

        protected abstract void Startup();
        protected abstract void Shutdown();

        /// <summary>What the host does when it loads a plug-in from the folder path.</summary>
        public void Load(CoreManager core, PluginHost host, string path)
        {
            Core = core;
            Host = host;
            Path = path;
            Startup();
        }

        public void Unload() { Shutdown(); }
    }

    public class CoreManager
    {
        public CharacterFilter CharacterFilter { get; } = new CharacterFilter();
        public WorldFilter WorldFilter { get; } = new WorldFilter();
        public EchoFilter EchoFilter { get; } = new EchoFilter();
        public object FileService { get; set; }
        public event EventHandler<ChatParserInterceptEventArgs> CommandLineText;

        /// <summary>The user typed a line into the chat box.</summary>
        public void TypeCommand(string text)
        {
            Events.Raise(CommandLineText, this, new ChatParserInterceptEventArgs(text));
        }
    }

    public class EchoFilter
    {
        public event EventHandler<NetworkMessageEventArgs> ServerDispatch;

        /// <summary>The game server sent a message.</summary>
        public void Dispatch(Message message)
        {
            Events.Raise(ServerDispatch, this, new NetworkMessageEventArgs(message));
        }
    }

    /// <summary>A tree of named values and indexed structs, built by the host.</summary>
    public class MessageStruct
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        private readonly List<MessageStruct> m_Items = new List<MessageStruct>();

        public MessageStruct Set(string name, object value)
        {
            m_Values[name] = value;
            return this;
        }

        public MessageStruct Add(MessageStruct item)
        {
            m_Items.Add(item);
            return this;
        }

        public T Value<T>(string name)
        {
            return (T)Convert.ChangeType(m_Values[name], typeof(T));
        }

        public MessageStruct Struct(string name) { return (MessageStruct)m_Values[name]; }
        public MessageStruct Struct(int index) { return m_Items[index]; }
    }

    public class Message : MessageStruct
    {
        public Message(int type) { Type = type; }
        public int Type { get; private set; }
    }

    public class NetworkMessageEventArgs : EventArgs
    {
        public NetworkMessageEventArgs(Message message) { Message = message; }
        public Message Message { get; private set; }
    }

    public class ChatParserInterceptEventArgs : EventArgs
    {
        public ChatParserInterceptEventArgs(string text) { Text = text; }
        public string Text { get; private set; }
    }

    public class ChatTextInterceptEventArgs : EventArgs { }
}

namespace Decal.Interop.Core
{
    public static class Events
    {
        /// <summary>Calls each handler; one that throws is printed to standard error and the rest go on.</summary>
        public static void Raise(Delegate handlers, params object[] args)
        {
            if (handlers == null) return;
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                try { handler.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); }
            }
        }
    }
}

namespace Decal.Filters
{
    public class FileService
    {
        public SkillTable SkillTable { get; } = new SkillTable();
    }

    /// <summary>The game's skill table, filled by the host.</summary>
    public class SkillTable
    {
        private readonly Dictionary<int, SkillInfo> m_Skills = new Dictionary<int, SkillInfo>();
        public int Length { get { return m_Skills.Count; } }
        public void Add(int id, string name) { m_Skills[id] = new SkillInfo(name); }
        public SkillInfo GetById(int id) { return m_Skills[id]; }
    }
}

namespace Decal.FileService
{
    public class SkillInfo
    {
        public SkillInfo(string name) { Name = name; }
        public string Name { get; private set; }
    }
}
