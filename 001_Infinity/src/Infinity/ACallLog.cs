/*
 * Reads the phone's call log through the native phone library and turns each raw entry into an
 * ACallLogEntry with managed strings and local times. GetLog opens the log and fills one reused
 * native struct per entry until the log runs out or Size entries are taken, then closes the
 * handle. The shared loading bar shows its progress. ACallLogEntry orders itself by start time,
 * newest first.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace Infinity
{
	public class ACallLog
	{
		#region API Calls
		[DllImport("phone.dll", SetLastError = true)]
		static extern int PhoneOpenCallLog(ref IntPtr pHandle);

		[DllImport("phone.dll", SetLastError = true)]
		static extern int PhoneCloseCallLog(IntPtr pHandle);

		[DllImport("phone.dll", SetLastError = true)]
		static extern int PhoneGetCallLogEntry(IntPtr pHandle, ref CALLLOGENTRY pEntry);

		[DllImport("Phone.dll")]
		static extern IntPtr PhoneSeekCallLog(IntPtr hdb, CALLLOGSEEK seek, uint iRecord, ref uint piRecord);
		#endregion

		#region enums & structs

		public enum IOM : int
		{
			IOM_MISSED = 0x00000000,
			IOM_INCOMING = 0x00000001,
			IOM_OUTGOING = 0x00000002,
		}

		private enum CALLLOGSEEK : int
		{
			CALLLOGSEEK_BEGINNING = 0x00000002,
			CALLLOGSEEK_END = 0x00000004,
		}

		private enum CALLERIDTYPE : int
		{
			CALLERIDTYPE_UNAVAILABLE = 0x00000000,
			CALLERIDTYPE_BLOCKED = 0x00000001,
			CALLERIDTYPE_AVAILABLE = 0x00000002,
		}

        /// <summary>
        /// The offsets fit 8-byte pointers, and the 64 bytes fix what cbSize reports to the
        /// native side.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 64)]
		private struct CALLLOGENTRY
		{
			[FieldOffset(0)] public UInt32 cbSize;
			[FieldOffset(4)] public long ftStartTime;
			[FieldOffset(12)] public long ftEndTime;
			[FieldOffset(20)] public IOM iom;
			[FieldOffset(24)] public byte flags;        // I'm too lazy to break this into 8 pieces...
			[FieldOffset(28)] public CALLERIDTYPE cidt;
			[FieldOffset(32)] public IntPtr pszNumber;
			[FieldOffset(40)] public IntPtr pszName;
			[FieldOffset(48)] public IntPtr pszNameType;
			[FieldOffset(56)] public IntPtr pszNote;
		}
		#endregion

        public class ACallLogEntry : IComparable
        {
            public string Name = "";
            public string Number = "";
            public IOM IOM = IOM.IOM_INCOMING;

            public DateTime StartTime = new DateTime();
            public DateTime EndTime = new DateTime();

            /// <summary>
            /// Whole seconds, truncated, so a 90.7 second call gives 90.
            /// </summary>
            public int Duration { get { return (int)EndTime.Subtract(StartTime).TotalSeconds; } }

            /// <summary>
            /// The arguments are reversed, so ArrayList.Sort puts the latest call first. For
            /// example, this entry at 10:00 against one at 9:00 gives a negative value, so this one
            /// sorts first. Anything that isn't an ACallLogEntry throws.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj is ACallLogEntry)
                {
                    ACallLogEntry calllogentry = (ACallLogEntry)obj;
                    return DateTime.Compare(calllogentry.StartTime, StartTime);
                }
                throw new ArgumentException("object is not valid");
            }


        }

		/// <summary>
		/// Returns an empty list when the log can't be opened, and then the loading bar is neither
		/// shown nor hidden.
		/// </summary>
		public static ArrayList GetLog(int Size)
		{
            ArrayList MyLog = new ArrayList();
			IntPtr pHandle = IntPtr.Zero;
			CALLLOGENTRY entry = new CALLLOGENTRY();

			PhoneOpenCallLog(ref pHandle);
            // Set once; the same struct is passed by ref to every entry call, so this value goes
            // along each time.
            entry.cbSize = (uint)Marshal.SizeOf(entry);
			if (pHandle != IntPtr.Zero)
			{
                int Count = 0;
                AControl.Owner.ShowLoadingBar(Size);
				// The entry call runs before the Count test, so once Size entries are taken one
				// more entry is fetched and dropped. A nonzero return ends the loop.
				while (PhoneGetCallLogEntry(pHandle, ref entry) == 0 && Count < Size)
				{
                    ACallLogEntry log = new ACallLogEntry();
                    // Number isn't defaulted like Name below and stays null when the entry has no
                    // number pointer.
                    log.Number = Marshal.PtrToStringUni(entry.pszNumber);
                    log.Name = Marshal.PtrToStringUni(entry.pszName);
                    if (log.Name == null) { log.Name = string.Empty; }
                    log.IOM = entry.iom;
                    // Call log times are FILETIME values in UTC, kept in local time.
                    log.StartTime = DateTime.FromFileTimeUtc(entry.ftStartTime).ToLocalTime();
                    log.EndTime = DateTime.FromFileTimeUtc(entry.ftEndTime).ToLocalTime();
                    MyLog.Add(log);
                    Count++;
                    InfinityForm.LoadingBar.Value += 1;
				}//while

                InfinityForm.LoadingBar.Visible = false;
				PhoneCloseCallLog(pHandle);
			}//if

            return MyLog;
		}//GetLog
	}
}
