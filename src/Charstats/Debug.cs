/*
 * Appends each message as one line through Write, stamped with the local time in the sortable "s"
 * pattern. Errors and warnings go to their own file and again to the full log, while debug lines
 * go to the full log only. ClearFiles empties every file, so calling it before logging starts
 * leaves only this run's lines.
 */
using System;
using System.IO;

namespace Charstats
{
    /// <summary>
    /// Writes the plug-in's logs, the files of PluginCoreInfo.DebugFiles: errors to Errors.log,
    /// warnings to Warnings.log, and every line, those included, to FullLog.log.
    /// </summary>
    static class Debug
    {
        public static void ClearFiles()
        {
            for (int i = 0; i < (int)eFileType.nrOfTypes; i++)
            {
                File.WriteAllText(PluginCoreInfo.DebugFiles[i], "");
            }
        }

        public static void LogError(Exception exception)
        {
            Write(eFileType.Errors, exception.ToString());
        }

        public static void LogString(string message)
        {
            Write(eFileType.Warnings, message);
        }

        public static void LogDebug(string message)
        {
            Write(eFileType.FullLog, message);
        }

        private static void Write(eFileType type, string message)
        {
            string line = DateTime.Now.ToString("s") + " " + message + Environment.NewLine;
            if (type != eFileType.FullLog)
            {
                File.AppendAllText(PluginCoreInfo.DebugFiles[(int)type], line);
            }
            File.AppendAllText(PluginCoreInfo.DebugFiles[(int)eFileType.FullLog], line);
        }
    }
}
