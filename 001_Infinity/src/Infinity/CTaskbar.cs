/*
 * Draws the status bar control from a background image and status icons cut out of horizontal
 * sprite strips. All images live in static fields, so they are loaded once and shared by every
 * instance. Status values set from outside (signal, battery, network code and flags) are turned
 * into frame indices by the properties. DrawGfx then uses those indices to pick each source
 * rectangle. Icons on the right shift left while another window is in front, and icons left of the
 * clock stack leftward from the time text.
 */
namespace Infinity {
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using GapiDrawNet;

    public class CTaskbar : AControl {
        private const int SpaceRight = 3;
        public static GapiRgbaSurface imgBattery;
        public static GapiRgbaSurface imgSignal;
        public static GapiRgbaSurface imgBubble;
        public static GapiRgbaSurface imgNetwork;
        public static GapiRgbaSurface imgVolume;
        public static GapiRgbaSurface imgBluetooth;

        private static GapiRgbaSurface Background = null;
        private static GapiSurface SolidBackground = null;

        public CTaskbar() {
            // The short skin set is used only when the taskbar height equals the scaled 18;
            // otherwise the full skin loads. Later instances skip loading because the static field
            // is already set.
            if (Background == null && Variables.TaskbarHeight != AScale.Scale(18)) {
                Background = ASkin.PNGFromFile("main\\task_bg");
            } else if (Background == null) {
                Background = ASkin.PNGFromFile("main\\task_s");
            }

            if (SolidBackground == null && Variables.TaskbarHeight != AScale.Scale(18)) {
                SolidBackground = ASkin.PNG8FromFile("main\\task_solid");
            } else if (SolidBackground == null) {
                SolidBackground = ASkin.PNG8FromFile("main\\task_s_solid");
            }

            // Each strip loads only while its static field is null, so all instances share one
            // copy.
            if (imgBattery == null) imgBattery = ASkin.PNGFromFile("notification\\battery");
            if (imgBubble == null) imgBubble = ASkin.PNGFromFile("notification\\bubble");
            if (imgSignal == null) imgSignal = ASkin.PNGFromFile("notification\\signal");
            if (imgNetwork == null) imgNetwork = ASkin.PNGFromFile("notification\\network");
            if (imgVolume == null) imgVolume = ASkin.PNGFromFile("notification\\volume");
            if (imgBluetooth == null) imgBluetooth = ASkin.PNGFromFile("notification\\bt");
        }

        /// <summary>
        /// Used in DrawGfx to tell whether this application's window is on top.
        /// </summary>
        [DllImport("coredll.dll", SetLastError = true)]
        private static extern IntPtr GetForegroundWindow();

        private int _Signal = 100;
        /// <summary>
        /// Returns a frame of the 7-frame signal strip. Frame 6 means the phone radio is off.
        /// Otherwise the level falls into steps of 20: 55 gives 3, 81 or more gives 5, and 0 or
        /// below gives 0.
        /// </summary>
        public int Signal {
            get {
                if (InfinityForm.MyEvents != null && !InfinityForm.MyEvents.PhoneRadio) return 6;

                if (_Signal > 80) return 5;
                else if (_Signal > 60) return 4;
                else if (_Signal > 40) return 3;
                else if (_Signal > 20) return 2;
                else if (_Signal > 0) return 1;
                else return 0;
            }
            set { _Signal = value; }
        }

        private int _Battery = 100;
        /// <summary>
        /// Frames run the opposite way from the level: 100 gives 0, 30 gives 3 and 0 gives 5.
        /// Charging gives frame 6 whatever the level.
        /// </summary>
        public int Battery {
            get {
                if (Charging)
                    return 6;
                else {
                    if (_Battery > 80) return 0;
                    else if (_Battery > 60) return 1;
                    else if (_Battery > 40) return 2;
                    else if (_Battery > 20) return 3;
                    else if (_Battery > 0) return 4;
                    else return 5;
                }
            }
            set { _Battery = value; }
        }

        /// <summary>
        /// Letter code read by NetworkInt and NetworkOnlyInt; the recognised values are "G", "E",
        /// "3G" and "H".
        /// </summary>
        public string Network = "G";

