/*
 * Drives a touch controller over USB HID. The constructor creates two HID transports plus the
 * Parameters and Flash objects. readFeatureReport then fills the device identifiers and the
 * touch-report layout (touches per report, bytes per touch, maximum touches), and
 * ControllerGetTouches uses that layout to parse input reports into a TouchesContainer.
 * Debug-interface and flash commands go through the touch and custom transports. Random-access
 * parameter writes use a third transport that openRandomAccessParameters creates on demand, so it
 * must run before writeRandomAccessParameter, which calls into m_HidParams directly. Dispose
 * releases the transports and the parameter and flash objects, and drops the image and sample
 * buffers.
 */
using parameters;
using UsbHid;
using flash;
using BriteFen;
using System;
using System.Globalization;
using System.Text;
using Microsoft.VisualC;
using System.Threading;

namespace ct_device
{
	public partial class SelsatiaDevice : IDisposable
	{
		// device config
		private UInt16 m_currentImgSrc;
		private String m_ControllerType;
		private String m_FWVersion;
		private UInt16 m_SVNRevision;
		private String m_FW_MoreInfo;
		/// <summary>
		/// Highest touch number accepted in the generic input layout; it also bounds how many touch
		/// slots are cleared before a report is parsed.
		/// </summary>
		private Byte m_nTouchesMax;
		private Byte[] m_hwSignature;
		private UInt32 m_serialNo;
		private UInt32 m_hardwareId;
		private UInt32 m_firmwareId;
		/// <summary>
		/// Number of 5-byte (or m_NBytesTouch-byte) touch slots in a generic input report; set from
		/// the 0x04 or 0xF2 feature report by readFeatureReport.
		/// </summary>
		private UInt32 m_NTouchPerReport;
		/// <summary>
		/// Bytes per touch slot; stays 5 unless the 0xF2 feature report supplies another value, and
		/// together with m_NTouchPerReport locates the data word in the generic layout.
		/// </summary>
		private Byte m_NBytesTouch;
		private Byte[] m_inBuffer;

		// FRAME
		private UInt16 m_FrameWidth;
		private UInt16 m_FrameHeight;
		/// <summary>
		/// Both ControllerGetImg overloads copy m_Image.Length elements out of this array, so a
		/// caller's array must be at least that long.
		/// </summary>
		private UInt16[] m_Image;

		// DEBUG INTERFACE
		private UInt16 m_chA_X;
		private UInt16 m_chA_Y;
		private UInt16 m_chB_X;
		private UInt16 m_chB_Y;
		private UInt16 m_chC_X;
		private UInt16 m_chC_Y;
		private UInt16 m_chD_X;
		private UInt16 m_chD_Y;
		private Boolean m_chA_en;
		private Boolean m_chB_en;
		private Boolean m_chC_en;
		private Boolean m_chD_en;
		private UInt16 m_Scope1stSampleIdx;
		private UInt16 m_ScopeSampleNb;
		/// <summary>
		/// Four 64-sample channel buffers, allocated in the constructor and exposed read-only
		/// through the ChX_Samples properties.
		/// </summary>
		private UInt16[] m_ChA_Samples;
		private UInt16[] m_ChB_Samples;
		private UInt16[] m_ChC_Samples;
		private UInt16[] m_ChD_Samples;

		// Random Access Parameters IO
		private RandomAccessParameter[] m_RandomAccessParameters;

		/// <summary>
		/// Guards the debug start/stop methods so each sends its command only on a real state
		/// change.
		/// </summary>
		private Boolean m_DebugInterfaceOpen;
		private Boolean m_DeviceBootReady;
		private int m_RebootDevice;


		// USB COMMUNICATION ///

		// hid transport on debug interface
		public UsbHid.usbHidCommunication m_HidTouch;
		// hid transport on parameters interface
		public UsbHid.usbHidCommunication m_HidCustom;
		// hid transport for random access parameters
		public UsbHid.usbHidCommunication m_HidParams;

		/// FLASH ///

		// store the configuration pages wich will be transfered to Flash
		public flash.Flash m_Flash;

		// store the configuration pages wich came from Flash
		public Parameters m_Parameters;

		/// FULL SCREEN DISPLAY ///

		// Link to FullScreen window (form) for ADC observation
		public FullScreen m_FullScreen;

		public Byte[] m_DefinedPSW;

