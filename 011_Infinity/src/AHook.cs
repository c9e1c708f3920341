using System;
using System.Threading;
using System.Runtime.InteropServices;

//Event delegate
public delegate void PowerChangedHandler(object sender, bool TurnedOff);

namespace Infinity
{
    public class AHook
    {
        #region Private definitions, DLl Imports and Working variables

        // ARM Systems Specification (pw. 262)
        public enum PROCESSOR_ARCHITECTURE : int
        {
            PROCESSOR_ARCHITECTURE_INTEL = 0,
            PROCESSOR_ARCHITECTURE_MIPS = 1,
            PROCESSOR_ARCHITECTURE_ALPHA = 2,
            PROCESSOR_ARCHITECTURE_PPC = 3,
            PROCESSOR_ARCHITECTURE_SHX = 4,
            PROCESSOR_ARCHITECTURE_ARM = 5,
            PROCESSOR_ARCHITECTURE_IA64 = 6,
            PROCESSOR_ARCHITECTURE_ALPHA64 = 7,
            PROCESSOR_ARCHITECTURE_UNKNOWN = 0xFFFF
        };

        // Defines svsutil_GetKDataBasePointer, ARM Systems Specification, (pw. 261, 270)
        private const int SYS_HANDLE_BASE = 64;
        private const int SH_WIN32 = 0;
        private const int SH_CURTHREAD = 1;
        private const int SH_CURPROC = 2;
        private const uint SYSHANDLE_OFFSET  = 4;
        private const uint PUserKDataARM     = 0xFFFFC000;
        private const uint PUserKDataX86     = 0x00005800;

        // Defines the Meanings of codes and wParam, lParam (pw. 331+)
        const int WH_KEYBOARD_LL = 20;

        [DllImport("coredll.dll", EntryPoint = "AllKeys")]
        private static extern int AllKeys(bool bEnable);

        [DllImport("coredll.dll", EntryPoint = "GetForegroundWindow", SetLastError = true)]
        private static extern IntPtr GetForegroundWindow();


        [DllImport("coredll.dll", EntryPoint = "SetForegroundWindow", SetLastError = true)]
        public static extern bool SetForegroundWindow(
            IntPtr hWnd    // handle to window that will come to the foreground
            );

        // Declare the hook handle as an int.
        public static string FailureMessage = "";
        static int hHook = 0;

        [DllImport("coredll.dll", EntryPoint = "SetWindowsHookEx")]
        private static extern int SetWindowsHookEx(int type, HookProc hookProc, IntPtr hInstance, int m);

        [DllImport("coredll.dll", EntryPoint = "GetModuleHandle")]
        private static extern IntPtr GetModuleHandle(string mod);

        [DllImport("coredll.dll", EntryPoint = "CallNextHookEx")]
        private static extern int CallNextHookEx(HookProc hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("coredll.dll", EntryPoint = "GetCurrentThreadId")]
        private static extern int GetCurrentThreadId();

        // Declare the UnhookWindowsHookEx()
        [DllImport("coredll.dll", EntryPoint = "UnhookWindowsHookEx", SetLastError = true)]
        private static extern int UnhookWindowsHookEx(int idHook);

        //Get the system architecture
        public struct SYSTEM_INFO
        {
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public int lpMinimumApplicationAddress;
            public int lpMaximumApplicationAddress;
            public uint dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        }

        [DllImport("Coredll")]
        public static extern void GetSystemInfo(ref SYSTEM_INFO SystemInfo);

        #endregion

        #region Public Variables, Definitions and Event handling

        public delegate void HookEventHandler(HookEventArgs e, KeyBoardInfo keyBoardInfo);
        public delegate int HookProc(int code, IntPtr wParam, IntPtr lParam);

        public HookEventHandler HookEvent;

        // Declare the hook procedure type.
        private HookProc hookDeleg;
        int Ignore;
        bool IsClosing = false;
        bool bDoForeground = false;

