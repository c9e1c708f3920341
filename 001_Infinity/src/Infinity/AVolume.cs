/*
 * Controls the device's sound settings: master volume through waveOut and the registry, ringer
 * volume and mode through registry values, and ring sound type through SndSetSound. Setters write
 * the registry and then call AudioUpdateFromRegistry. Getters read the same keys back in a fixed
 * fallback order. SetRingVolume and GetRingVolume share a packed encoding of level 0 to 5 as a
 * multiple of 858993459. SetVolumeMode keeps the ring tone name in a second value so it can be
 * restored. Failures of native calls or registry access are swallowed or reported as false.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Infinity
{
    public class AVolume
    {


        private enum SoundEvent
        {
            All = 0,
            RingLine1 = 1,
            RingLine2 = 2,
            KnownCallerLine1 = 3,
            RoamingLine1 = 4,
            RingVoip = 5,
        };

        public enum SoundType
        {
            On = 0,
            File = 1,
            Vibrate = 2,
            None = 3
        };

        public static int InitSystem = 0;
        public static int InitRinger = 0;
        public static int InitVolumeMode = 0;

        /// <summary>
        /// Layout passed to the native sound call: two inline 260-character strings, then the type.
        /// The setters below leave both strings unset and fill only SstType.
        /// </summary>
        private struct SNDFILEINFO
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPathNameNative;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayNameNative;
            public SoundType SstType;
        };

        [DllImport("coredll.dll", EntryPoint = "waveOutSetVolume", SetLastError = true)]
        protected static extern int waveOutSetVolume(IntPtr device, uint volume);

        [DllImport("coredll.dll", EntryPoint = "waveOutGetVolume", SetLastError = true)]
        protected static extern int waveOutGetVolume(IntPtr device, ref uint volume);

        [DllImport("coredll.dll", EntryPoint = "waveOutClose", SetLastError = true)]
        protected static extern int waveOutClose(IntPtr device);

        [DllImport("coredll.dll", EntryPoint = "AudioUpdateFromRegistry", SetLastError = true)]
        protected static extern void AudioUpdateFromRegistry();



        // sets sound event at highest level. 0 while success and nonzero while fail.
        //sound types: On = 0,File = 1,Vibrate = 2, None = 3
        [DllImport("aygshell.dll", SetLastError = true)]
        static extern uint SndSetSound(SoundEvent seSoundEvent, ref SNDFILEINFO pSoundFileInfo, bool fSuppressUI);

        /// <summary>
        /// Sets the Vibrate type for all events. Returns true only when SndSetSound returns 0.
        /// AudioUpdateFromRegistry runs even after a failed call, and any exception, such as a
        /// missing native entry point, gives false.
        /// </summary>
        static public bool SetRingerVibrate()
        {
            try
            {
                SNDFILEINFO sfi = new SNDFILEINFO();
                sfi.SstType = SoundType.Vibrate;
                uint i = SndSetSound(SoundEvent.All, ref sfi, true);
                AudioUpdateFromRegistry();
                if (i != 0) return false;
                return true;
            }
            catch
            {
                return false;
            }
        }//func SetRingerVibrate



        /// <summary>
        /// Same pattern as SetRingerVibrate, with type None for all events.
        /// </summary>
        static public bool SetRingerOff()
        {
            try
            {
                SNDFILEINFO sfi = new SNDFILEINFO();
                sfi.SstType = SoundType.None;
                uint i = SndSetSound(SoundEvent.All, ref sfi, true);
                AudioUpdateFromRegistry();
                if (i != 0) return false;
                return true;
            }
            catch
            {
                return false;
            }
        }//func SetRingerOff


        /// <summary>
        /// Same pattern, with type On for all events.
        /// </summary>
        static public bool SetRingerOn()
        {
            try
            {
                SNDFILEINFO sfi = new SNDFILEINFO();
                sfi.SstType = SoundType.On;
                uint i = SndSetSound(SoundEvent.All, ref sfi, true);
                AudioUpdateFromRegistry();
                if (i != 0) return false;
                return true;
            }
            catch
            {
                return false;
            }
        }// func SetRingerOn


        /// <summary>
        /// Any value besides 0, 1 or 2 is still stored as Mode but leaves the ring tone and sound
        /// type as they are.
        /// </summary>
        static public void SetVolumeMode(int i)
        {
            //mode = 0 normal, 1 silent, 2 off
            Registry.SetValue("HKEY_CURRENT_USER\\ControlPanel\\Notifications\\ShellOverrides", "Mode", i, RegistryValueKind.DWord);
            RegistryKey softKey = Registry.CurrentUser.OpenSubKey("ControlPanel\\Sounds\\RingTone0", true);
            if (softKey != null)
            {
                if (i == 1 || i == 2)	// in silent or off mode
                {
                    // A missing Sound value reads as the *none* marker, so nothing is saved in
                    // that case.
                    string cbs = (string)softKey.GetValue("Sound", "*none*");

                    //save current tone for future when system goes back to normal mode
                    if (cbs != "*vibrate*" && cbs != "*none*")
                        softKey.SetValue("SavedSound", cbs);

                    if (i == 1) //set vibration for silent mode
                        softKey.SetValue("Sound", "*vibrate*");
                    else if (i == 2) //set off for off mode
                        softKey.SetValue("Sound", "*none*");
                }
                if (i == 0)	// in normal mode
                {
                    //restore saved sound from defaults
                    string ss = (string)softKey.GetValue("SavedSound", "");
                    // Only a real tone name is restored; if SavedSound is missing or a marker,
                    // Sound keeps its marker. SavedSound isn't cleared, so it can be restored
                    // again later.
                    if (ss != "" && ss != "*none*" && ss != "*vibrate*")
                        softKey.SetValue("Sound", ss);
                }
                softKey.Flush();
                softKey.Close();
            }//if

            // The setters catch their own exceptions and return false, and the result isn't
            // checked here. A failed sound type change therefore leaves the registry edits above
            // in place.
            try
            {
                if (i == 0)
                    SetRingerOn();  // normal
                else if (i == 1)
                    SetRingerVibrate(); // silent
                else if (i == 2)
                    SetRingerOff(); // off
            }
            catch
            {
            }

            // Called once more after both the registry edits and the setter, which already called
            // it itself.
            AudioUpdateFromRegistry();
        }

        /// <summary>
        /// Rounds a percent up to the next step of a fixed ladder: 0, 7, 14, 20 and so on up to 94,
        /// then 100. A value on a step moves to the next step, so 7 gives 14 and 15 gives 20. Zero
        /// or less gives 0, and 94 or more gives 100.
        /// </summary>
        static private int NextVolume(int Value)
        {
            if (Value <= 0)
                return 0;
            if (Value < 7)
                return 7;
            if (Value < 14)
                return 14;
            if (Value < 20)
                return 20;
            if (Value < 27)
                return 27;
            if (Value < 34)
                return 34;
            if (Value < 40)
                return 40;
            if (Value < 47)
                return 47;
            if (Value < 54)
                return 54;
            if (Value < 60)
                return 60;
            if (Value < 67)
                return 67;
            if (Value < 74)
                return 74;
            if (Value < 80)
                return 80;
            if (Value < 87)
                return 87;
            if (Value < 94)
                return 94;
            return 100;
        }

        /// <summary>
        /// Zero or less mutes. Each level from 1 to 15 maps to that many times 286331153, so the
        /// steps are equal and 15 lands on uint.MaxValue. Any higher value is taken as a percent.
        /// The result goes to the default waveOut device and is also written under
        /// ControlPanel\Volume.
        /// </summary>
        static public void SetVolume(int Value)
        {
            uint uiVolume = 0;

            if (Value <= 0)
            { uiVolume = 0; }
            else
                if (Value == 1)
                { uiVolume = 286331153; }
                else
                    if (Value == 2)
                    { uiVolume = 572662306; }
                    else
                        if (Value == 3)
                        { uiVolume = 858993459; }
                        else
                            if (Value == 4)
                            { uiVolume = 1145324612; }
                            else
                                if (Value == 5)
                                { uiVolume = 1431655765; }
                                else
                                    if (Value == 6)
                                    { uiVolume = 1717986918; }
                                    else
                                        if (Value == 7)
                                        { uiVolume = 2004318071; }
                                        else
                                            if (Value == 8)
                                            { uiVolume = 2290649224; }
                                            else
                                                if (Value == 9)
                                                { uiVolume = 2576980377; }
                                                else
                                                    if (Value == 10)
                                                    { uiVolume = 2863311530; }
                                                    else
                                                        if (Value == 11)
                                                        { uiVolume = 3149642683; }
                                                        else
                                                            if (Value == 12)
                                                            { uiVolume = 3435973836; }
                                                            else
                                                                if (Value == 13)
                                                                { uiVolume = 3722304989; }
                                                                else
                                                                    if (Value == 14)
                                                                    { uiVolume = 4008636142; }
                                                                    else
                                                                        if (Value == 15)
                                                                        { uiVolume = 4294967295; }
                                                                        else
                                                                        {
                                                                            // Reached only for 16 and up, since 1 to 15 are
                                                                            // caught above. Values under 100 are raised by one
                                                                            // before scaling. For example, 50 becomes 51, and
                                                                            // 65535 * 51 / 100 truncates to 33422, which fills
                                                                            // both the low and high halves of uiVolume. A value
                                                                            // of 100 gives 65535 in each half.
                                                                            if (Value < 100)
                                                                                if (Value != 0)
                                                                                    Value++;
                                                                            ushort usVolume = (ushort)(((double)0xFFFF) * Value / 100);
                                                                            uiVolume = (((uint)usVolume) & 0xFFFF) | (((uint)usVolume) << 16);
                                                                        }

            try
            {
                // IntPtr.Zero addresses the default device rather than an opened handle.
                // Exceptions are swallowed, so a throw here skips the registry write and refresh
                // that follow.
                waveOutSetVolume(IntPtr.Zero, uiVolume);
                waveOutClose(IntPtr.Zero);
                Registry.SetValue("HKEY_CURRENT_USER\\ControlPanel\\Volume", "Volume", (int)uiVolume);
                AudioUpdateFromRegistry();
            }
            catch (Exception)
            {
            }
        }//func SetVolume



        /// <summary>
        /// Clamps to 0..5 and stores both the level and a packed value of level times 858993459, so
        /// 3 gives 2576980377 and 0 gives 0. The level goes to SoundCategories\Ring\InitVol and the
        /// packed value to three further keys, in the order GetRingVolume reads them back. Keys
        /// that don't exist are skipped, not created.
        /// </summary>
        static public void SetRingVolume(int i)
        {
            //volume levels 1..5
            uint RingVolume = 0;

            if (i < 0) i = 0;
            if (i > 5) i = 5;


            if (i == 1) RingVolume = 858993459;
            else if (i == 2) RingVolume = 1717986918;
            else if (i == 3) RingVolume = 2576980377;
            else if (i == 4) RingVolume = 3435973836;
            else if (i == 5) RingVolume = 4294967295;

            try
            {
                RegistryKey softKey = Registry.CurrentUser.OpenSubKey("ControlPanel\\SoundCategories\\Ring", true);
                if (softKey != null)
                {
                    softKey.SetValue("InitVol", i);
                    softKey.Flush();
                    softKey.Close();
                }

                softKey = Registry.CurrentUser.OpenSubKey("ControlPanel\\Volume", true);
                if (softKey != null)
                {
                    // In the default unchecked context, the (int) cast keeps the bit pattern of
                    // values above int.MaxValue so they fit a DWORD; RingLevel casts them back
                    // through uint.
                    softKey.SetValue("Ringer", (int)RingVolume);
                    softKey.Flush();
                    softKey.Close();
                }

                softKey = Registry.CurrentUser.OpenSubKey("ControlPanel\\Notifications\\ShellOverrides", true);
                if (softKey != null)
                {
                    softKey.SetValue("SavedRingerVolume", (int)RingVolume);
                    softKey.Flush();
                    softKey.Close();
                }

                softKey = Registry.LocalMachine.OpenSubKey("Software\\HTC\\VolumeOverlay", true);
                if (softKey != null)
                {
                    softKey.SetValue("Ringer", (int)RingVolume);
                    softKey.Flush();
                    softKey.Close();
                }

                AudioUpdateFromRegistry();
            }
            catch (Exception)
            {
            }
        }// func SetRingVolume


        /// <summary>
        /// Reads the default device's volume and takes the quieter of the two 16-bit channels as a
        /// percent. It turns that percent into a level of 0..15 by counting the multiples of 100/15
        /// that lie below it. For example, 50% passes 0, 6.67 and so on up to 46.67, which is eight
        /// steps, and stops at 53.33, giving 8; 0% gives 0. If the native call throws, 60% is used.
        /// </summary>
        static public int GetVolume()
        {   // volume levels 1..15
            uint uiVolume = 0;
            int Volume = 50;
            try
            {
                waveOutGetVolume(IntPtr.Zero, ref uiVolume);
                uint cLeft = uiVolume & 0xffff;
                uint cRight = (uiVolume & 0xffff0000) >> 16; ;
                // Integer truncation: a channel of 32767 gives 49, not 50.
                Volume = (int)(100 * (Math.Min(cLeft, cRight) / (double)(0xffff)));
            }
            catch (Exception)
            {
                Volume = 60;
            }

            int i = 0;
            for (double d = 0; d <= 100; d += 6.666666666666667)
            {
                if (Volume <= d)
                    break;
                else
                    i++;
            }
            if (i > 16)
                i = 15;
            return i;
        }



        /// <summary>
        /// Turns a packed ringer value as SetRingVolume stores it (level * 858993459) back into
        /// the level 0..5; a missing value keeps i.
        /// </summary>
        static int RingLevel(object packed, int i)
        {
            // Casting to int and then to uint restores the unsigned packing from the signed DWORD.
            // For example, -1717986919 becomes 2576980377, and dividing that by 858993459 gives 3.
            return packed == null ? i : (int)((uint)(int)packed / 858993459);
        }

        /// <summary>
        /// Starts at 500 so that any value above 5 means nothing has been found yet. It then tries
        /// InitVol and the three packed values in turn, stopping at the first source that gives 0
        /// to 5. If none does, it returns level 3.
        /// </summary>
        static public int GetRingVolume()
        {
            //volume levels 1..5
            int i = 500;

            //to get default value if it exists, same as saved SavedRingerVolume
            RegistryKey softKey = Registry.CurrentUser.OpenSubKey("ControlPanel\\SoundCategories\\Ring", false);
            if (softKey != null)
            {
                // The GetValue default keeps 500 when InitVol is missing, so the search moves on
                // to the packed values.
                i = (int)softKey.GetValue("InitVol", i);
                softKey.Close();
            }


            if (i > 5)
            {
                softKey = Registry.CurrentUser.OpenSubKey("ControlPanel\\Volume", false);
                if (softKey != null)
                {
                    i = RingLevel(softKey.GetValue("Ringer"), i);
                    softKey.Close();
                }
            }

            if (i > 5)
            {
                softKey = Registry.CurrentUser.OpenSubKey("ControlPanel\\Notifications\\ShellOverrides", false);
                if (softKey != null)
                {
                    i = RingLevel(softKey.GetValue("SavedRingerVolume"), i);
                    softKey.Close();
                }
            }

            if (i > 5)
            {
                softKey = Registry.LocalMachine.OpenSubKey("Software\\HTC\\VolumeOverlay", false);
                if (softKey != null)
                {
                    i = RingLevel(softKey.GetValue("Ringer"), i);
                    softKey.Close();
                }
            }


            if (i > 5)
                i = 3;
            return i;
        }



        /// <summary>
        /// Returns the Mode from ShellOverrides, or 0 when the key or value is missing; the stored
        /// value is cast straight to int.
        /// </summary>
        static public int GetVolumeMode()
        {

            //mode = 0 normal, 1 silent, 2 off
            int i = 0;

            RegistryKey softKey = Registry.CurrentUser.OpenSubKey("ControlPanel\\Notifications\\ShellOverrides", false);
            if (softKey != null)
            {
                i = (int)softKey.GetValue("Mode", 0);
                softKey.Close();
            }


            return i;
        }

    }
}