		#region "Destructor"
		/// DESTRUCTOR ///
		private void ReleaseResources()
		{
			// Called only through Dispose(true): disposes the HID transports, the parameter store
			// and the flash pages, then drops the buffer and parameter array references.
			Module1.ConsoleShow("SelsatiaDevice::~SelsatiaDevice()");

            if (m_HidTouch != null)
			{
				IDisposable hidTouch = m_HidTouch;
				if (hidTouch != null)
				{
					hidTouch.Dispose();
				}
			}
            if (m_HidCustom != null)
			{
				IDisposable hidCustom = m_HidCustom;
				if (hidCustom != null)
				{
					hidCustom.Dispose();
				}
			}
            if (m_Parameters != null)
			{
				IDisposable parameters = m_Parameters;
				if (parameters != null)
				{
					parameters.Dispose();
				}
			}
            if (m_HidParams != null)
				m_HidParams.Dispose();
            if (m_Flash != null)
			{
				IDisposable flashPages = m_Flash;
				if (flashPages != null)
				{
					flashPages.Dispose();
				}
			}
			// Clearing these references leaves the disposed object holding no buffers.
			if (m_inBuffer != null)
				(m_inBuffer) = null;
			if (m_Image != null)
				(m_Image) = null;
			if (m_ChA_Samples != null)
				(m_ChA_Samples) = null;
			if (m_ChB_Samples != null)
				(m_ChB_Samples) = null;
			if (m_ChC_Samples != null)
				(m_ChC_Samples) = null;
			if (m_ChD_Samples != null)
				(m_ChD_Samples) = null;
			if (m_RandomAccessParameters != null && m_RandomAccessParameters.Length > 0)
			{
				m_RandomAccessParameters = null;
			}
		}
		#endregion
		#region "Constructor"
		/// CONSTRUCTOR ///
		public SelsatiaDevice()
		{
			// Sets defaults that readFeatureReport later overwrites; m_HidParams is deliberately
			// left null here.
			Module1.ConsoleShow("SelsatiaDevice::SelsatiaDevice()");

			m_currentImgSrc = 0;

			m_hwSignature = new Byte[256];
			m_FW_MoreInfo = "No more info about firmware";

			// Ten touches per report until the device reports its own layout.
			m_nTouchesMax = 10;
			m_NTouchPerReport = 10;

			// Two transports are built now with different constructor arguments; their device
			// attachment is not done in this class.
			m_HidTouch = new usbHidCommunication(0, 2, 8, 65, 0);
			m_HidCustom = new usbHidCommunication(1, 2, 1531, 65, 0);

			m_Parameters = new Parameters();
			m_Flash = new flash.Flash();

			m_DebugInterfaceOpen = false;

			// The channel settings are written through the public properties, so they match what
			// the debug UI reads back.
			chA_X = 0;
			chA_Y = 0;
			chA_en = false;
			m_ChA_Samples = new UInt16[64];

			chB_X = 0;
			chB_Y = 0;
			chB_en = false;
			m_ChB_Samples = new UInt16[64];

			chC_X = 0;
			chC_Y = 0;
			chC_en = false;
			m_ChC_Samples = new UInt16[64];

			chD_X = 0;
			chD_Y = 0;
			chD_en = false;
			m_ChD_Samples = new UInt16[64];
		}
		#endregion
		#region "Other functions"
		/// PRIVATE METHODS ///

