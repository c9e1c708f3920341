/*
 * Places a phone call through PhoneMakeCall in phone.dll, passing the number as a pinned,
 * null-terminated UTF-16 buffer and a flag chosen by whether the user should be prompted first.
 */
using System;
using System.Runtime.InteropServices;

namespace Microsoft.Wireless
{
    public class Phone
    {
        private static long PMCF_DEFAULT = 1;
        private static long PMCF_PROMPTBEFORECALLING = 2;

        private struct PhoneMakeCallInfo
        {
            public IntPtr cbSize;
            public IntPtr dwFlags;
            public IntPtr pszDestAddress;
            public IntPtr pszAppName;
            public IntPtr pszCalledParty;
            public IntPtr pszComment;
        }

        [DllImport("phone.dll", EntryPoint = "PhoneMakeCall")]
        private static extern IntPtr PhoneMakeCall(ref PhoneMakeCallInfo ppmci);

        public static void MakeCall(string PhoneNumber)
        {
            MakeCall(PhoneNumber, false);
        }

        public static unsafe void MakeCall(string PhoneNumber, bool PromptBeforeCall)
        {
            // The added '\0' terminates the native string. The fixed block pins the array, so the
            // pointer stored in info stays valid only during PhoneMakeCall. The call's return
            // value is not checked.
            PhoneNumber += '\0';
            char[] numberChars = PhoneNumber.ToCharArray();

            fixed (char* pNumber = numberChars)
            {
                PhoneMakeCallInfo info = new PhoneMakeCallInfo();
                info.cbSize = (IntPtr)Marshal.SizeOf(info);
                info.pszDestAddress = (IntPtr)pNumber;

                if (PromptBeforeCall)
                {
                    info.dwFlags = (IntPtr)PMCF_PROMPTBEFORECALLING;
                }
                else
                {
                    info.dwFlags = (IntPtr)PMCF_DEFAULT;
                }

                PhoneMakeCall(ref info);
            }
        }
    }
}
