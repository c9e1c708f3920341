using System;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using GapiDrawNet;
using System.Runtime.InteropServices;
using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.WindowsMobile.Status;

namespace Infinity
{
	/// <summary>
	/// Wraps the native PhoneMakeCall API from phone.dll so a number can be dialled from managed
	/// code.
	/// </summary>
	public class Phone
	{
		/// <summary>Places a phone call.</summary>
		/// <returns>
		/// <para>If this function succeeds, the return value is S_OK.  If this function fails, the return value is an HRESULT specifying the error.</para>
		/// </returns>
		/// <param name="ppmci"><para>Pointer to the structure used to describe the phone call.</para></param>
		[DllImport("phone.dll", EntryPoint="PhoneMakeCall")]
		private static extern IntPtr PhoneMakeCall(ref PhoneMakeCallInfo ppmci);

		/// <summary>
		/// With PMCF_DEFAULT the call is placed straight away. With PMCF_PROMPTBEFORECALLING the
		/// user is asked to confirm first.
		/// </summary>
		private static long PMCF_DEFAULT =					0x00000001;
		private static long PMCF_PROMPTBEFORECALLING =		0x00000002;

		/// <summary>
		/// Field order must stay as the native call structure expects. Every field is an IntPtr, so
		/// each takes one pointer-sized slot.
		/// </summary>
		private struct PhoneMakeCallInfo
		{
			public IntPtr cbSize;
			public IntPtr dwFlags;
			public IntPtr pszDestAddress;
			public IntPtr pszAppName;
			public IntPtr pszCalledParty;
			public IntPtr pszComment;
		}

		/// <summary>
		/// Method that attempts to call the supplied phone number
		/// </summary>
		/// <param name="PhoneNumber">Phone Number</param>
		public static void MakeCall(string PhoneNumber)
		{
			MakeCall(PhoneNumber, false);
		}

        /// <summary>
        /// Method that attempts to call the supplied phone number and also prompt with the mobile
        /// device's phone call start UI.
        /// </summary>
        /// <param name="PhoneNumber">Phone Number</param>
        /// <param name="PromptBeforeCall">True to prompt the dial pad, false otherwise</param>
        public unsafe static void MakeCall(string PhoneNumber, bool PromptBeforeCall)
		{
			// Appends a NUL so the native side finds the end of the number. The char array is then
			// pinned, so its address stays valid during the call.
			PhoneNumber += (char)0;
			char[] TempNumber = PhoneNumber.ToCharArray();
			// PhonePtr is only valid inside this block, so PhoneMakeCall must be called here.
			fixed(char* PhonePtr = TempNumber)
			{
				PhoneMakeCallInfo CallStruct = new PhoneMakeCallInfo();
				// The native side checks cbSize. Six IntPtr fields give 24 bytes on a 32-bit
				// device.
				CallStruct.cbSize = (IntPtr) Marshal.SizeOf(CallStruct);
				CallStruct.pszDestAddress = (IntPtr) PhonePtr;
				if(PromptBeforeCall)
					CallStruct.dwFlags = (IntPtr) PMCF_PROMPTBEFORECALLING;
				else
					CallStruct.dwFlags = (IntPtr) PMCF_DEFAULT;
				// The returned HRESULT is discarded, so callers get no sign of whether the call
				// was placed.
				PhoneMakeCall(ref CallStruct);
			}
		}
	}

	/// <summary>
	/// Reads the device's own number through the SMS API, and the service provider name through the
	/// SIM manager API.
	/// </summary>
	public class Sim
	{
		/// <summary>
		/// Passed as the record address to both SimGetRecordInfo and SimReadRecord.
		/// </summary>
		private static long SERVICE_PROVIDER = 0x6F46;

		/// <summary>
		/// Filled in by SimGetRecordInfo. cbSize must be set before the call. dwSize and
		/// dwRecordType are then used for the read.
		/// </summary>
		private struct SimRecord
		{
			public IntPtr cbSize;
			public IntPtr dwParams;
			public IntPtr dwRecordType;
			public IntPtr dwItemCount;
			public IntPtr dwSize;
		}

		/// <summary>
		/// Retrieves the phone number of the device.
		/// </summary>
		/// <param name="psmsaAddress">This is a reterence to the returned address.</param>
		/// <returns>
		///		Indicates the success or failure of the function.
		/// </returns>
		[DllImport("sms.dll", EntryPoint="SmsGetPhoneNumber")]
		private static extern IntPtr SmsGetPhoneNumber(IntPtr psmsaAddress);

		/// <summary>
		/// Builds and maintains an index of the files and records on a SIM card.
		/// </summary>
		/// <param name="dwFlags">This must be 0.</param>
		/// <param name="lpfnCallBack">This must be 0.</param>
		/// <param name="dwParam">This must be 0.</param>
		/// <param name="lphSim">This is a reference to the SIM handle.</param>
		/// <returns>
		///		Indicates the success or failure of the function.
		/// </returns>
		[DllImport("cellcore.dll", EntryPoint="SimInitialize")]
		private static extern IntPtr SimInitialize(IntPtr dwFlags,IntPtr lpfnCallBack,IntPtr dwParam,out IntPtr lphSim);

		/// <summary>
		/// Retrieves metadata about a file or record on a SIM card.
		/// </summary>
		/// <param name="hSim">This is a handle to a SIM.</param>
		/// <param name="dwAddress">This is the hexidecimal mobile application part address of the stored record.</param>
		/// <param name="lpSimRecordInfo">This is a reference to a SIMRECORD structure.</param>
		/// <returns>
		///		Indicates the success or failure of the function.
		/// </returns>
		[DllImport("cellcore.dll", EntryPoint="SimGetRecordInfo")]
		private static extern IntPtr SimGetRecordInfo(IntPtr hSim,IntPtr dwAddress,ref SimRecord lpSimRecordInfo);