		protected virtual void Dispose(bool disposing)
		{
			// With disposing false nothing is released here.
			if (disposing)
			{
				// Free managed and unmanaged resources. Therefore, call Dispose
				// on managed members of this class that support IDisposable.
				ReleaseResources();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Dispose has already released everything, so finalization is skipped.
			GC.SuppressFinalize(this);
		}
		#endregion
		#region "Public methods"
		// HID OUTPUT REPORTS (SET REPORTS)

		/// hid Usage Id 0xF9 (Firmware Update Control)
		public int PFlashOperation(flash.SetupConfigOpCode p_Operation)
		{
			// The flash object needs both transports, so they are passed on each call rather than
			// stored there.
			return m_Flash.PFlashOperation(p_Operation, m_HidCustom, m_HidTouch);
		}

		/// HID Usage Id 0x05 ControllerSendCommand parameter (DSP) DSP_DBG_CONTROL with value = 1
		public void ControllerStartDebugInterface()
		{
			Module1.ConsoleShow("SelsatiaDevice::ControllerStartDebugInterface()");

			// The flag is set before the command is sent, so a second call while open sends
			// nothing.
			if (m_DebugInterfaceOpen == false)
			{
				m_DebugInterfaceOpen = true;

				// CT protocol
				ControllerSendCommand(m_HidTouch, DSP_CMD.DG_DSP_CTL_CMD, (UInt16)DSP_DBG_CONTROL.DSP_DBG_CONTROL_DBGINTERFACE_ON);

				// Waits 100 ms after the command before returning to the caller.
				System.Threading.Thread.Sleep(100);
			}
		}

		/// HID Usage Id 0x05 ControllerSendCommand parameter (DSP) DSP_DBG_CONTROL with value = 0
		public void ControllerStopDebugInterface()
		{
			Module1.ConsoleShow("SelsatiaDevice::ControllerStopDebugInterface()");

			if (m_DebugInterfaceOpen == true)
			{
				m_DebugInterfaceOpen = false;

				ControllerSendCommand(m_HidTouch, DSP_CMD.DG_DSP_CTL_CMD, (UInt16)DSP_DBG_CONTROL.DSP_DBG_CONTROL_DBGINTERFACE_OFF);

				System.Threading.Thread.Sleep(100);
			}
		}

		public unsafe void initCmdStruct(DspCmdStruct* s)
		{
			// The upper 16 bits of firmwareId pick the marker; firmwareId stays 0 until
			// readFeatureReport fills it, so before that the marker is 4.
			if ((m_firmwareId >> 16) >= 4884)
			{
				s->marker = 0xF1;
			}
			else
			{
				s->marker = 4;
			}

			// seq becomes 255, param 255 and both arg bytes -1 (0xFF as sbyte).
			s->seq = unchecked((short)(0x00FF));
			s->param = unchecked((Byte)(0x00FF));

			for (int i = 0; i < 2; i++)
			{
				s->arg[i] = unchecked((sbyte)(0x00FF));
			}
		}
		/// input Report ID 0x01
		// as per the report descriptor
		// up to 10 touches produced
		public unsafe bool ControllerGetTouches(TouchesContainer p_Touches)
		{
			// The input buffer length selects one of three report layouts: 62 bytes, 82 bytes, or
			// a generic layout driven by the values readFeatureReport stored. Every failure path
			// frees the unmanaged block before returning false.
			UInt16 ul = 0;
			Byte* pInputReport;
			UInt16 intI;
			UInt32 nTouches = 0;

            // 62-byte layout: one report id byte, then ten 6-byte slots (id, finger id, x
            // low/high, y low/high) ending at offset 60, and the valid-touch count at offset 61.
            if (m_HidTouch.getInBufLen() == 62)
			{
				//62 bytes InputReport

				// moving it to the heap and FIXING for the GC	
				pInputReport = (Byte*)Module1.AllocateBlock(62);

				if (!m_HidTouch.isActive(true))
				{
					Module1.FreeMemoryBlock((void*)pInputReport);
					return false;
				}

				if (!m_HidTouch.read_bytes(pInputReport, 62))
				{
					Module1.FreeMemoryBlock((void*)pInputReport);
					return false;
				}

				// The leading report id and each slot's id byte are read only to advance the
				// cursor.
				UInt32 TouchReportId1 = pInputReport[ul];
				ul++;

				for (intI = 0; intI < 10; intI++)
				{
					UInt32 TouchReportId2 = pInputReport[ul];
					ul++;

					p_Touches.touches[intI].finger_id = (Byte)(pInputReport[ul]);
					ul++;

					UInt16 x_i = pInputReport[ul];
					ul++;
					x_i += (UInt16)(pInputReport[ul] << 8);
					ul++;

					UInt16 y_i = pInputReport[ul];
					ul++;
					y_i += (UInt16)(pInputReport[ul] << 8);
					ul++;

					// Coordinates are normalised to 0..1 by dividing the 16-bit value by 32767, so
					// x = 16384 gives about 0.50002.
					p_Touches.touches[intI].position.x = (float)(x_i) / 32767;
					p_Touches.touches[intI].position.y = (float)(y_i) / 32767;
					p_Touches.touches[intI].echoID = 0x00FF;
				}

				// The device's count is stored as-is; slots beyond it still hold whatever was
				// parsed.
				byte nValidTouches = pInputReport[ul];
				p_Touches.nTotal = nValidTouches;
				ul++;
			}
			else if (m_HidTouch.getInBufLen() == 82)
			{
				//82 bytes InputReport

				// moving it to the heap and FIXING for the GC	
				pInputReport = (Byte*)Module1.AllocateBlock(82);

				if (!m_HidTouch.read_bytes(pInputReport, 82))
				{
					Module1.FreeMemoryBlock((void*)pInputReport);
					return false;
				}

				// 82-byte layout: the same fields as the 62-byte layout plus a signed 16-bit data
				// word per slot, making 8-byte slots (1 + 80) with the count at offset 81.
				UInt32 TouchReportId1 = pInputReport[ul];
				ul++;

				for (intI = 0; intI < 10; intI++)
				{
					UInt32 TouchReportId2 = pInputReport[ul];
					ul++;

					p_Touches.touches[intI].finger_id = (Byte)pInputReport[ul];
					ul++;

					UInt16 x_i = pInputReport[ul];
					ul++;
					x_i += (UInt16)(pInputReport[ul] << 8);
					ul++;

					UInt16 y_i = pInputReport[ul];
					ul++;
					y_i += (UInt16)(pInputReport[ul] << 8);
					ul++;

					p_Touches.touches[intI].position.x = (float)x_i / 32767;
					p_Touches.touches[intI].position.y = (float)y_i / 32767;
					p_Touches.touches[intI].echoID = 0x00FF;

					// The data word is little-endian; bytes 0x34, 0xFF give (short)0xFF34 = -204.
					p_Touches.touches[intI].data = (short)(pInputReport[ul] | (pInputReport[ul + 1]<<8));
					ul += 2;

				}

				byte nValidTouches = pInputReport[ul];
				p_Touches.nTotal = nValidTouches;
				ul++;

			}
			else if (m_HidTouch.getInBufLen() == 0)
			{
				// An empty input buffer length means no report is available, so nothing is
				// allocated.
				return false;
			}
			else
			{
				// moving it to the heap and FIXING for the GC	
				pInputReport = (Byte*)Module1.AllocateBlock((uint)m_HidTouch.getInBufLen());

                // Generic layout: the touch slots are zeroed first, because only slots named in
                // the report are filled.
                Byte[] inBuffer = new Byte[m_HidTouch.getInBufLen()];

				/* 		initialize stuff		*/

				for (ul=0;ul<m_nTouchesMax;ul++)
				{
					p_Touches.touches[ul].finger_id = 0;
					p_Touches.touches[ul].position.x = 0;
					p_Touches.touches[ul].position.y = 0;
					p_Touches.touches[ul].echoID = 0;
					p_Touches.touches[ul].data = 0;
					p_Touches.touches[ul].tipSwitch = 0;
				}

				ul=0;

				if (!m_HidTouch.read_bytes(pInputReport, (UInt16)m_HidTouch.getInBufLen()))
				{
					Module1.FreeMemoryBlock((void*)pInputReport);
					return false;
				}

				//---inBuffer 
				for (int j=0;j<inBuffer.Length;j++)
				{
					// The copy keeps only bits 3-7 of the bytes at offsets 1, 6, 11 and so on (the
					// first byte of each 5-byte slot after the report id), which is the touch
					// number.
					if (j%5==1)
					{
						Byte x = (Byte)(pInputReport[j]);
						inBuffer[j] = (Byte)(((x)>>3) & 0x1f);
					
					}
					else
					{
						inBuffer[j] = (Byte)(pInputReport[j]);
					}
				}

				// Only report id 0x01 is parsed; any other id frees the block and fails.
				UInt32 TouchReportId1 = (UInt32)pInputReport[ul];
				ul++;

				if (TouchReportId1 == 0x01)
				{
					for (intI = 0; intI < NTouchPerReport; intI++)
					{
						UInt32 TouchReportId2 = (UInt32)(pInputReport[ul]);
						ul++;

						// The slot's first byte carries the touch number in bits 3-7 and the tip
						// switch in bit 0; for example 0x09 gives touch 1 with tip down, stored at
						// index 0.
						Byte t_touchNR = (Byte)((TouchReportId2 >> 3) & 0x1f);
						if (t_touchNR > nTouchesMax)
						{
							Module1.FreeMemoryBlock((void*)pInputReport);
							return false;
						}

						// Touch number 0 marks an empty slot; its four coordinate bytes are
						// skipped.
						if (t_touchNR == 0)
						{
							ul += 4;
							continue;
						}

						nTouches++;
						// Touch numbers 1..nTouchesMax map to array indices 0..nTouchesMax-1, and
						// finger_id restores the 1-based number.
						t_touchNR--;
						if ((TouchReportId2 & 0x01) == 1)
						{
							p_Touches.touches[t_touchNR].tipSwitch = 1;
						}
						else
						{
							p_Touches.touches[t_touchNR].tipSwitch = 0;
						}
						p_Touches.touches[t_touchNR].finger_id = (Byte)(t_touchNR + 1);

						UInt16 x_i = pInputReport[ul];
						ul++;
						// Coordinates are 15-bit: the high byte is masked with 0x7F, so 0xFF, 0xFF
						// gives 32767 and a position of 1.0.
						x_i += (UInt16)((UInt16)(pInputReport[ul] & 0x7f) << 8);
						ul++;

						UInt16 y_i = pInputReport[ul];
						ul++;
						y_i += (UInt16)((uint)(pInputReport[ul] & 0x7f) << 8);
						ul++;

						p_Touches.touches[t_touchNR].position.x = (float)(x_i) / 32767;
						p_Touches.touches[t_touchNR].position.y = (float)(y_i) / 32767;
						p_Touches.touches[t_touchNR].echoID = 0x00FF;

                        // The data word is read from the fixed offset NTouchPerReport *
                        // NBytesTouch + 1 (bytes 51 and 52 for 10 slots of 5 bytes), so every
                        // touch in the report receives the same value.
                        p_Touches.touches[t_touchNR].data = (short)(pInputReport[(this.m_NTouchPerReport * this.m_NBytesTouch) + 1] | (pInputReport[(this.m_NTouchPerReport * this.m_NBytesTouch) + 2])<<8);

					}

					// Skips the two data-word bytes so the cursor lands on the count byte.
					ul += 2;

					// A zero count byte adds the number of non-empty slots to whatever nTotal held
					// on entry; a non-zero count replaces nTotal.
					if (pInputReport[ul] == 0)
						p_Touches.nTotal += (byte)nTouches;
     			    else
						p_Touches.nTotal = pInputReport[ul];
				
				}
				else
				{
					Module1.FreeMemoryBlock((void*)pInputReport);
					return false;
				}
			}

			// Success path of every layout frees the block allocated in its branch.
			Module1.FreeMemoryBlock((void*)pInputReport);

			return true;
 
		}
		
		/// GET image ADC
		public void ControllerGetImg(UInt16[] touchImg, Boolean p_Premium)
		{
			// Without p_Premium the last stored image is copied without refreshing; with it, a
			// failed refresh returns and leaves touchImg unchanged.
			if (p_Premium == true)
			{
				if (!updateImageData())
				{
					return;
				}
			}
			Array.Copy(m_Image, touchImg, m_Image.Length);
		}
		/// GET image ADC
		public bool ControllerGetImg(UInt16[] touchImg)
		{
			// This overload reports refresh failure to the caller and copies nothing in that case.
			if (!updateImageData())
			{
				return false;
			}

			// A null touchImg just refreshes the stored image.
			if (touchImg != null)
			{
				Array.Copy(m_Image, touchImg, m_Image.Length);
			}
			return true;
		}

		/// hid Usage Id 0x04 DSP Config

		// FETCH CONFIG 

		// init the touch controller
		// device ids and touch report layout stored
		public void readFeatureReport()
		{
			// Resets the layout to 10 touches of 5 bytes and the identifiers to 0, so a booting
			// device keeps these defaults. The length of the 0x44 feature report then selects how
			// the rest is read.
			Byte[] inBuf = null;

			Module1.ConsoleShow("SelsatiaDevice::readFeatureReport()");

			m_nTouchesMax = 10;
			m_NTouchPerReport = 10;
			m_NBytesTouch = 5;
			m_serialNo = 0;
			m_hardwareId = 0;
			m_firmwareId = 0;

			inBuf = m_HidTouch.hid_get_feature(0x44);
			// A 2-byte reply means the controller is still booting, so all defaults stay in place.
			if (inBuf.Length == 2)
			{
				//@ the controller is booting 
				//@ no more initialized could be retrieved
			}
			else if (inBuf.Length == 270)
			{

				// 270-byte reply: report 0x04 holds the touch count at byte 1, the 256-byte
				// signature at bytes 2-257, then serial, hardware id and firmware id as 4-byte
				// fields at 258, 262 and 266.
				inBuf = m_HidTouch.hid_get_feature(0x04);

				m_nTouchesMax = inBuf[1];
				m_NTouchPerReport = inBuf[1];

				Array.Copy(inBuf, 2, m_hwSignature, 0, 256);
				// Each identifier is little-endian; bytes 0x34, 0x12, 0x00, 0x00 give 0x1234.
				m_serialNo = (UInt32)(inBuf[0 + 2 + 256] + (inBuf[1 + 2 + 256] << 8) + (inBuf[2 + 2 + 256] << 16) + (inBuf[3 + 2 + 256] << 24));
				m_hardwareId = (UInt32)(inBuf[4 + 2 + 256] + (inBuf[5 + 2 + 256] << 8) + (inBuf[6 + 2 + 256] << 16) + (inBuf[7 + 2 + 256] << 24));
				m_firmwareId = (UInt32)(inBuf[8 + 2 + 256] + (inBuf[9 + 2 + 256] << 8) + (inBuf[10 + 2 + 256] << 16) + (inBuf[11 + 2 + 256] << 24));
			}
			else
			{
				// Any other length: report 0xF2 supplies firmware id, hardware id and serial at
				// bytes 1-4, 5-8 and 9-12, then touches per report at 13 and bytes per touch at
				// 14.
				inBuf = m_HidTouch.hid_get_feature(0xF2);

				m_firmwareId = (UInt32)(inBuf[1] + (inBuf[2] << 8) + (inBuf[3] << 16) + (inBuf[4] << 24));
				m_hardwareId = (UInt32)(inBuf[5] + (inBuf[6] << 8) + (inBuf[7] << 16) + (inBuf[8] << 24));
				m_serialNo = (UInt32)(inBuf[9] + (inBuf[10] << 8) + (inBuf[11] << 16) + (inBuf[12] << 24));
				m_NTouchPerReport = inBuf[13];
				m_NBytesTouch = inBuf[14];

				//2nd request for FW version
				inBuf = m_HidTouch.hid_get_feature(0x44);
				// A second 0x44 read then supplies the maximum touch count and the signature.
				m_nTouchesMax = inBuf[1];
				Array.Copy(inBuf, 2, m_hwSignature, 0, 256);

			}
		}

		//--- Random Access operations

		// open if required a dedicated random access HID interface
		// only one random access operation is possible at a time
		public void openRandomAccessParameters()
		{
			Module1.ConsoleShow("SelsatiaDevice::openRandomAccessParameters()");

			// init the hid class
			if (m_HidParams == null)
			{
				// Created once and reused by later opens; closeRandomAccessParameters keeps the
				// instance.
				m_HidParams = new usbHidCommunication(0, 2, 8, 65, 2);
			}

			// open it on the connected device
			m_HidParams.findTargetDevice((UInt16)m_Parameters.getMyUsbVid(), (UInt16)m_Parameters.getMyUsbPid(), (UInt16)m_Parameters.getMyUsbPid_DBG());
		}

		public void closeRandomAccessParameters()
		{
			Module1.ConsoleShow("SelsatiaDevice::closeRandomAccessParameters()");

			if (m_HidParams != null)
			{
				// The thread is stopped before detaching; the object stays allocated so a later
				// open can reattach it.
				m_HidParams.AbortThread();
				m_HidParams.detachUsbDevice();
			}
		}

		//write an object
		public bool writeRandomAccessParameter(RandomAccessParameter p_RandomAccessParameter)
		{
			//private variables
			int useReplaceData = 4;

			uint i;

			// write index in the report
			UInt16 ul = 0;

			bool success = false;

			// current endpoint report
			Byte[] outBuf = null;

			// payload bytes per packet
			UInt16 inBufLen;

			Module1.ConsoleShow("SelsatiaDevice::writeRandomAccessParameter()");

			// Nothing is sent when no device is attached.
			if (m_HidParams.isDeviceAttached() == false)
			{
				return false;
			}

			// The report buffer is sized from the device's feature length and zeroed, so unused
			// trailing bytes go out as 0.
			outBuf = new Byte[m_HidParams.getFeatureByteLength()];

			Array.Clear(outBuf, 0, outBuf.Length);

			// random access report Id = 0xF3

			inBufLen = 60; // =20*3

			// Values over 56 bytes take the multi-packet path: a header report, then data reports
			// of up to 60 bytes each.
			if (p_RandomAccessParameter.NbBytes > inBufLen - 4)
			{
				// The packet count rounds up, so NbBytes = 130 gives ceil(130 / 60) = 3 packets of
				// 60, 60 and 10 bytes.
				UInt16 packetNb = System.Convert.ToUInt16(Math.Ceiling(System.Convert.ToDecimal(p_RandomAccessParameter.NbBytes) / System.Convert.ToDecimal(inBufLen)));

				// the data sent in packets
				Byte[] packetData;

				if (p_RandomAccessParameter.UIType != 6)
				{
					// big endian UTF16 string
					UnicodeEncoding bigEndianEncoding = new UnicodeEncoding(true, true);
					// The text is cut to (NbBytes - 6) / 2 characters; with NbBytes = 130 that is
					// 62 characters in bytes 4-127, and bytes 128-129 stay zero.
					if (bigEndianEncoding.GetByteCount(p_RandomAccessParameter.Value) > p_RandomAccessParameter.NbBytes - 6)
					{
						p_RandomAccessParameter.Value = p_RandomAccessParameter.Value.Substring(0, (int)((p_RandomAccessParameter.NbBytes - 6) >> 1));
					}
					byte[] stringBytes = bigEndianEncoding.GetBytes(p_RandomAccessParameter.Value);

					packetData = new Byte[p_RandomAccessParameter.NbBytes];
					Array.Clear(packetData, 0, packetData.Length);

					//i2cAddress
					packetData[0] = 0;
					// The first four bytes are fixed at 00 20 00 20 before the text.
					packetData[1] = 0x20;
					//i2cValue
					packetData[2] = 0;
					packetData[3] = 0x20;
					Array.Copy(stringBytes, 0, packetData, useReplaceData, stringBytes.Length);
				}
				else
				{
					string base64Text = p_RandomAccessParameter.Value;

					// useReplaceData (4) serves both as the text offset above and as the base64
					// block length; padding with 'A' lets FromBase64String accept a truncated
					// string.
					while ((base64Text.Length % useReplaceData) != 0)
					{
						base64Text = base64Text + "A";
					}
					byte[] decoded;

					try
					{
						decoded = Convert.FromBase64String(base64Text);
					}
					catch (System.FormatException)
					{
						return false;
					}

					packetData = new Byte[p_RandomAccessParameter.NbBytes];
					Array.Clear(packetData, 0, packetData.Length);
					Array.Copy(decoded, 0, packetData, 0, Math.Min(decoded.Length, packetData.Length));

					// swap the bytes of each word
					for (int j = 0; j < packetData.Length - 1; j += 2)
					{
						// For example, decoded bytes 01 02 03 in a 64-byte buffer become 02 01 00
						// 03. With an odd length the last byte stays where it is.
						Byte nA = packetData[j];
						Byte nB = packetData[j + 1];
						packetData[j] = nB;
						packetData[j + 1] = nA;
					}
				}

				outBuf[ul++] = 0xF3;

				outBuf[ul++] = 4;
				// Header report: 0xF3, byte 4, then the 32-bit address most significant byte
				// first; 0x00123456 gives F3 04 00 12 34 56.
				outBuf[ul++] = Convert.ToByte((p_RandomAccessParameter.Address & ((uint)System.UInt16.MaxValue << 16)) >> 24);
				outBuf[ul++] = Convert.ToByte((p_RandomAccessParameter.Address & ((uint)System.Byte.MaxValue << 16)) >> 16);
				outBuf[ul++] = Convert.ToByte((p_RandomAccessParameter.Address & (System.Byte.MaxValue << 8)) >> 8);
				outBuf[ul++] = Convert.ToByte(p_RandomAccessParameter.Address & System.Byte.MaxValue);

				// the header is kept apart, outBuf is reused for the packets
				Byte[] headerBuf = (Byte[])outBuf.Clone();

				// Up to three attempts at the whole transfer; a failed data packet restarts the
				// attempt from the header.
				for (int attempt = 0; attempt < 3; attempt++)
				{
					// send the header retrying for up to 500ms
					success = false;

					int waitHeader = Module1.clock() + 500;

					while ((!success) && (Module1.clock() < waitHeader))
					{
						success = m_HidParams.hid_set_feature(headerBuf);

						Module1.AdvSleep(1, 1);
					}

					// A header that could not be sent within its window ends the write at once.
					if (success == false)
					{
						return false;
					}

					for (int j = 0; j < packetNb; j++)
					{
						ul = 0;

						// Bytes still to send from packet j onward; only the last packet is
						// shorter than 60.
						UInt16 remaining = System.Convert.ToUInt16(p_RandomAccessParameter.NbBytes - j * inBufLen);

						Array.Clear(outBuf, 0, outBuf.Length);

						outBuf[ul++] = 0xF3;
						// The length takes the low 6 bits and bit 6 marks a data packet, so 60
						// gives 0x7C and 10 gives 0x4A.
						outBuf[ul++] = (Byte)((Math.Min(inBufLen, remaining) & (Byte.MaxValue >> 2)) | (1 << 6));

						Array.Copy(packetData, j * inBufLen, outBuf, ul, Math.Min(inBufLen, remaining));

						success = false;

						int wait = Module1.clock() + 500;

						while ((!success) && (Module1.clock() < wait))
						{
							success = m_HidParams.hid_set_feature(outBuf);

							Module1.AdvSleep(1, 1);
						}

						if (success == false)
						{
							break;
						}
					}

					// Leaves the retry loop after a complete transfer; after three failures
					// success stays false.
					if (success)
					{
						break;
					}
				}
			}
			else
			{
				outBuf[ul++] = 0xF3;

				// Single report: 0xF3, then the payload length plus 4 in the low 6 bits, so
				// NbBytes = 4 gives 0x08, followed by the big-endian address and NbBytes data
				// bytes.
				outBuf[ul++] = (Byte)(Convert.ToByte(p_RandomAccessParameter.NbBytes + 4) & (Byte.MaxValue >> 2));

				outBuf[ul++] = Convert.ToByte((((uint)UInt16.MaxValue) << 16 & p_RandomAccessParameter.Address) >> 24);
				outBuf[ul++] = Convert.ToByte((p_RandomAccessParameter.Address & (((uint)Byte.MaxValue) << 16)) >> 16);
				outBuf[ul++] = Convert.ToByte((p_RandomAccessParameter.Address & (Byte.MaxValue << 8)) >> 8);
				outBuf[ul++] = Convert.ToByte(p_RandomAccessParameter.Address & Byte.MaxValue);

				// HID OUT REPORT
				// the value to write

				Byte[] dataVal = new Byte[p_RandomAccessParameter.NbBytes];

				// buffer to send
				switch (p_RandomAccessParameter.UIType)
				{
				// Read-only parameters return false without sending anything.
				case 0:
					// READ ONLY type
					return false;
				case 1:
					// HEX
					if (p_RandomAccessParameter.NbBytes == 2)
					{
						UInt16 temp;
						// The first two characters are skipped as a prefix, so "0x1A2B" parses to
						// 0x1A2B and is sent as 1A 2B.
						if (!System.UInt16.TryParse(p_RandomAccessParameter.Value.Substring(2, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out temp))
							return false;

						// big endian
						dataVal[0] = Convert.ToByte((temp & (UInt16.MaxValue << 8)) >> 8);
						dataVal[1] = Convert.ToByte(temp & Byte.MaxValue);

					}
					else
					{
						uint temp;
						if (!System.UInt32.TryParse(p_RandomAccessParameter.Value.Substring(2, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out temp))
							return false;

						// big endian
						dataVal[0] = Convert.ToByte((temp & ((uint)UInt16.MaxValue << 16)) >> 24);
						dataVal[1] = Convert.ToByte((temp & ((uint)Byte.MaxValue << 16)) >> 16);
						dataVal[2] = Convert.ToByte((temp & (Byte.MaxValue << 8)) >> 8);
						dataVal[3] = Convert.ToByte(temp & Byte.MaxValue);
					}
					break;
				case 2:
					// Integer
					if (p_RandomAccessParameter.NbBytes == 2)
					{
						UInt16 temp;
						// Decimal text; "65535" becomes FF FF, and text that does not parse fails
						// before anything is sent.
						if (!System.UInt16.TryParse(p_RandomAccessParameter.Value, out temp))
							return false;
						// big endian
						dataVal[0] = Convert.ToByte((temp & (UInt16.MaxValue << 8)) >> 8);
						dataVal[1] = Convert.ToByte(temp & Byte.MaxValue);
					}
					else
					{
						uint temp;
						if (!System.UInt32.TryParse(p_RandomAccessParameter.Value, out temp))
							return false;
						// big endian
						dataVal[0] = Convert.ToByte((temp & ((uint)UInt16.MaxValue << 16)) >> 24);
						dataVal[1] = Convert.ToByte((temp & ((uint)Byte.MaxValue << 16)) >> 16);
						dataVal[2] = Convert.ToByte((temp & (Byte.MaxValue << 8)) >> 8);
						dataVal[3] = Convert.ToByte(temp & Byte.MaxValue);
					}
					break;
				case 3:
					// Boolean
					dataVal[0] = (Byte)0;
					// Only the exact text "0x0001" sends 00 01; any other value sends 00 00.
					if (p_RandomAccessParameter.Value == "0x0001")
					{
						dataVal[1] = (Byte)1;
					}
					else
					{
						dataVal[1] = (Byte)0;
					}
					break;
				case 4:
					// AnsiString: STRING
					UnicodeEncoding ue;
					byte[] convertedBytes;

					// Uses little-endian UTF-16, unlike the big-endian multi-packet path, and
					// shortens Value itself, so the caller sees the truncated text. NbBytes = 20
					// allows 7 characters.
					ue = new UnicodeEncoding();
					// the text fits between the 4 byte prefix and the 2 byte terminator
					if (ue.GetByteCount(p_RandomAccessParameter.Value) > p_RandomAccessParameter.NbBytes - 6)
					{
						p_RandomAccessParameter.Value = p_RandomAccessParameter.Value.Substring(0, (p_RandomAccessParameter.NbBytes - 6) >> 1);
					}
					convertedBytes = ue.GetBytes(p_RandomAccessParameter.Value);

					//i2cAddress
					dataVal[0] = Convert.ToByte('\0');
					dataVal[1] = Convert.ToByte(' ');//0x20
					//i2cValue
					dataVal[2] = Convert.ToByte('\0');
					dataVal[3] = Convert.ToByte(' ');//0x20
					// Text occupies bytes 4 onward, two bytes per character.
					Array.Copy(convertedBytes,0,dataVal,useReplaceData,p_RandomAccessParameter.Value.Length * 2);
					dataVal[p_RandomAccessParameter.Value.Length * 2 + 4] = (Byte)0;
					dataVal[p_RandomAccessParameter.Value.Length * 2 + 5] = (Byte)0;
					break;
				// Type 5 leaves dataVal all zeros, so zeros are sent.
				case 5:
					//latency_timer
					break;
				case 6:
					//T=6:8650/8650L i2c_setting: "0h i2c" "i2c"
					//size of dataVal, the must be n byte, n = NbBytes of parameter
					{
						// The 'A' padding is written back into Value, so the caller's object keeps
						// it.
						while((p_RandomAccessParameter.Value.Length%useReplaceData) != 0)
						{
							p_RandomAccessParameter.Value = p_RandomAccessParameter.Value + "A";
						}
						try
						{
							dataVal = Convert.FromBase64String(p_RandomAccessParameter.Value);
						}
						catch (System.FormatException)
						{
							return false;
						}
						
						// The decoded bytes are cut or zero-filled to exactly NbBytes so the copy
						// loop below stays in range.
						Array.Resize(ref dataVal, (int)p_RandomAccessParameter.NbBytes);
					}
					break;
				default:
					break;
				}

				// convert and store it

				for (i = 0; i < p_RandomAccessParameter.NbBytes; i++)
				{
					// The payload follows the six header bytes.
					outBuf[ul++] = dataVal[i];
				}

				// SEND IT retrying for up to 500ms

				success = false;

				int waitFor = Module1.clock() + 500;

				while ((!success) && (Module1.clock() < waitFor))
				{
					success = m_HidParams.hid_set_feature(outBuf);

					Module1.AdvSleep(1, 1);
				}
			}

			// True only when a report was accepted within its retry window.
			return success;
		}

		public void clearParameters()
		{
			Module1.ConsoleShow("SelsatiaDevice::clearParameters()");

			// The parameter store is cleared only when it holds data, and the random-access list
			// is dropped.
			if (m_Parameters.isEmpty() == false)
				m_Parameters.clear();

			if (m_RandomAccessParameters != null && m_RandomAccessParameters.Length > 0)
			{
				m_RandomAccessParameters = null;
			}

		}
		#endregion
		#region "Public properties"
		/// GET / SET ///
		public UInt16 currentImgSrc	{get{return m_currentImgSrc;}set{m_currentImgSrc = value;}}
		public UInt32 serialNo		{get{return m_serialNo;}set{m_serialNo = value;}}
		public UInt32 hardwareId	{get{return m_hardwareId;}set{m_hardwareId = value;}}
		public UInt32 firmwareId	{get{return m_firmwareId;}set{m_firmwareId = value;}}
		public String ControllerType	{get{return m_ControllerType;}set{m_ControllerType = value;}}
		public String FWVersion		{get{return m_FWVersion;}set{m_FWVersion = value;}}
		public Byte nTouchesMax		{get{return m_nTouchesMax;}set{m_nTouchesMax = value;}}
		public Byte[] hwSignature	{get{return m_hwSignature;}set{m_hwSignature = value;}}
		public String FW_MoreInfo	{get{return m_FW_MoreInfo;}set{m_FW_MoreInfo = value;}}
		public UInt16 SVNRevision	{get{return m_SVNRevision;}set{m_SVNRevision = value;}}
		/// <summary>
		/// The backing field is 32-bit but only ever set from a byte, so the narrowing cast loses
		/// nothing.
		/// </summary>
		public Byte NTouchPerReport {get{return (Byte)m_NTouchPerReport;}set{m_NTouchPerReport = value;}}
		public UInt16 FrameWidth	{get{return m_FrameWidth;}set{m_FrameWidth = value;}}
		public UInt16 FrameHeight	{get{return m_FrameHeight;}set{m_FrameHeight = value;}}

		// DEBUG INTERFACE
		public UInt16 chA_X			{get{return m_chA_X;}set{m_chA_X = value;}}
		public UInt16 chA_Y			{get{return m_chA_Y;}set{m_chA_Y = value;}}
		public Boolean chA_en		{get{return m_chA_en;}set{m_chA_en = value;}}

		public UInt16 chB_X			{get{return m_chB_X;}set{m_chB_X = value;}}
		public UInt16 chB_Y			{get{return m_chB_Y;}set{m_chB_Y = value;}}
		public Boolean chB_en		{get{return m_chB_en;}set{m_chB_en = value;}}

		public UInt16 chC_X			{get{return m_chC_X;}set{m_chC_X = value;}}
		public UInt16 chC_Y			{get{return m_chC_Y;}set{m_chC_Y = value;}}
		public Boolean chC_en		{get{return m_chC_en;}set{m_chC_en = value;}}

		public UInt16 chD_X			{get{return m_chD_X;}set{m_chD_X = value;}}
		public UInt16 chD_Y			{get{return m_chD_Y;}set{m_chD_Y = value;}}
		public Boolean chD_en		{get{return m_chD_en;}set{m_chD_en = value;}}

		public UInt16 Scope1stSampleIdx { get { return m_Scope1stSampleIdx; } }
		public UInt16 ScopeSampleNb { get { return m_ScopeSampleNb; } }
		/// <summary>
		/// These getters return the arrays themselves, so a caller's changes reach the stored
		/// samples.
		/// </summary>
		public UInt16[] ChA_Samples { get { return m_ChA_Samples; } }
		public UInt16[] ChB_Samples { get { return m_ChB_Samples; } }
		public UInt16[] ChC_Samples { get { return m_ChC_Samples; } }
		public UInt16[] ChD_Samples { get { return m_ChD_Samples; } }

		// Random Access Parameters
		public RandomAccessParameter[] RandomAccessParameters {get{return m_RandomAccessParameters;}set { m_RandomAccessParameters = value; }}

		/// <summary>
		/// Setting this directly changes whether the start and stop methods send their commands.
		/// </summary>
		public Boolean DebugInterfaceOpen {get{return m_DebugInterfaceOpen;}set{m_DebugInterfaceOpen = value;}}
		public Boolean DeviceBootReady {get{return m_DeviceBootReady;}set{m_DeviceBootReady = value;}}
		public int RebootDevice {get{return m_RebootDevice;}set{m_RebootDevice = value;}}
		#endregion
	}
}