        // The keyboard hook struct.
        struct KBDLLHOOKSTRUCT
        {
            public int vkCode;
            public int scanCode;
            public int flags;
            public int time;
            public IntPtr dwExtraInfo;
        }
        #endregion

        public AHook()
        {
        }


        private static int GetCurrentThreadID()
        {
            // Read TLS data at SYSHANDLE_OFFSET
            uint dwTlsPtr = AHook.GetCPUArchitecture() == PROCESSOR_ARCHITECTURE.PROCESSOR_ARCHITECTURE_ARM ? PUserKDataARM : PUserKDataX86;
            IntPtr ptr_threadID = new IntPtr((int)dwTlsPtr + SYSHANDLE_OFFSET);
            return Marshal.ReadInt32(ptr_threadID, SH_CURTHREAD * 4);
        }

        //Get System architecture (x86 or ARM)
        public static PROCESSOR_ARCHITECTURE GetCPUArchitecture()
        {
            SYSTEM_INFO sysinfo = new SYSTEM_INFO();
            GetSystemInfo(ref sysinfo);
            return (PROCESSOR_ARCHITECTURE)sysinfo.wProcessorArchitecture;
        }

        public void Start()
        {
            // If already running, must stop first
            if (hHook != 0) Stop();
            // Start listening
            AllKeys(true);
            this.hookDeleg = new HookProc(this.HookProcedure);
            hHook = 0;
            for (int i = 0; hHook == 0 && i < 2; i++)
            {
                hHook = SetWindowsHookEx(WH_KEYBOARD_LL, this.hookDeleg, AHook.GetModuleHandle(null), 0);
                if (hHook == 0) Thread.Sleep(1000);
            }
            if (hHook == 0)
            {
                AllKeys(false);
                FailureMessage = "Could not access the hardware buttons! Please post the error message at http://forum.launcher.example:\r\n" + hHook + "," + Marshal.GetLastWin32Error() + "\r\nPlease also tell us your device and Windows Mobile version.\r\nOtherwise I can't fix it in the next version!\r\nInfinity won't work as expected.";
            }
        }

        public void Stop()
        {
            UnhookWindowsHookEx(AHook.hHook);
            AllKeys(false);
            AHook.hHook = 0;
        }

        protected virtual void OnHookEvent(HookEventArgs hookArgs, KeyBoardInfo keyBoardInfo)
        {
            if (HookEvent != null) HookEvent(hookArgs, keyBoardInfo);
        }

