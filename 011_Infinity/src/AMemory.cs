/*
 * Reports physical memory figures as display strings by calling GlobalMemoryStatus from
 * CoreDll.dll through P/Invoke. Each public method fills a fresh MEMORYSTATUS through
 * GetMemoryStatus and formats its text from dwAvailPhys and dwTotalPhys. When the native call
 * throws, each method returns a fixed fallback text instead of passing the exception on.
 */
using System;
using System.Runtime.InteropServices;

namespace Infinity
{
    public class AMemory
    {
        /// <summary>
        /// The layout matches the native structure field for field: eight 32-bit unsigned values,
        /// 32 bytes in all, which is the size GetMemoryStatus writes into dwLength.
        /// </summary>
        struct MEMORYSTATUS
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public uint dwTotalPhys;
            public uint dwAvailPhys;
            public uint dwTotalPageFile;
            public uint dwAvailPageFile;
            public uint dwTotalVirtual;
            public uint dwAvailVirtual;
        }


        [DllImport("CoreDll.dll")]
        static extern void GlobalMemoryStatus(ref MEMORYSTATUS lpBuffer);

        /// <summary>
        /// Returns false instead of throwing when the native call fails, for example when the DLL
        /// or entry point cannot be found; callers must check the result before reading the struct.
        /// </summary>
        static bool GetMemoryStatus(ref MEMORYSTATUS memStatus)
        {
            bool value = true;
            memStatus.dwLength = 32;
            try
            {
                GlobalMemoryStatus(ref memStatus);
            }
            catch
            {
                value = false;
            }
            return value;
        }

        public static String FreeRAMPercent()
        {
            MEMORYSTATUS memStatus = new MEMORYSTATUS();

            if (GetMemoryStatus(ref memStatus))
            {
                Double avail = memStatus.dwAvailPhys;
                Double total = memStatus.dwTotalPhys;
                // Example: 30 MB available of 120 MB total gives 25.0%.
                Double percent = (avail / total) * 100;
                return percent.ToString("0.0") + "%";
            }
            else
                return (0).ToString("0.0") + "%";
        }

        public static String UsedRAMPercent()
        {
            MEMORYSTATUS memStatus = new MEMORYSTATUS();

            if (GetMemoryStatus(ref memStatus))
            {
                Double avail = memStatus.dwAvailPhys;
                Double total = memStatus.dwTotalPhys;
                // The same ratio inverted and rounded to a whole percent, so 30 of 120 MB
                // available gives 75%; the failure branch uses the one-decimal format instead.
                Double percent = (1 - (avail / total)) * 100;
                return percent.ToString("0") + "%";
            }
            else
                return (0).ToString("0.0") + "%";
        }

        public static String FreeRAM()
        {
            MEMORYSTATUS memStatus = new MEMORYSTATUS();

            if (GetMemoryStatus(ref memStatus))
            {
                Double avail = memStatus.dwAvailPhys;
                // Bytes become megabytes through two divisions by 1024, so 31457280 bytes gives
                // 30.0 Mb.
                return (avail / 1024d / 1024d).ToString("0.0") + " Mb";
            }
            else
                return "unknown";
        }
    }
}
