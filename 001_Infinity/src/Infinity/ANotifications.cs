/*
 * Builds a list of the shell's current notifications from the registry and the aygshell API, and
 * lets callers open or dismiss them. Watcher compares the subkey names under
 * System\State\Shell\Notifications with those recorded in RegKeys, and calls GetNotifications to
 * refill both RegKeys and Notifications when they differ. The static Updating flag makes Watcher
 * wait while a refill runs. Show routes two class ids to the SMS and call log views and re-posts
 * any other notification, and Close removes one from the shell and the registry before asking
 * AControl.Owner to reload.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace Infinity
{
    public class ANotifications
    {
        /// <summary>
        /// The notification functions are bound by export ordinal, so each EntryPoint number must
        /// match the function declared under it.
        /// </summary>
        [DllImport("aygshell.dll", EntryPoint = "#155")]
        private static extern int SHNotificationAdd(SHNOTIFICATIONDATA shinfo);
        [DllImport("aygshell.dll", EntryPoint = "#157")]
        private static extern int SHNotificationRemove(ref Guid clsid, uint dwID);
        [DllImport("aygshell.dll", EntryPoint = "#156")]
        private static extern int SHNotificationUpdate(uint grnumUpdateMask, ref SHNOTIFICATIONDATA shinfo);
        [DllImport("aygshell.dll", EntryPoint = "#173")]
        private static extern int SHNotificationGetData(ref Guid clsid, uint dwID, ref SHNOTIFICATIONDATA shinfo);

        /// <summary>
        /// Bits for grnumUpdateMask in SHNotificationUpdate, saying which fields of the struct are
        /// applied.
        /// </summary>
        private const uint SHNUM_PRIORITY = 0x00000001;
        private const uint SHNUM_DURATION = 0x00000002;
        private const uint SHNUM_ICON = 0x00000004;
        private const uint SHNUM_HTML = 0x00000008;
        private const uint SHNUM_TITLE = 0x00000010;

        private const uint SHNP_INFORM = 0x000001B1;
        private const uint SHNP_ICONIC = 0x00000000;

        private const int SHNF_FORCEMESSAGE = 0x00000008;

        public static ArrayList Notifications = new ArrayList();
        private static ArrayList RegKeys = new ArrayList();
        public static bool Updating = false;

        private struct SOFTKEYMENU
        {
            public IntPtr hMenu;
            public IntPtr prgskc;
            public uint cskc;
        }

        private struct SOFTKEYCMD
        {
            public IntPtr wpCmd;
            public uint grfFlags;
        };

        private struct SOFTKEYNOTIFY
        {
            public IntPtr pszTitle;
            public SOFTKEYCMD skc;
        };

        private struct SHNOTIFICATIONDATA_AnonymousStruct
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public SOFTKEYNOTIFY[] rgskn;
        }

        /// <summary>
        /// Marshalled by field order, and cbStruct is set from Marshal.SizeOf before each native
        /// call, so adding, removing or reordering fields changes what the native side reads.
        /// </summary>
        public struct SHNOTIFICATIONDATA
        {
            public uint cbStruct;
            public uint dwID;
            public uint npPriority;
            public uint csDuration;
            public IntPtr hicon;
            public uint grfFlags;
            public Guid clsid;
            public IntPtr hwndSink;
            public IntPtr pszHTML;
            public IntPtr pszTitle;
            public uint lParam;
        }

        public static void Watcher()
        {
            // Polls every 100 ms while GetNotifications is running, so the comparison below does
            // not read RegKeys while it is being refilled.
            while (Updating)
            {
                Thread.Sleep(100);
            }

            ArrayList sKeys = new ArrayList();
            RegistryKey pKey = Registry.LocalMachine.OpenSubKey("System\\State\\Shell\\Notifications", false);
            if (pKey != null)
            {
                foreach (string sKey in pKey.GetSubKeyNames())
                {
                    // The "active" subkey is skipped case-insensitively here and in
                    // GetNotifications, so the two key lists stay comparable.
                    if (sKey.ToLower() != "active")
                    {
                        sKeys.Add(sKey);
                    }
                }
            }
            // A different count means keys were added or removed, so the whole list is rebuilt.
            if (sKeys.Count != RegKeys.Count)
            {
                RegKeys.Clear();
                GetNotifications();
            }
            else
            {
                if (sKeys.Count > 0)
                {
                    // With equal counts, a rebuild happens if any current name is missing from
                    // RegKeys, compared case-insensitively; RegKeys {A, B} against current {A, C}
                    // rebuilds on reaching C.
                    foreach (string sKey in sKeys)
                    {
                        bool bFoundKey = false;
                        foreach (string rKey in RegKeys)
                        {
                            if (rKey.ToLower() == sKey.ToLower())
                            {
                                bFoundKey = true;
                                break;
                            }
                        }
                        if (!bFoundKey)
                        {
                            GetNotifications();
                            break;
                        }
                    }
                }
                else if (sKeys.Count < 1 && Notifications.Count > 0)
                {
                    GetNotifications();
                }
            }
        }

        public static string StripHTML(IntPtr pointer)
        {
            return StripHTML(Marshal.PtrToStringUni(pointer));
        }

        public static string StripHTML(string htmlString)
        {
            try
            {
                // Line breaks are dropped, then one is put between adjacent divs so each div
                // becomes its own line; once tags are removed those lines are joined with ", ", so
                // "<div>a</div><div>b</div>" gives "a, b".
                htmlString = htmlString.Replace("\r\n", "").Replace("</div><div", "</div>\r\n<div");
                // Lazy match of a single tag, including a tag that spans a newline.
                string pattern = @"<(.|\n)*?>";
                return Regex.Replace(htmlString, pattern, string.Empty).Replace("\r\n", ", ").Replace("\n", ", ");
            }
            catch {}
            // Any failure, such as a null string from a null pointer, yields an empty string.
            return "";
        }

        private static void GetNotifications()
        {
            // Held for the whole rebuild so Watcher waits until Notifications and RegKeys agree
            // again.
            Updating = true;
            Notifications.Clear();
            RegKeys.Clear();

            RegistryKey pKey = Registry.LocalMachine.OpenSubKey("System\\State\\Shell\\Notifications", false);
            if (pKey != null)
            {
                foreach (string sKey in pKey.GetSubKeyNames())
                {
                    if (sKey.ToLower() != "active")
                    {
                        // Every non-active key name is recorded even if it yields no notification,
                        // so Watcher's next comparison sees the same key set.
                        RegKeys.Add(sKey);
                        RegistryKey nKey = Registry.LocalMachine.OpenSubKey("System\\State\\Shell\\Notifications\\" + sKey, false);
                        if (nKey != null)
                        {
                            string[] sSubKeys = nKey.GetSubKeyNames();
                            // Only keys with exactly one subkey are read, and that subkey's name
                            // is taken as the notification ID.
                            if (sSubKeys.Length == 1)
                            {
                                SHNOTIFICATIONDATA shInfo = new SHNOTIFICATIONDATA();
                                // cbStruct must hold the managed layout size before the native
                                // call fills in the rest.
                                shInfo.cbStruct = (uint)Marshal.SizeOf(shInfo);
                                try
                                {
                                    // A key name that is not a GUID, or a subkey name that is not
                                    // a number, throws here and the empty catch skips that key.
                                    Guid clsid = new Guid(sKey);
                                    uint ID = Convert.ToUInt32(sSubKeys[0]);
                                    int result = SHNotificationGetData(ref clsid, ID, ref shInfo);
                                    string text = StripHTML(Marshal.PtrToStringUni(shInfo.pszHTML));
                                    string title = StripHTML(Marshal.PtrToStringUni(shInfo.pszTitle));
                                    // Kept only if the call returned 0, both title and text are
                                    // non-empty after stripping markup, and the title is not one
                                    // of two excluded titles compared case-insensitively.
                                    if (result == 0 && title != null && title.Length > 0 && text != null && text.Length > 0 && title.ToLower() != "htc volume control" && title.ToLower() != "bluetooth")
                                    {
                                        Notifications.Add(shInfo);
                                    }
                                }
                                catch { }
                            }
                            nKey.Close();
                        }
                    }
                }

                pKey.Close();
            }

            Updating = false;
        }

        public static void Show(SHNOTIFICATIONDATA shInfo)
        {
            // Guid.ToString gives lowercase digits without braces, which is the form these
            // literals use; these two ids open the SMS or call log view instead of re-posting.
            if (shInfo.clsid.ToString() == "a877d65b-239c-47a7-9304-0d347f580408")
            {
                SMS.Show();
                return;
            }
            else if (shInfo.clsid.ToString() == "a877d660-239c-47a7-9304-0d347f580408")
            {
                CallLog.Show();
                return;
            }

            // Re-posts the stored notification with all five update bits set.
            SHNotificationUpdate(SHNUM_PRIORITY | SHNUM_DURATION | SHNUM_ICON | SHNUM_HTML | SHNUM_TITLE, ref shInfo);
        }

        public static void Close(SHNOTIFICATIONDATA shInfo)
        {
            string clsid = shInfo.clsid.ToString();

            // Registry key names wrap the GUID in braces, so they are added around the braceless
            // ToString form.
            RegistryKey pKey = Registry.LocalMachine.OpenSubKey("System\\State\\Shell\\Notifications\\{" + clsid + "}", false);
            if (pKey != null)
            {
                string[] sSubKeys = pKey.GetSubKeyNames();
                // The single subkey name is taken as the current ID; otherwise the dwID stored in
                // the struct is used.
                if (sSubKeys.Length == 1)
                {
                    SHNotificationRemove(ref shInfo.clsid, Convert.ToUInt32(sSubKeys[0]));
                }
                else
                {
                    SHNotificationRemove(ref shInfo.clsid, shInfo.dwID);
                }
                pKey.Close();
            }

            try
            {
                // Opened writable so the notification's whole key can be deleted; any failure here
                // is ignored.
                pKey = Registry.LocalMachine.OpenSubKey("System\\State\\Shell\\Notifications", true);
                if (pKey != null)
                {
                    try
                    {
                        pKey.DeleteSubKeyTree("{" + clsid + "}");
                        pKey.Flush();
                    }
                    catch { }
                    pKey.Close();
                }
            }
            catch { }

            // For the call-log class id, the phone's "Missed Call Count" value is also set to 0.
            if (clsid.ToLower() == "a877d660-239c-47a7-9304-0d347f580408")
            {
                RegistryKey missedKey;
                try
                {
                    missedKey = Registry.CurrentUser.OpenSubKey("System\\State\\Phone", true);
                    if (missedKey != null)
                    {
                        missedKey.SetValue("Missed Call Count", 0);
                        missedKey.Flush();
                        missedKey.Close();
                    }
                }
                catch { }
            }

            // Runs after every removal step, so the reloaded list sees the changed registry state.
            AControl.Owner.ReloadNotifications();
        }
    }
}