        //The hook procedure. This is where the interception happens.
        private int HookProcedure(int code, IntPtr wParam, IntPtr lParam)
        {
            KBDLLHOOKSTRUCT kbh = (KBDLLHOOKSTRUCT)Marshal.PtrToStructure(lParam, typeof(KBDLLHOOKSTRUCT));
            
            if (code < 0)
                // The hook procedure must pass the message on before returning.
                return CallNextHookEx(this.hookDeleg, code, wParam, lParam);
            
            HookEventArgs hookArgs = new HookEventArgs();
            hookArgs.Code = code;
            bool Down = false;
            hookArgs.wParam = wParam;
            if((int)hookArgs.wParam == 256) Down = true;
            hookArgs.lParam = lParam;
            KeyBoardInfo keyBoardInfo = new KeyBoardInfo();
            keyBoardInfo.vkCode = kbh.vkCode;
            keyBoardInfo.scanCode = kbh.scanCode;

            if(InfinityForm.MyEvents.InCall == true)
                return CallNextHookEx(hookDeleg, code, wParam, lParam); //When on a phone call, do not hook any keys

            if(pLockscreen.IsLocked)
            {
                SetForegroundWindow(InfinityForm.hWnd);
                return 1;
            }
            if(InfinityForm.frmM.CurrentPage.Name == "pLockscreen")
            {
                pLockscreen.AskSaving = false;
                ((pLockscreen)InfinityForm.frmM.CurrentPage).Hide();
            }

            Ignore = Environment.TickCount + 500;
                        
            //Volume up / down
            if(keyBoardInfo.vkCode == 0x75 && IsClosing == false || keyBoardInfo.vkCode == 0x76)
            {
                if(Down == true)
                {
                    AControl.Owner.RemoveTextbox();
                    if(GetForegroundWindow() != InfinityForm.hWnd || InfinityForm.frmM.CurrentPage.Name != "pNotifications")
                    {
                        Notifications.Show();
                        Notifications.ShowVolume();
                        SetForegroundWindow(InfinityForm.hWnd);
                    }
                    else
                    {
                        if(keyBoardInfo.vkCode == 0x75)
                            Notifications.VolUp();
                        else if(keyBoardInfo.vkCode == 0x76)
                            Notifications.VolDown();
                    }
                    AControl.Owner.DoInvalidate();
                }
                return 1;
            }
            //Backlight
            else if (keyBoardInfo.vkCode == 0x73 || keyBoardInfo.vkCode == 0xED)   //0xED = 237
            {
                if(Down == true)
                {
                    AControl.Owner.RemoveTextbox();
                    if(GetForegroundWindow() == InfinityForm.hWnd)
                    {
                        AControl.Owner.ShowPage(InfinityForm.frmM.PageID("pDesktop"), InfinityForm.frmM.Pages.List[InfinityForm.frmM.PageID("pDesktop")].SubPageID("000"));
                    }
                    SetForegroundWindow(InfinityForm.hWnd);
                }
                return 1;
            }
            //Call
            else if (keyBoardInfo.vkCode == 0x72)
            {
                AControl.Owner.RemoveTextbox();
                Ignore = 0;
                
                return CallNextHookEx(this.hookDeleg, code, wParam, lParam);
            }
            //Close
            else if (keyBoardInfo.vkCode == 0x5C || keyBoardInfo.vkCode == 0x75 && IsClosing == true)
            {
                AControl.Owner.RemoveTextbox();
                Ignore = 0;
                if(keyBoardInfo.vkCode == 0x5C)
                    IsClosing = Down;

                if(GetForegroundWindow() == InfinityForm.hWnd)
                {
                    SetForegroundWindow(InfinityForm.hWnd);
                    if(bDoForeground == false)
                    {
                        bDoForeground = true;
                        Thread DoF = new Thread(new ThreadStart(this.DoForeground));
                        DoF.Start();
                    }
                    return 1;
                }
                else
                {
                    if(keyBoardInfo.vkCode == 0x5C && IsClosing == false)
                        Ignore = Environment.TickCount + 500;
                    
                    return CallNextHookEx(this.hookDeleg, code, wParam, lParam);
                }
            }
            //Start
            else if (keyBoardInfo.vkCode == 0x5B)
            {
                AControl.Owner.RemoveTextbox();
                if(Down == true)
                {
                    AControl.Owner.ToggleStartmenu();
                    SetForegroundWindow(InfinityForm.hWnd);
                    AControl.Owner.DoInvalidate();
                }
                return 1;
            }
            else
            {
                Ignore = 0;
                return CallNextHookEx(this.hookDeleg, code, wParam, lParam);
            }
        }
        private void DoForeground()
        {
            bDoForeground = true;
            for(int j = 0; j < 20; j++)
            {
                if(GetForegroundWindow() != InfinityForm.hWnd)
                    SetForegroundWindow(InfinityForm.hWnd);
                Thread.Sleep(5);
            }
            bDoForeground = false;
        }
    }
    #region EventArgs

    public class HookEventArgs : EventArgs
    {
        public int Code;
        public IntPtr wParam;
        public IntPtr lParam;
    }
    public class KeyBoardInfo
    {
        public int vkCode;  //Value of the key pressed
        public int scanCode;
        public int flags;
        public int time;
    }
    #endregion

}