        /// <summary>
        /// Frame of the 11-frame network strip. ActiveSync (10) wins over Wifi (9). After that each
        /// technology has an even frame when disconnected and the next odd one when Connected, so
        /// "3G" while connected gives 5.
        /// </summary>
        public int NetworkInt {
            get {
                if (InfinityForm.MyEvents != null && InfinityForm.MyEvents.ActiveSync) {
                    return 10;
                } else if (InfinityForm.MyEvents != null && InfinityForm.MyEvents.Wifi) {
                    return 9;
                } else if (Network == "G" && !Connected) {
                    return 0;
                } else if (Network == "G" && Connected) {
                    return 1;
                } else if (Network == "E" && !Connected) {
                    return 2;
                } else if (Network == "E" && Connected) {
                    return 3;
                } else if (Network == "3G" && !Connected) {
                    return 4;
                } else if (Network == "3G" && Connected) {
                    return 5;
                } else if (Network == "H" && !Connected) {
                    return 6;
                } else if (Network == "H" && Connected) {
                    return 7;
                } else return 0;
            }
            // Maps numeric code pairs to letters: 64/65 become "H", 32/33 and 8/9 become "E", and
            // 16/17 become "3G". Any other value becomes "G".
            set {
                if (value == 64 || value == 65) Network = "H";
                else if (value == 32 || value == 33) Network = "E";
                else if (value == 16 || value == 17) Network = "3G";
                else if (value == 8 || value == 9) Network = "E";
                else Network = "G";
            }
        }

        /// <summary>
        /// Same mapping as NetworkInt without the ActiveSync and Wifi overrides, so the result
        /// stays in 0 to 7.
        /// </summary>
        public int NetworkOnlyInt {
            get {
                if (Network == "G" && !Connected) {
                    return 0;
                } else if (Network == "G" && Connected) {
                    return 1;
                } else if (Network == "E" && !Connected) {
                    return 2;
                } else if (Network == "E" && Connected) {
                    return 3;
                } else if (Network == "3G" && !Connected) {
                    return 4;
                } else if (Network == "3G" && Connected) {
                    return 5;
                } else if (Network == "H" && !Connected) {
                    return 6;
                } else if (Network == "H" && Connected) {
                    return 7;
                } else return 0;
            }
        }

        public bool Charging = false;
        public bool Notifications = false;
        public bool Connected = false;
        /// <summary>
        /// Cached foreground state, refreshed at most every 200 ms; LastForeground holds the
        /// TickCount of the last check.
        /// </summary>
        private bool IsForeground = true;

        private int LastForeground = 0;

