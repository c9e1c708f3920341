using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Infinity
{
    /// <summary>
    /// Options and language of the shell, its registry key and the device's own taskbar.
    /// </summary>
    public static class Functions
    {
        [DllImport("coredll.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("coredll.dll")]
        private static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        private const int SW_HIDE = 0;
        private const int SW_SHOW = 5;

        /// <summary>
        /// HKCU\Software\syvarel\Infinity, read-only. It is created when missing.
        /// </summary>
        public static RegistryKey RegKeyRead()
        {
            return pLockscreen.RegKeyRead();
        }

        /// <summary>
        /// HKCU\Software\syvarel\Infinity, writable. It is created when missing.
        /// </summary>
        public static RegistryKey RegKeyStore()
        {
            return pLockscreen.RegKeyStore();
        }

        /// <summary>
        /// Reads the options saved by SaveOptions. A value that is missing keeps its default.
        /// </summary>
        public static void LoadOptions()
        {
            RegistryKey Reg = RegKeyRead();
            Variables.Animations = Convert.ToBoolean(Reg.GetValue("Animations", Variables.Animations));
            Variables.SMS_UseTMail = Convert.ToBoolean(Reg.GetValue("SMS_UseTMail", Variables.SMS_UseTMail));
            Variables.Startmenu_Cache = Convert.ToBoolean(Reg.GetValue("Startmenu_Cache", Variables.Startmenu_Cache));
            Variables.AutoLock = Convert.ToBoolean(Reg.GetValue("AutoLock", Variables.AutoLock));
            Variables.LeftSoftkey = (string)Reg.GetValue("LeftSoftkey", Variables.LeftSoftkey);
            Variables.RightSoftkey = (string)Reg.GetValue("RightSoftkey", Variables.RightSoftkey);
            Variables.Wallpaper = (string)Reg.GetValue("Wallpaper", Variables.Wallpaper);
            Variables.WallpaperLock = (string)Reg.GetValue("WallpaperLock", Variables.WallpaperLock);
            Variables.WallpaperOption = (WallpaperMode)(int)Reg.GetValue("WallpaperOption", (int)Variables.WallpaperOption);
            Variables.LockedWallpaperOption = (WallpaperMode)(int)Reg.GetValue("LockedWallpaperOption", (int)Variables.LockedWallpaperOption);
            Variables.Language = (string)Reg.GetValue("Language", Variables.Language);
            ASkin.Skin = (string)Reg.GetValue("Skin", ASkin.Skin);
            Reg.Close();
        }

        public static void SaveOptions()
        {
            RegistryKey Reg = RegKeyStore();
            Reg.SetValue("Animations", Variables.Animations.ToString());
            Reg.SetValue("SMS_UseTMail", Variables.SMS_UseTMail.ToString());
            Reg.SetValue("Startmenu_Cache", Variables.Startmenu_Cache.ToString());
            Reg.SetValue("AutoLock", Variables.AutoLock.ToString());
            Reg.SetValue("LeftSoftkey", Variables.LeftSoftkey);
            Reg.SetValue("RightSoftkey", Variables.RightSoftkey);
            Reg.SetValue("Wallpaper", Variables.Wallpaper);
            Reg.SetValue("WallpaperLock", Variables.WallpaperLock);
            Reg.SetValue("WallpaperOption", (int)Variables.WallpaperOption);
            Reg.SetValue("LockedWallpaperOption", (int)Variables.LockedWallpaperOption);
            Reg.SetValue("Language", Variables.Language);
            Reg.SetValue("Skin", ASkin.Skin);
            Reg.Flush();
            Reg.Close();
        }

        /// <summary>
        /// Fills Variables.Languages from lang\&lt;language&gt;.txt: lines "ID=text", where a
        /// literal \r\n in the text becomes a line break. IDs not in the file keep their text.
        /// </summary>
        public static void LoadLanguage(string language)
        {
            string FileName = Variables.StartupPath + "\\lang\\" + language + ".txt";
            if (!File.Exists(FileName))
                return;
            StreamReader Reader = new StreamReader(FileName, Encoding.Default);
            string Line;
            while ((Line = Reader.ReadLine()) != null)
            {
                int Split = Line.IndexOf('=');
                int ID;
                if (Split > 0 && int.TryParse(Line.Substring(0, Split), out ID) && ID >= 0 && ID < Variables.Languages.Length)
                    Variables.Languages[ID] = Line.Substring(Split + 1).Replace("\\r\\n", "\r\n");
            }
            Reader.Close();
        }

        /// <summary>
        /// Hides the device's own taskbar while the shell runs, and shows it again afterwards.
        /// </summary>
        public static void HideTaskbar(int TaskbarHeight)
        {
            IntPtr Taskbar = FindWindow("HHTaskBar", null);
            if (Taskbar != IntPtr.Zero)
                ShowWindow(Taskbar, SW_HIDE);
        }

        public static void ShowTaskbar(int TaskbarHeight)
        {
            IntPtr Taskbar = FindWindow("HHTaskBar", null);
            if (Taskbar != IntPtr.Zero)
                ShowWindow(Taskbar, SW_SHOW);
        }
    }
}
