/*
 * Static state shared by PluginCore: the Version checked at login, the debug flag and log paths,
 * the upload and calendar paths from ReadSettings, the character settings, and the chat queue.
 */
namespace Charstats
{
using MyClasses.MetaViewWrappers;
using Decal.Adapter;
using System;
using System.Collections.Generic;
using Decal.Interop.Core;

class PluginCoreInfo
{
    public static int Version = 8;
    public static bool DebugMode = false;
    public static string[] DebugFiles = { "", "", "" };
    public static List<string> UploadPaths = new List<string>();
    public static List<string> CalendarPaths = new List<string>();
    public static SON.Setting Setting;
    public static Queue<string> ChatOutputQueue = null;
    public static string CharName = "";
}
}
