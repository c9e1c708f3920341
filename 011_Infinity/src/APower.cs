/*
 * Reads the battery charge percentage and whether mains power is connected through the native
 * GetSystemPowerStatusEx2 call. The native call fills a private struct whose fields mirror the
 * native power status record.
 */
using System;
using System.Runtime.InteropServices;

namespace Infinity {
	internal class APower {
		[DllImport("coredll.dll", EntryPoint = "GetSystemPowerStatusEx2", SetLastError = true)]
		static extern int GetSystemPowerStatus(ref PowerStatus powerStatus, Int32 length, [MarshalAs(UnmanagedType.Bool)]Boolean update);

		public static void GetPower(ref Int32 Percent, ref Boolean PluggedIn) {
			PowerStatus powerStatus = new PowerStatus();
			// The struct size is passed so the native side knows how much to fill, and true asks
			// for fresh readings rather than cached ones.
			GetSystemPowerStatus(ref powerStatus, Marshal.SizeOf(powerStatus), true);
			Percent = powerStatus.BatteryLifePercent;
			// Only Online counts as plugged in, so Unknown (255) reports false.
			PluggedIn = (powerStatus.ACLineStatus == ACLineStatus.Online);
		}

		private enum ACLineStatus : byte {
			Offline = 0,
			Online = 1,
			Unknown = 255
		};

		/// <summary>
		/// Field order and widths must match the native record, because Marshal.SizeOf and the
		/// native fill both depend on this layout.
		/// </summary>
		private struct PowerStatus {
			public ACLineStatus ACLineStatus;
			public Byte BatteryFlag;
			public Byte BatteryLifePercent;
			public Byte Reserved1;
			public Int32 BatteryLifeTime;
			public Int32 BatteryFullLifeTime;
			public Byte Reserved2;
			public Byte BackupBatteryFlag;
			public Byte BackupBatteryLifePercent;
			public Byte Reserved3;
			public Int32 BackupBatteryLifeTime;
			public Int32 BackupBatteryFullLifeTime;
			public Int32 BatteryVoltage;
			public Int32 BatteryCurrent;
			public Int32 BatteryAverageCurrent;
			public Int32 BatteryAverageInterval;
			public Int32 BatterymAHourConsumed;
			public Int32 BatteryTemperature;
			public Int32 BackupBatteryVoltage;
			public Byte BatteryChemistry;
		}
	}
}
