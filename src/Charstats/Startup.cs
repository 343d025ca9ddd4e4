using System.IO;
using SON;

namespace Charstats
{
    /// <summary>
    /// Makes the Characters folder and reads Data.dis from the plug-in folder, then calls back
    /// before the constructor returns.
    /// </summary>
    class Startup
    {
        public Startup(string path, StartupCallback callback)
        {
            Directory.CreateDirectory(path + "/Characters");
            Setting data = new Setting('§');
            bool success = data.Read(path + "/Data.dis");
            callback(success, data);
        }
    }
}
