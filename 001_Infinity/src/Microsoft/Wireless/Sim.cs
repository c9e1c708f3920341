/*
 * Reads SIM-related values through native calls: the device's own number through sms.dll, and the
 * service provider name through the cellcore SIM API. GetServiceProvider opens a SIM handle, gets
 * the record's size and type, reads the record into a buffer one byte larger, and closes the
 * handle before each exception thrown after initialization, as well as on success.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Wireless
{
    public class Sim
    {
        private static long SERVICE_PROVIDER = 0x00006F46;

        private struct SimRecord
        {
            public IntPtr cbSize;
            public IntPtr dwParams;
            public IntPtr dwRecordType;
            public IntPtr dwItemCount;
            public IntPtr dwSize;
        }

        [DllImport("sms.dll", EntryPoint = "SmsGetPhoneNumber")]
        private static extern IntPtr SmsGetPhoneNumber(IntPtr psmsaAddress);

        [DllImport("cellcore.dll", EntryPoint = "SimInitialize")]
        private static extern IntPtr SimInitialize(IntPtr dwFlags, IntPtr lpfnCallBack, IntPtr dwParam, out IntPtr lphSim);

        [DllImport("cellcore.dll", EntryPoint = "SimGetRecordInfo")]
        private static extern IntPtr SimGetRecordInfo(IntPtr hSim, IntPtr dwAddress, ref SimRecord lpSimRecordInfo);

        [DllImport("cellcore.dll", EntryPoint = "SimReadRecord")]
        private static extern IntPtr SimReadRecord(IntPtr hSim, IntPtr dwAddress, IntPtr dwRecordType, IntPtr dwIndex, byte[] lpData, IntPtr dwBufferSize, ref IntPtr lpdwBytesRead);

        [DllImport("cellcore.dll", EntryPoint = "SimDeinitialize")]
        private static extern IntPtr SimDeinitialize(IntPtr hSim);

        /// <summary>
        /// Reads an Int32 address type from the start of the pinned buffer, then steps past it by
        /// the size of that value and reads the null-terminated Unicode address that follows.
        /// </summary>
        public static unsafe PhoneAddress GetPhoneNumber()
        {
            PhoneAddress phoneAddress = new PhoneAddress();
            byte[] buffer = new byte[516];

            fixed (byte* pBuffer = buffer)
            {
                SmsGetPhoneNumber((IntPtr)pBuffer);

                byte* pCurrent = pBuffer;
                phoneAddress.AddressType = (AddressType)Marshal.ReadInt32((IntPtr)pCurrent);
                pCurrent += Marshal.SizeOf(phoneAddress.AddressType);
                phoneAddress.Address = Marshal.PtrToStringUni((IntPtr)pCurrent);
            }

            return phoneAddress;
        }

        public static string GetServiceProvider()
        {
            IntPtr hSim;
            IntPtr result = SimInitialize(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out hSim);
            // Any nonzero result from these calls is treated as failure.
            if (result != IntPtr.Zero)
            {
                throw new Exception("Could not initialize SIM");
            }

            SimRecord record = new SimRecord();
            record.cbSize = (IntPtr)Marshal.SizeOf(record);

            result = SimGetRecordInfo(hSim, (IntPtr)SERVICE_PROVIDER, ref record);
            if (result != IntPtr.Zero)
            {
                SimDeinitialize(hSim);
                throw new Exception("Could not read the service provider information from the SIM");
            }

            byte[] data = new byte[(int)record.dwSize + 1];
            IntPtr bytesRead = IntPtr.Zero;

            result = SimReadRecord(hSim, (IntPtr)SERVICE_PROVIDER, record.dwRecordType, IntPtr.Zero, data, (IntPtr)data.Length, ref bytesRead);
            if (result != IntPtr.Zero)
            {
                SimDeinitialize(hSim);
                throw new Exception("Could not read the service provider from the SIM");
            }

            // Copies only bytes from 20 to 124 and packs them together, so length counts the kept
            // bytes; the bytes 0x41, 0xFF, 0x42 give "AB".
            byte[] provider = new byte[(int)bytesRead];
            int length = 0;
            for (int i = 0; i < (int)bytesRead; i++)
            {
                // keep printable characters only
                if (data[i] > 19 && data[i] < 125)
                {
                    provider[length] = data[i];
                    length++;
                }
            }

            SimDeinitialize(hSim);

            return Encoding.ASCII.GetString(provider, 0, length);
        }
    }
}