		/// <summary>
		/// Retrieves the information stored in a record.
		/// </summary>
		/// <param name="hSim">This is a handle to a SIM.</param>
		/// <param name="dwAddress">This is the hexidecimal mobile application part address of the stored record.</param>
		/// <param name="dwRecordType">This is the type of record.</param>
		/// <param name="dwIndex">This is the index of the record.</param>
		/// <param name="lpData">This is a reference to the dat to return.</param>
		/// <param name="dwBufferSize">This is the size of the data to return.</param>
		/// <param name="lpdwBytesRead">This is a reference to the number of bytes of data read.</param>
		/// <returns>
		///		Indicates the success or failure of the function.
		/// </returns>
		[DllImport("cellcore.dll", EntryPoint="SimReadRecord")]
		private static extern IntPtr SimReadRecord(IntPtr hSim,IntPtr dwAddress,IntPtr dwRecordType,IntPtr dwIndex,byte[] lpData,IntPtr dwBufferSize,ref IntPtr lpdwBytesRead);

		/// <summary>
		/// Deinitializes a SIM handle that was created by a previous call to the SimInitialize function.
		/// </summary>
		/// <param name="hSim">A handle to a SIM, obtained by a previous call to the SimInitialize Function.</param>
		/// <returns>
		///		Indicates the success or failure of the function.
		/// </returns>
		[DllImport("cellcore.dll", EntryPoint="SimDeinitialize")]
		private static extern IntPtr SimDeinitialize(IntPtr hSim);

		/// <summary>
		/// Returns the mobile stations directory number for the radio
		/// </summary>
		/// <returns></returns>
		public unsafe static PhoneAddress GetPhoneNumber()
		{
			PhoneAddress result = new PhoneAddress();
			// Holds the native address: a 4-byte address type followed by a Unicode string. 4 +
			// 512 bytes leaves room for 256 UTF-16 characters.
			byte[] tag_PSMSAADDRESS = new byte[516];
            IntPtr phoneNumberResult = IntPtr.Zero;
			// Pinned so the native call writes straight into the managed array.
			fixed(byte* FTag_PSMSAADDRESS = tag_PSMSAADDRESS)
			{
                phoneNumberResult = SmsGetPhoneNumber((IntPtr)FTag_PSMSAADDRESS);

                // Zero means success (S_OK). Any other HRESULT ends the call with an exception.
                if (phoneNumberResult != IntPtr.Zero)
                {
                    throw new Exception("Could not get phone number from SIM");
                }

				byte* ptr = FTag_PSMSAADDRESS;
				// The first 4 bytes are the address type.
				result.AddressType = (AddressType)Marshal.ReadInt32((IntPtr)ptr);

				// Steps past the type field. The address is then read as Unicode up to its
				// terminating NUL.
				ptr += Marshal.SizeOf(result.AddressType);
				result.Address = Marshal.PtrToStringUni((IntPtr)ptr);
			}
			return result;
		}

		/// <summary>
		/// Returns the service provider name
		/// </summary>
		/// <returns></returns>
		public static unsafe string GetServiceProvider()
		{
			IntPtr hSim;
            // hSim must be released with SimDeinitialize once the record has been read.
            IntPtr retValue = SimInitialize(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out hSim);

            if (retValue != IntPtr.Zero)
            {
                throw new Exception("Could not initialize SIM");
            }

			SimRecord simRecordInfo = new SimRecord();
			// SimGetRecordInfo expects cbSize to hold the structure size.
			simRecordInfo.cbSize = (IntPtr) Marshal.SizeOf(simRecordInfo);
			retValue = SimGetRecordInfo(hSim, (IntPtr) SERVICE_PROVIDER, ref simRecordInfo);

            if (retValue != IntPtr.Zero)
            {
                SimDeinitialize(hSim);
                throw new Exception("Could not read the service provider information from the SIM");
            }

            // One byte more than the reported record size. A record of 17 bytes gets an 18-byte
            // buffer.
            byte[] taggedServiceProviderTrans = new byte[((int) simRecordInfo.dwSize)+1];
			IntPtr bytesReadCount = IntPtr.Zero;
			retValue = SimReadRecord(hSim,(IntPtr) SERVICE_PROVIDER, simRecordInfo.dwRecordType,
                IntPtr.Zero, taggedServiceProviderTrans, (IntPtr) taggedServiceProviderTrans.Length, ref bytesReadCount);

            if (retValue != IntPtr.Zero)
            {
                SimDeinitialize(hSim);
                throw new Exception("Could not read the service provider from the SIM");
            }

            // Only printable bytes from 20 to 124 are kept; control bytes and padding are dropped.
            // For example 0x01 'A' 'B' 0xFF gives "AB".
            byte[] spnAscii = new byte[(int)bytesReadCount];
            int Pos = 0;
			for(int i=0;i<(int)bytesReadCount;i++)
			{
                if (taggedServiceProviderTrans[i] > 19)
                {
                    if (taggedServiceProviderTrans[i] < 125)
                    {
                        spnAscii[Pos] = taggedServiceProviderTrans[i];
                        Pos++;
                    }
                }
			}

			SimDeinitialize(hSim);   
		
			// Only the first Pos bytes hold kept characters; the rest of spnAscii is ignored.
			return System.Text.Encoding.ASCII.GetString(spnAscii, 0, Pos);
		}
	}
}
