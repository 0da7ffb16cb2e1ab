/*
 * Holds the program's native Win32 bindings for SetupAPI device enumeration, HID reports, raw
 * input, window messages, timing and INI reading, plus the entry point and small helpers. main
 * starts a WinForms MainForm with up to three command-line strings. The text helpers copy strings
 * to ANSI memory with Marshal and test or parse them with msvcrt functions. The file helpers form
 * a chain: Encrypt_file writes a DES-encrypted "<name>.enc", Encrypt_PswFile copies a .enc file to
 * .encp and appends a 512-byte random block carrying eight password bytes, and Decrypt_file
 * decrypts to a name chosen by Dec_fileName. AdvSleep reads p_CpuSpeed, which is held elsewhere in
 * the partial class.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;

using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

unsafe internal partial class Module1
{
        /// <summary>
        /// Reads one device property into PropertyBuffer; when the buffer is too small the call
        /// fails and reports the needed byte count through RequiredSize, so a caller can size the
        /// buffer first and then call again.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceRegistryProperty", CharSet = CharSet.Unicode)]
        public static extern int SetupDiGetDeviceRegistryPropertyUM(
                void* DeviceInfoSet,
                _SP_DEVINFO_DATA* DeviceInfoData,
                uint Property,
                uint* PropertyRegDataType,
                byte* PropertyBuffer,
                uint PropertyBufferSize,
                uint* RequiredSize
                );

        /// <summary>
        /// BufferLength is a byte count, not a character count; the HID BOOLEAN result arrives as a
        /// byte, nonzero on success.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_GetManufacturerString", CharSet = CharSet.Unicode)]
        public static extern byte HidD_GetManufacturerString(
                void* HidDeviceObject,
                void* Buffer,
                uint BufferLength
                );

        /// <summary>
        /// Returns the notification handle, or null when registration fails.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterDeviceNotification", CharSet = CharSet.Unicode)]
        public static extern void* RegisterDeviceNotificationUM(
                void* hRecipient,
                void* NotificationFilter,
                uint Flags
                );

        /// <summary>
        /// The first byte of ReportBuffer is the report ID, and the length is normally the feature
        /// report length reported by HidP_GetCaps.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_SetFeature", CharSet = CharSet.Unicode)]
        public static extern byte HidD_SetFeature(
                void* HidDeviceObject,
                void* ReportBuffer,
                uint ReportBufferLength
                );

        [DllImport("user32.dll", EntryPoint = "RegisterRawInputDevices", CharSet = CharSet.Unicode)]
        public static extern byte RegisterRawInputDevicesUM(
                tagRAWINPUTDEVICE* pRawInputDevices,
                uint uiNumDevices,
                uint cbSize
                );

        /// <summary>
        /// The preparsed data this fills in has to be released with HidD_FreePreparsedData once the
        /// caller has finished with it.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidD_GetPreparsedData", CharSet = CharSet.Unicode)]
        public static extern int HidD_GetPreparsedDataUM(
                void* HidDeviceObject,
                uint** PreparsedData
                );

        [DllImport("setupapi.dll", EntryPoint = "SetupDiDestroyDeviceInfoList", CharSet = CharSet.Unicode)]
        public static extern int SetupDiDestroyDeviceInfoListUM(
                void* DeviceInfoSet
                );

        [DllImport("user32.dll", EntryPoint = "GetRegisteredRawInputDevices", CharSet = CharSet.Unicode)]
        public static extern uint GetRegisteredRawInputDevicesUM(
                tagRAWINPUTDEVICE* pRawInputDevices,
                uint* puiNumDevices,
                uint cbSize
                );

        /// <summary>
        /// Callers step MemberIndex up from 0 until the call returns 0, which marks the end of the
        /// set.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDeviceInfo", CharSet = CharSet.Unicode)]
        public static extern int SetupDiEnumDeviceInfoUM(
                void* DeviceInfoSet,
                uint MemberIndex,
                _SP_DEVINFO_DATA* DeviceInfoData
                );

        /// <summary>
        /// Returns a device information set that must later be released with
        /// SetupDiDestroyDeviceInfoList.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetClassDevs", CharSet = CharSet.Unicode)]
        public static extern void* SetupDiGetClassDevsUM(
                _GUID* ClassGuid,
                char* Enumerator,
                HWND__* hwndParent,
                uint Flags
                );

        [DllImport("hid.dll", EntryPoint = "HidD_FreePreparsedData", CharSet = CharSet.Unicode)]
        public static extern byte HidD_FreePreparsedData(
                uint** PreparsedData
                );

        [DllImport("hid.dll", EntryPoint = "HidD_GetFeature", CharSet = CharSet.Unicode)]
        public static extern byte HidD_GetFeature(
                void* HidDeviceObject,
                void* ReportBuffer,
                uint ReportBufferLength
                );

        /// <summary>
        /// Passing a null pData returns the needed size through pcbSize, so the data is usually
        /// fetched in two calls; cbSizeHeader must be the size of RAWINPUTHEADER.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetRawInputData", CharSet = CharSet.Unicode)]
        public static extern uint GetRawInputDataUM(
                HRAWINPUT__* hRawInput,
                uint uiCommand,
                void* pData,
                uint* pcbSize,
                uint cbSizeHeader);

        /// <summary>
        /// Usually called twice: first with a null detail pointer and size 0 to learn RequiredSize,
        /// then with a buffer whose cbSize field is set.
        /// </summary>
        [DllImport("setupapi.dll", EntryPoint = "SetupDiGetDeviceInterfaceDetail", CharSet = CharSet.Unicode)]
        public static extern int SetupDiGetDeviceInterfaceDetailUM(
                void* DeviceInfoSet,
                _SP_DEVICE_INTERFACE_DATA* DeviceInterfaceData,
                _SP_DEVICE_INTERFACE_DETAIL_DATA_W* DeviceInterfaceDetailData,
                uint DeviceInterfaceDetailDataSize,
                uint* RequiredSize,
                _SP_DEVINFO_DATA* DeviceInfoData
                );

        [DllImport("setupapi.dll", EntryPoint = "SetupDiEnumDeviceInterfaces", CharSet = CharSet.Unicode)]
        public static extern int SetupDiEnumDeviceInterfacesUM(
                void* DeviceInfoSet,
                _SP_DEVINFO_DATA* DeviceInfoData,
                _GUID* InterfaceClassGuid,
                uint MemberIndex,
                _SP_DEVICE_INTERFACE_DATA* DeviceInterfaceData
                );

        /// <summary>
        /// Fills the capabilities structure, including report lengths, from data obtained through
        /// HidD_GetPreparsedData.
        /// </summary>
        [DllImport("hid.dll", EntryPoint = "HidP_GetCaps", CharSet = CharSet.Unicode)]
        public static extern int HidP_GetCapsUM(
                uint* PreparsedData,
                UsbHid.HIDP_CAPS* Capabilities
                );

        /// <summary>
        /// PostMessage queues the message and returns without waiting for it to be handled; nonzero
        /// means it was queued.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Unicode)]
        public static extern int MyPostMessage(
                HWND__* hWnd,
                uint Msg,
                uint wParam,
                int lParam
                );

        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Unicode)]
        public static extern HWND__* MyFindWindow(
                char* lpClassName,
                char* lpWindowName
                );

        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics", CharSet = CharSet.Unicode)]
        public static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// Elapsed seconds come from the difference of two counter readings divided by the value
        /// from QueryPerformanceFrequency.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceCounter", CharSet = CharSet.Unicode)]
        public static extern int MyQueryPerformanceCounter(
            _LARGE_INTEGER* lpPerformanceCount);

        [DllImport("Kernel32.dll", EntryPoint = "QueryPerformanceFrequency", CharSet = CharSet.Unicode)]
        public static extern int MyQueryPerformanceFrequency(
            _LARGE_INTEGER* lpFrequency);

        /// <summary>
        /// Copies the key's value, or lpDefault when the key is absent, into lpReturnedString;
        /// nSize counts characters, and the result is the number copied without the terminator.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode)]
        public static extern uint MyGetPrivateProfileString(
                char* lpAppName,
                char* lpKeyName,
                char* lpDefault,
                char* lpReturnedString,
                uint nSize,
                char* lpFileName);

        /// <summary>
        /// Delay in milliseconds; AdvSleep is the caller here.
        /// </summary>
        [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, SetLastError = true)]
		[System.Security.SuppressUnmanagedCodeSecurity]
		public  extern static void Sleep(uint p0);

        /// <summary>
        /// Takes a character code as an int; IsDigital and IsDouble pass it single ANSI bytes.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
		[System.Security.SuppressUnmanagedCodeSecurity]
		public  extern static int isdigit(int p0);

        /// <summary>
        /// Counts bytes up to the null terminator; HexStr2Int uses it to find where the digits end.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
		[System.Security.SuppressUnmanagedCodeSecurity]
		public  extern static uint strlen(sbyte* p0);

        /// <summary>
        /// Returns defaultValue instead of throwing for text that is not an integer or does not fit
        /// Int32, for example "12ab" or "99999999999".
        /// </summary>
        internal static int SafeParseInt(string str, int defaultValue)
        {
            try
            {
                // A null string gives 0 here rather than an exception, so it never reaches the
                // fallback.
                var value = Convert.ToInt32(str);
                return value;
            }
            catch (System.FormatException)
            {
                return defaultValue;
            }
            catch (OverflowException)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// WinForms needs a single-threaded apartment. Arguments fill MainForm's three strings in
        /// order and missing ones become ""; with more than three arguments, all three are passed
        /// as "".
        /// </summary>
        [System.STAThread]
        internal static int main(string[] args)
        {
			// Enabling Windows XP visual effects before any controls are created
			Application.EnableVisualStyles();
			// This has to run before any window is created, otherwise it throws
			// InvalidOperationException.
			Application.SetCompatibleTextRenderingDefault(false);

			// Run the main form with the command line arguments.
			if (args.Length==3)  
				Application.Run(new BriteFen.MainForm(args[0], args[1], args[2]));
			else if (args.Length==2)   
				Application.Run(new BriteFen.MainForm(args[0], args[1],""));
			else if (args.Length==1)   
				Application.Run(new BriteFen.MainForm(args[0],"",""));
			else 
				Application.Run(new BriteFen.MainForm("","",""));

            // Reached only after the main form closes, because Application.Run blocks until then.
            return 0;
        }

		// The system sleep.
		internal static void AdvSleep(uint time, int AddMore)
		{
			// AddMore below 1 sleeps exactly time milliseconds, so AdvSleep(1000, 0) waits one
			// second.
			if (AddMore<1) 
				Sleep(time);
			else
			{
				// Otherwise the delay is scaled by p_CpuSpeed and AddMore and truncated to uint,
				// so AddMore 2 doubles the scaled wait.
				uint newTime =(uint)(p_CpuSpeed * time * AddMore);
				Sleep(newTime);
			}
		}

		// Convert one Hex digit to digital value. Returns 255 if error.
		internal static UInt32 Hex2Int(sbyte val)
		{
			UInt32 result;

			// Compares raw ASCII codes: '7' (55) gives 7, 'c' (99) gives 12, 'C' (67) gives 12.
			if (val>=48  && val<=57)		// '0' to '9'
			{
				result = (UInt32)(val - 48);
			}
			else if (val>=97  && val<=102)		// 'a' to 'f'
			{
				result = (UInt32)(val - 97 + 10);
			}
			else if (val>=65  && val<=70)		// 'A' to 'F'
			{
				result = (UInt32)(val - 65 + 10);
			}
			else
			{
				// 255 lies outside the 0 to 15 digit range, so callers can test for it.
				result = 255;	// Error
			}

			return result;
		}
	
		// Convert a Hex string to its value. Returns 0xFFFFFFFF if error.
		unsafe internal static uint HexStr2Int(sbyte* val)
		{
			int i;
			uint mult;
			uint value;
			uint j;
			// strlen stops at the null terminator, so the digit count comes from the ANSI buffer
			// rather than from a managed length.
			int str_len = (int)strlen(val);

			value = 0;
			mult  = 1;
			i = 0;
		

			// Walks from the rightmost digit, multiplying the place value by 16 each step: "1F"
			// gives 15*1 + 1*16 = 31. An empty string gives 0.
			while (i<str_len)
			{
				if (i>0) 
					mult = mult * 16;
				else
					mult = 1;

				j = Hex2Int(val[str_len - i - 1]);
				if(j == 255)
				{
					// A single invalid character aborts the whole parse with 0xFFFFFFFF, the same
					// value a valid "FFFFFFFF" produces.
					return uint.MaxValue;
				}

				value += (mult * j);
				i++;
			}

			return value;
		}

		// Make sure the first two value is "0x"
		unsafe internal static uint HexStr0x2Int(string Value)
		{  
			sbyte* strValue;
			uint value;
			int index;
			IntPtr ptrValue;

			// Any 'x' anywhere in the text causes the first two characters to be dropped, so
			// "0x1F" is parsed as "1F" and gives 31, while "1F" gives 31 directly.
			index = Value.IndexOf('x');
			if (index >= 0) 
			{
				ptrValue = Marshal.StringToHGlobalAnsi(Value.Substring(2));
				strValue= (sbyte*) ptrValue.ToPointer();
			}
			else
			{
				ptrValue = Marshal.StringToHGlobalAnsi(Value);
				strValue= (sbyte*) ptrValue.ToPointer();
			}

			value = HexStr2Int( strValue );

			// Frees the ANSI copy made above; casting the pointer back to IntPtr gives the same
			// address that StringToHGlobalAnsi returned.
			Marshal.FreeHGlobal((IntPtr) strValue);
						
			return value;
		}

		internal static String GetCurrentPath()
		{
			string path ;
			// The folder of the running assembly, without a trailing separator.
			path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			return path;
		}

		// Return the local use file.
		internal static String GetLocalFile(string source)
		{
			string local = null;
			int index;
			int length;
			 
			// Only backslashes count as separators: "C:\dir\ a.txt " gives "a.txt" after trimming.
			index = source.LastIndexOf('\\'); 
			length = source.Length;		
			if (index<0) 
			{
				// With no backslash, the name comes back as it was given, untrimmed.
				return source;
			}
			else
			{
				local = source.Substring(index+1, length-index-1).Trim();
				return local;
			}
		}

		// if the path is not contains in the name, appends it before return. 
		internal static String AppendCurrentPath(string source)
		{
			string LocalSource = null; 

			// Any backslash means the name already carries a path; "cfg.ini" becomes the
			// executable's folder plus "\cfg.ini".
			if (source.IndexOf('\\') >=0)
				LocalSource = source;	
			else 
				LocalSource = GetCurrentPath() + System.IO.Path.DirectorySeparatorChar + source;	

			return  LocalSource;
		}

		// Check if the input is digital number.
		unsafe internal static bool IsDigital(string Input)
		{
			IntPtr InputPtr;
			sbyte* InputAnsi;
			bool result;

			// An ANSI copy lets msvcrt isdigit see one byte per character.
			InputPtr = Marshal.StringToHGlobalAnsi(Input);
			InputAnsi= (sbyte*) InputPtr.ToPointer();

			// An empty string never enters the loop and returns true.
			int len = Input.Length;
			for (int i=0;i<len;i++)
			{
				if (isdigit(InputAnsi[i])==0)
				{
					// The ANSI copy is freed on both the early false exit and the normal exit.
					Marshal.FreeHGlobal((IntPtr) InputAnsi);
					return false;
				}
			}

			Marshal.FreeHGlobal((IntPtr) InputAnsi);
		
			result = true;
			return result;
		}

		// Check if the input is double.
		unsafe internal static bool IsDouble(string Input)
		{
			IntPtr InputPtr;
			sbyte* InputAnsi;
			bool result;

			InputPtr = Marshal.StringToHGlobalAnsi(Input);
			InputAnsi= (sbyte*) InputPtr.ToPointer();

			int len = Input.Length;
			for (int i=0;i<len;i++)
			{
				if (isdigit(InputAnsi[i])==0)
				{
					// A '.' is accepted anywhere and any number of times, but '-' only as the
					// first character: "-3.5" and "1.2.3" pass, while "3-5" fails.
					if ((InputAnsi[i]=='.') || (i==0 && InputAnsi[i]=='-'))
						continue;
					Marshal.FreeHGlobal((IntPtr) InputAnsi);
					return false;
				}
			}

			Marshal.FreeHGlobal((IntPtr) InputAnsi);
		
			result = true;
			return result;
		}

		// Converts C++ string to C# string.
		unsafe internal static string cppStr2NetStr(sbyte* s)
		{
			string ret;
			// new string(sbyte*) reads up to the null terminator and decodes the bytes with the
			// system's default ANSI code page.
			ret = new string(s);
			return ret;
		}

		// Encrypt the file into "<FileName>.enc".
		// return: true: Successful. false: fail.
		internal static bool Encrypt_file(string FileName)
		{ 
			// Create a byte key and initial vectors.
			byte[] bKey = new Byte[]{0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
			// The same key and IV bytes appear in Decrypt_file; both must match for a round trip.
			byte[] bVectors = new Byte[]{0X00, 0X01, 0X02, 0X03, 0X04, 0X05, 0X06, 0X07, 0X08, 0X09};
			string destFile ;

			destFile = FileName + ".enc";

			//Declare the file stream objects to read (source file) and write (destination file).
			System.IO.FileStream fsCryptoOut = null;

			//Declare the CryptoStream object and the symmetric algorithim object.
			System.Security.Cryptography.CryptoStream csCryptoOut = null;
			System.Security.Cryptography.DES sEncrypt;

			// A missing source returns false before any output file is created.
			if(File.Exists(FileName) == false)
				return false;

			// Try to create the needed encryption objects.
			try
			{
				// Create the filestream objects for the source and encrypted files.
				try
				{
					// FileMode.Create replaces an existing "<name>.enc".
					fsCryptoOut = new System.IO.FileStream(destFile, System.IO.FileMode.Create, System.IO.FileAccess.Write);
				}
				catch(Exception e)
				{
					throw new Exception ("Failed to create/open filestream with error: " + e.Message);
				}

				// Create the symmetric crypto engine and the encrypted data stream.
				try
				{
					sEncrypt = new System.Security.Cryptography.DESCryptoServiceProvider();
					// Bytes written to the CryptoStream are encrypted and passed on to
					// fsCryptoOut.
					csCryptoOut= new System.Security.Cryptography.CryptoStream(
						fsCryptoOut,
						sEncrypt.CreateEncryptor(bKey, bVectors),
						System.Security.Cryptography.CryptoStreamMode.Write);
				}
				catch(Exception e)
				{
					fsCryptoOut.Close();
					throw new Exception ("Failed to create DES Symmetric CryptoStream with error: " + e.Message);
				}

				// If the source cannot be opened, the exception goes straight to the outer catch,
				// which prints it and returns false.
				System.IO.FileStream fsInput = new System.IO.FileStream(FileName,
							   System.IO.FileMode.Open);

				BinaryReader br = new BinaryReader(fsInput);
				byte[] reads = new byte[1];
				int rdlen = 0;

				// Read data from the source file and write it encrypted.
				do 
				{
					try 
					{
						// Reads one byte at a time; the loop ends when Read returns 0 at end of
						// file.
						rdlen = br.Read(reads, 0, reads.Length);
						if (rdlen > 0)
						{
							csCryptoOut.Write(reads, 0, reads.Length);
						}
					}
					catch (System.IO.EndOfStreamException)
					{
					}
					catch (Exception e)
					{
						br.Close();
						throw new Exception ("Write failed with error: " + e.Message);
					}
				} while (rdlen!=0);

				br.Close();
				fsInput.Close();
			}
			catch(Exception e)
			{
				// All setup and copy errors end here as a console message and a false result; the
				// caller never sees the exception.
				Console.WriteLine(e.Message);
				if (fsCryptoOut != null)
					fsCryptoOut.Close();
				return false;
			}
			
			// Close the FileStream.
			csCryptoOut.Close();

			// Closing csCryptoOut just before this writes the final padded block and closes
			// fsCryptoOut; skipping that would leave the .enc file without its last block.
			return true;
		}

		/// <summary>
		/// Chooses the decryption output name: "a.clth.enc" gives "a.clth", "a.cts.enc" gives
		/// "a.cts", "a.encp" and "a.enc" give "a.clth", and "a.txt" gives "".
		/// </summary>
		internal static string Dec_fileName(string FileName)
		{
			string destFile = null;
			int encIndex;
			int ctsIndex;
			int clthIndex;
			int encpIndex;
			string destFile2 = null;

			// LastIndexOf(".enc") also matches the start of ".encp", so for "a.encp" encIndex and
			// encpIndex are both 1.
			ctsIndex = FileName.LastIndexOf(".cts");
			encIndex = FileName.LastIndexOf(".enc");
			clthIndex = FileName.LastIndexOf(".clth");
			encpIndex = FileName.LastIndexOf(".encp");
			// Only positions above 0 count, so a name that begins with the extension is not
			// treated as having it.
			if (clthIndex > 0)
			{
				if ((encpIndex > 0 && clthIndex < encpIndex)
					|| (encIndex > 0 && clthIndex < encIndex)
					|| (ctsIndex > 0 && clthIndex < ctsIndex)
					|| (encIndex < 0 && ctsIndex < 0))
				{
					// Cuts after the ".clth" extension, keeping it, when that extension comes
					// before an encryption suffix.
					destFile2 = FileName.Substring(0, clthIndex + 5);
					destFile = destFile2;
					return destFile;
				}
			}
			if (ctsIndex > 0)
			{
				if (encIndex > 0 && ctsIndex < encIndex || encIndex < 0)
				{
					if (encpIndex > 0 && ctsIndex < encpIndex || encpIndex < 0)
					{
						// Keeps ".cts" when no later ".enc" or ".encp" follows it.
						destFile2 = FileName.Substring(0, ctsIndex + 4);
						destFile = destFile2;
						return destFile;
					}
				}
			}
			// An encryption suffix and everything after it is replaced by ".clth".
			if (encpIndex > 0)
			{
				destFile2 = FileName.Substring(0, encpIndex);
				destFile = destFile2 + ".clth";
			}
			else if (encIndex > 0)
			{
				destFile2 = FileName.Substring(0, encIndex);
				destFile = destFile2 + ".clth";
			}
			else
				destFile = "";
			// "" when none of the known extensions appear.
			return destFile;
		}

		// Input the encrypted file.
		// Return: true: Successful. false: fail.
		internal static bool Decrypt_file(string FileName)
		{ 
			// Create a byte key and initial vectors.
			byte[] bKey = new Byte[]{0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
			byte[] bVectors = new Byte[]{0X00, 0X01, 0X02, 0X03, 0X04, 0X05, 0X06, 0X07, 0X08, 0X09};
			string sourceFile;
			string destFile ;

			sourceFile = FileName;
			// The output name comes from Dec_fileName, and the input file is left in place.
			destFile = Dec_fileName(FileName);

			//Declare the file stream objects to read (source file) and write (destination file).
			System.IO.FileStream fsCryptoIn = null;
			
			//Declare the CryptoStream object and the symmetric algorithim object.
			System.Security.Cryptography.CryptoStream csCryptoIn = null;
			System.Security.Cryptography.DES sDecrypt = null;

			// A missing source returns false before anything is opened.
			if(File.Exists(FileName) == false)
				return false;

			// Try to create the needed decryption objects.
			try
			{
				// Create the filestream objects for the source and encrypted files.
				try
				{
					fsCryptoIn = new System.IO.FileStream(sourceFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				}
				catch(Exception e)
				{
					throw new Exception ("Failed to create/open filestream with error: " + e.Message);
				}

				// Create the symmetric crypto engine and the decrypted data stream.
				try
				{
					sDecrypt = new System.Security.Cryptography.DESCryptoServiceProvider();
					csCryptoIn= new System.Security.Cryptography.CryptoStream(
						fsCryptoIn,
						sDecrypt.CreateDecryptor(bKey, bVectors),
						System.Security.Cryptography.CryptoStreamMode.Read);
				}
				catch(Exception e)
				{
					fsCryptoIn.Close();
					throw new Exception ("Failed to create DES Symmetric CryptoStream with error: " + e.Message);
				}

				// An empty destination name from Dec_fileName makes this constructor throw, so the
				// call ends in the outer catch and returns false; FileMode.Create overwrites an
				// existing output.
				System.IO.FileStream fsOutput = new System.IO.FileStream(destFile, System.IO.FileMode.Create);
				BinaryWriter bw = new BinaryWriter(fsOutput);

				// Decrypted and write data to destination.
				byte[] writes = new byte[1];
				int wrlen;
				do 
				{
					try 
					{
						// The CryptoStream decrypts as it reads and returns 0 at the end; corrupt
						// data or a wrong key makes it throw, and that error is rewrapped below.
						wrlen = csCryptoIn.Read(writes, 0, writes.Length);
						if (wrlen > 0)
						{
							bw.Write(writes, 0, writes.Length);
						}
					}
					catch (Exception e)
					{
						bw.Close();
						throw new Exception ("Read failed with error: " + e.Message);
					}
				} while (wrlen!=0);

				// Close bot file streams.
				bw.Close();
				fsOutput.Close();
			}
			catch(Exception e)
			{
				// Errors are printed to the console and turn into false rather than reaching the
				// caller.
				Console.WriteLine(e.Message);
				if (fsCryptoIn != null)
					fsCryptoIn.Close();
				return false;
			}
			
			// Close the FileStream.
			csCryptoIn.Close();

			return true;
		}

		//Input the password encrypted file.
		// Return: true: Successful. false: fail.
		internal unsafe static bool Encrypt_PswFile(string FileName, byte* PswValue)
		{
			// PswValue must point to at least 8 readable bytes; exactly 8 are read.
			int rdlen = 0, i;
			byte [] randomvalue;
			uint [] randomvalue32;
			System.Security.Cryptography.RNGCryptoServiceProvider r;
			string inputFile, outFile;

			// Test if the file exists.
			if (File.Exists(FileName) == false)
				return false;
			
			inputFile = FileName;

			// Test it alreay encrypted.
			i = inputFile.LastIndexOf(".encp");
			// A name already containing ".encp" is refused so it is not wrapped twice.
			if (i > 0) 
				return false;

			// Test if it is 'Enc' file
			i = inputFile.LastIndexOf(".enc");
			if (i < 0) 
				return false;

			// Create output file name.
			outFile = inputFile.Substring(0, i+4);
			// Keeps the name up to and including ".enc" and adds "p": "data.enc" becomes
			// "data.encp".
			outFile = outFile + "p";
	
			// Random generate the content.
			r = new System.Security.Cryptography.RNGCryptoServiceProvider();
			randomvalue = new byte [512];
			r.GetBytes(randomvalue);
			// The offset is a random byte from 0 to 255, and the password bytes go to every second
			// slot from it: an offset of 10 uses slots 10, 12 and so on up to 24. The highest slot
			// is 269, so the writes stay inside the 512 bytes.
			i = randomvalue[456];
			for (int j=0; j<8; j++)
				randomvalue[i+j*2] = * (PswValue + j);
						
			randomvalue32 = new uint[128];
			for ( i=0; i<128; i++)
			{
				// Packs each group of 4 bytes big-endian, XORs it with the fixed constant, and
				// unpacks it in place; this covers all 512 bytes, including the offset byte and
				// the password bytes.
				randomvalue32[i] = (uint)(randomvalue[i*4]<<24) + (uint)(randomvalue[i*4+1]<<16) + (uint)(randomvalue[i*4+2]<<8) + randomvalue[i*4+3];
				randomvalue32[i] = randomvalue32[i] ^ 0xA5DC1B8E;
				
				randomvalue[i*4] = (byte)((randomvalue32[i]>>24)& 0x000000ff);
				randomvalue[i*4+1] = (byte)((randomvalue32[i]>>16)& 0x000000ff);
				randomvalue[i*4+2] = (byte)((randomvalue32[i]>>8)& 0x000000ff);
				randomvalue[i*4+3] = (byte)((randomvalue32[i])& 0x000000ff);
			}


			// The first data is Enc file. 
			FileStream fsIn;
			try
			{
				// Unlike Encrypt_file, open failures here are thrown on to the caller instead of
				// turning into false.
				fsIn = new System.IO.FileStream(FileName, FileMode.Open, FileAccess.Read);
			}
			catch(Exception e)
			{
				throw new Exception ("Failed to open filestream with error: " + e.Message);
			}
			
			System.IO.FileInfo fInfo = new System.IO.FileInfo (FileName);

		    // Create the output file.
			FileStream fsOut;
			try
			{
				// FileMode.Create replaces an existing .encp file.
				fsOut = new System.IO.FileStream(outFile, FileMode.Create, FileAccess.Write);
			}
			catch(Exception e)
			{
				fsIn.Close();
				throw new Exception ("Failed to create/open filestream with error: " + e.Message);
			}

			BinaryWriter bw = new BinaryWriter(fsOut);
			BinaryReader br = new BinaryReader(fsIn);
			byte[] ba = new byte [1];
			do 
			{
				try 
				{
					// Copies the .enc content unchanged, one byte at a time, until Read returns 0.
					rdlen = br.Read(ba, 0, ba.Length);
					if (rdlen > 0)
					{
						bw.Write(ba);
					}
				}
				catch (System.IO.EndOfStreamException)
				{
				}
				catch (Exception e)
				{
					br.Close();
					bw.Close();
					throw new Exception ("Write failed with error: " + e.Message);
				}
			} while (rdlen!=0);
			
			br.Close();
			fsIn.Close();

			// Random Value 512 byte
			for (i=0;i<512; i++)
			{
				// The 512-byte block is appended after the copied content, so the output is always
				// exactly 512 bytes longer than the input.
				bw.Write(randomvalue[i]);
			}
			bw.Close();
			fsOut.Close();
			
			// AddMore is 0, so this is a plain one-second pause before the result is returned.
			AdvSleep(1000, 0);
			return true;
		}
}