        public override void DrawGfx(GapiSurface Surface, Point TopLeft) {
            APage CP = InfinityForm.frmM.CurrentPage;
            // Desktop and lockscreen pages get the alpha-blended background; every other page gets
            // the opaque solid one, drawn with a plain Blt.
            if (Background != null && (CP.Name == "pDesktop" || CP.Name == "pLockscreen")) {
                GDRect rTo = GDRect;
                Surface.AlphaBlt(ref rTo, Background);
            } else if (SolidBackground != null && CP.Name != "pDesktop" && CP.Name != "pLockscreen") {
                GDRect rTo = GDRect;
                Surface.Blt(rTo, SolidBackground);
            }

            int offset = 0;
            // Between checks the cached value is used, so the OS is queried at most once per 200
            // ms of TickCount.
            if (System.Environment.TickCount - LastForeground > 200) {
                IsForeground = GetForegroundWindow() == InfinityForm.hWnd;
                LastForeground = System.Environment.TickCount;
            }
            // While another window is in front, the battery, signal and network icons move left by
            // a scaled 26.
            if (!IsForeground) {
                offset = 26;
            }

            // Right-side slots measured from the right edge: battery at scaled 3 to 23, signal at
            // 23 to 43 and network at 43 to 57. Each slot is a scaled 18 tall and centred
            // vertically.
            if (imgBattery != null) {
                GDRect rTo = new GDRect(DWidth - AScale.Scale(23 + offset), DHeight / 2 - AScale.Scale(18) / 2, DWidth - AScale.Scale(3 + offset), DHeight / 2 + AScale.Scale(18) / 2);
                // Selects frame n of 7 equal-width frames. For a strip 140 wide, Battery 3 gives x
                // from 60 to 80.
                GDRect rFrom = new GDRect(Battery * imgBattery.Width / 7, 0, (Battery + 1) * imgBattery.Width / 7, imgBattery.Height);
                Surface.AlphaBlt(ref rTo, imgBattery, ref rFrom);
            }
            if (imgSignal != null) {
                GDRect rTo = new GDRect(DWidth - AScale.Scale(43 + offset), DHeight / 2 - AScale.Scale(18) / 2, DWidth - AScale.Scale(23 + offset), DHeight / 2 + AScale.Scale(18) / 2);
                GDRect rFrom = new GDRect(Signal * imgSignal.Width / 7, 0, (Signal + 1) * imgSignal.Width / 7, imgSignal.Height);

                Surface.AlphaBlt(ref rTo, imgSignal, ref rFrom);
            }
            if (imgNetwork != null) {
                GDRect rTo = new GDRect(DWidth - AScale.Scale(57 + offset), DHeight / 2 - AScale.Scale(18) / 2, DWidth - AScale.Scale(43 + offset), DHeight / 2 + AScale.Scale(18) / 2);
                // The network strip has 11 frames. For a width of 154, NetworkInt 9 gives x from
                // 126 to 140.
                GDRect rFrom = new GDRect(NetworkInt * imgNetwork.Width / 11, 0, (NetworkInt + 1) * imgNetwork.Width / 11, imgNetwork.Height);

                Surface.AlphaBlt(ref rTo, imgNetwork, ref rFrom);
            }
            // toffset grows by 20 for each icon drawn left of the clock, so the bubble, volume and
            // Bluetooth icons line up leftward from the centred time text, whose width comes from
            // InfinityForm.TimeWidth.
            int toffset = 0;
            if (Notifications && imgBubble != null) {
                GDRect rTo = new GDRect(DWidth / 2 - InfinityForm.TimeWidth / 2 - AScale.Scale(23), DHeight / 2 - AScale.Scale(18) / 2, DWidth / 2 - InfinityForm.TimeWidth / 2 - AScale.Scale(3), DHeight / 2 + AScale.Scale(18) / 2);

                Surface.AlphaBlt(ref rTo, imgBubble);
                toffset += 20;
            }
            if (InfinityForm.MyEvents != null && InfinityForm.MyEvents.VolumeMode > 0) {
                GDRect rTo = new GDRect(DWidth / 2 - InfinityForm.TimeWidth / 2 - AScale.Scale(23 + toffset), DHeight / 2 - AScale.Scale(18) / 2, DWidth / 2 - InfinityForm.TimeWidth / 2 - AScale.Scale(3 + toffset), DHeight / 2 + AScale.Scale(18) / 2);
                GDRect rFrom = new GDRect();
                // The volume strip has three frames: mode 1 shows the third and mode 2 the second.
                if (InfinityForm.MyEvents.VolumeMode == 1) rFrom = new GDRect(2 * imgVolume.Width / 3, 0, imgVolume.Width, imgVolume.Height);
                else if (InfinityForm.MyEvents.VolumeMode == 2) rFrom = new GDRect(imgVolume.Width / 3, 0, 2 * imgVolume.Width / 3, imgVolume.Height);
                Surface.AlphaBlt(ref rTo, imgVolume, ref rFrom);

                toffset += 20;
            }
            if (InfinityForm.MyEvents != null && InfinityForm.MyEvents.BluetoothRadio) {
                GDRect rTo = new GDRect(DWidth / 2 - InfinityForm.TimeWidth / 2 - AScale.Scale(23 + toffset), DHeight / 2 - AScale.Scale(18) / 2, DWidth / 2 - InfinityForm.TimeWidth / 2 - AScale.Scale(3 + toffset), DHeight / 2 + AScale.Scale(18) / 2);

                Surface.AlphaBlt(ref rTo, imgBluetooth);

                toffset += 20;
            }
        }

        /// <summary>
        /// All content is image-based, so no text is drawn.
        /// </summary>
        public override void DrawText(Graphics Gfx, Point TopLeft) {
        }

        /// <summary>
        /// Background is static, so clearing it here makes the next CTaskbar constructed load it
        /// again.
        /// </summary>
        public override void Dispose() {
            if (Background != null) {
                Background.Dispose();
                Background = null;
            }
        }
    }
}
