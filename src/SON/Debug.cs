using System;
using System.IO;

namespace SON
{
    /// <summary>
    /// Where Setting reports a file that it can't read.
    /// </summary>
    public static class Debug
    {
        public static string m_File = "Debug.xml";

        public static void Log(string message)
        {
            File.AppendAllText(m_File, DateTime.Now.ToString("s") + " " + message + Environment.NewLine);
        }
    }
}
