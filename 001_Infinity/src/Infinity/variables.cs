/*
 * Holds the application's global settings and paths as static members, read and written from
 * anywhere in the program. Paths are resolved relative to the folder of the running assembly. The
 * version string combines a fixed name with the build day read from the executable's PE header.
 * The path-valued properties check their input against the file system before accepting it.
 */
using System;
using System.IO;
using System.Reflection;

namespace Infinity
{
    public class Variables
    {
        public const string Distributor = "";
        public const bool FastStart = false;
        public const bool ShowFPS = false;
        public const bool ShowRAM = false;

        public static bool DontUpdate = false;
        public static int TrialLeft = -1;
        public static int RAMatStart = 0;
        public static bool Cache = false;
        public static int MaxPages = 9;
        public static string LeftSoftkey = "sLock";
        public static string RightSoftkey = "sEnd";
        public static int MaxLoadedSMS = 500;
        public static string[] Languages = new string[255];
        public static string Language = "english";
        public static string LangCreator = "Language Team\r\ninfo@lang.example\r\nwww.lang.example";
        public static int TaskbarHeight = 0;
        public static bool Debug = true;
        public static bool Animations = true;
        public static string RegKey = "";
        public static bool TB_ShowWindowName = false;
        public static WallpaperMode WallpaperOption = WallpaperMode.Smart;
        public static WallpaperMode LockedWallpaperOption = WallpaperMode.Stretched;
        public static bool SMS_UseTMail = true;
        public static bool Startmenu_Cache = false;
        public static bool AutoLock = true;

        /// <summary>
        /// Initialized through the StartupPath property, which reads no other field, so the order
        /// of the static fields does not matter here.
        /// </summary>
        private static string _Wallpaper = StartupPath + "\\wallpaper\\default.jpg";
        private static string _WallpaperLock = StartupPath + "\\wallpaper\\lock.jpg";
        private static string _LastFolder = "\\";

        public static string StartupPath
        {
            // GetCallingAssembly returns the assembly of whichever code reads the property.
            // CodeBase is a file URI, and Uri.LocalPath turns it into a device path before the
            // file name is stripped.
            get { return Path.GetDirectoryName(new Uri(Assembly.GetCallingAssembly().GetName().CodeBase).LocalPath); }
        }

        public static string Version
        {
            get
            {
                string VersionName = "Alpha 0.2.8";
                string Result;
                try
                {
                    byte[] Header = new byte[2048];
                    Stream FileStream = null;
                    try
                    {
                        FileStream = new FileStream(StartupPath + "\\Infinity.exe", FileMode.Open, FileAccess.Read);
                        FileStream.Read(Header, 0, 2048);
                    }
                    finally
                    {
                        if (FileStream != null)
                            FileStream.Close();
                    }

                    // Offset 60 of the DOS header holds the PE header's position; the linker
                    // timestamp sits 8 bytes past it, as Unix seconds. An offset beyond the 2048
                    // bytes read makes BitConverter throw, which lands in the catch.
                    int PEHeaderOffset = BitConverter.ToInt32(Header, 60);
                    int LinkerTimestamp = BitConverter.ToInt32(Header, PEHeaderOffset + 8);

                    DateTime BuildDate = new DateTime(1970, 1, 1, 0, 0, 0);
                    BuildDate = BuildDate.AddSeconds(LinkerTimestamp);
                    // Only whole hours of the local offset are added, so a +5:30 zone shifts the
                    // time by 5 hours.
                    BuildDate = BuildDate.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(BuildDate).Hours);

                    // Only month and day appear, zero-padded: month 3 and day 7 give "Build 0307".
                    Result = VersionName + " Build " + BuildDate.Month.ToString("00") + BuildDate.Day.ToString("00");
                }
                catch
                {
                    // Any failure, including a missing or unreadable executable, gives "Build
                    // unknown".
                    Result = VersionName + " Build unknown";
                }
                return Result;
            }
        }

        public static string Wallpaper
        {
            get { return _Wallpaper; }
            set
            {
                // A path that does not exist, or null, for which File.Exists returns false,
                // restores the default wallpaper instead.
                if (File.Exists(value))
                    _Wallpaper = value;
                else
                    _Wallpaper = StartupPath + "\\wallpaper\\default.jpg";
            }
        }

        public static string WallpaperLock
        {
            get { return _WallpaperLock; }
            set
            {
                // Works like the Wallpaper setter, with the lock-screen image as the fallback.
                if (File.Exists(value))
                    _WallpaperLock = value;
                else
                    _WallpaperLock = StartupPath + "\\wallpaper\\lock.jpg";
            }
        }

        public static string LastFolder
        {
            get { return _LastFolder; }
            set
            {
                // A folder that does not exist is ignored, and the previous value is kept.
                if (Directory.Exists(value))
                {
                    // A trailing backslash is removed except on the root "\", so "\Temp\" is
                    // stored as "\Temp".
                    if (value == "\\" || !value.EndsWith("\\"))
                        _LastFolder = value;
                    else
                        _LastFolder = value.Substring(0, value.Length - 1);
                }
            }
        }
    }
}
