using System;
using UsbHid;

namespace ct_device
{
	public partial class SelsatiaDevice
	{
		#region "Commands"
		/// HID Usage Id 0x05 (DSP): the command in param, its value in arg[0], sent as a feature report
		public unsafe void ControllerSendCommand(usbHidCommunication p_Hid, int p_Command, int p_Value)
		{
			DspCmdStruct cmd;
			Byte[] outBuf;

			Module1.ConsoleShow("SelsatiaDevice::ControllerSendCommand()");

			if (p_Hid.isDeviceAttached() == false)
			{
				return;
			}

			initCmdStruct(&cmd);
			cmd.param = unchecked((Byte)p_Command);
			cmd.arg[0] = unchecked((sbyte)p_Value);

			outBuf = new Byte[p_Hid.getFeatureByteLength()];
			fixed (Byte* p = outBuf)
			{
				Module1.memcpy(p, &cmd, (uint)sizeof(DspCmdStruct));
			}

			p_Hid.hid_set_feature(outBuf);
		}

		/// the device ids, touch report layout and panel size
		public bool rx_usb()
		{
			Byte[] inBuf = null;

			Module1.ConsoleShow("SelsatiaDevice::rx_usb()");

			readFeatureReport();
			if (m_firmwareId == 0)
			{
				return false;
			}

			// panel channels: CS (frame width) and CD (frame height)
			inBuf = m_HidTouch.hid_get_feature(0xF2);
			if (inBuf.Length == 2)
			{
				return false;
			}
			m_FrameWidth = inBuf[15];
			m_FrameHeight = inBuf[16];

			return true;
		}

		public void ResizeArrays()
		{
			Module1.ConsoleShow("SelsatiaDevice::ResizeArrays()");

			m_Image = new UInt16[m_FrameWidth * m_FrameHeight];
			m_inBuffer = new Byte[m_HidCustom.getInBufLen()];
		}

		/// one whole frame of image samples (input reports 0xAD of the custom interface) into m_Image
		private unsafe bool updateImageData()
		{
			int frameSize = m_FrameWidth * m_FrameHeight;
			int frame = -1;
			int nextIndex = 0;
			int waitFor = Module1.clock() + 2000;

			if (m_Image == null || m_inBuffer == null || frameSize == 0)
			{
				return false;
			}

			fixed (Byte* pInputReport = m_inBuffer)
			{
				while (Module1.clock() < waitFor)
				{
					if (!m_HidCustom.read_bytes(pInputReport, (UInt16)m_inBuffer.Length))
					{
						return false;
					}
					if (pInputReport[1] != 0xAD)
					{
						continue;
					}

					int firstIndex = pInputReport[3] | (pInputReport[4] << 8);
					int n = pInputReport[5];

					// a frame starts at sample 0; a lost report waits for the next one
					if (firstIndex == 0)
					{
						frame = pInputReport[2];
						nextIndex = 0;
					}
					if (frame != pInputReport[2] || firstIndex != nextIndex)
					{
						frame = -1;
						continue;
					}

					for (int i = 0; i < n && firstIndex + i < frameSize; i++)
					{
						m_Image[firstIndex + i] = (UInt16)(pInputReport[6 + 2 * i] | (pInputReport[7 + 2 * i] << 8));
					}
					nextIndex = firstIndex + n;

					if (nextIndex >= frameSize)
					{
						return true;
					}
				}
			}
			return false;
		}
		#endregion

		#region "Random access read"
		/// random access report 0xF3: reads p_Data.Length (<= 56) bytes of the parameter memory at p_Address
		public bool readRandomAccessParameter(UInt32 p_Address, Byte[] p_Data)
		{
			Byte[] outBuf = null;
			Byte[] inBuf = null;

			Module1.ConsoleShow("SelsatiaDevice::readRandomAccessParameter()");

			if (m_HidParams == null || m_HidParams.isDeviceAttached() == false)
			{
				return false;
			}

			outBuf = new Byte[m_HidParams.getFeatureByteLength()];
			outBuf[0] = 0xF3;
			outBuf[1] = (Byte)(0x80 | p_Data.Length);
			outBuf[2] = (Byte)(p_Address >> 24);
			outBuf[3] = (Byte)(p_Address >> 16);
			outBuf[4] = (Byte)(p_Address >> 8);
			outBuf[5] = (Byte)p_Address;

			if (m_HidParams.hid_set_feature(outBuf) == false)
			{
				return false;
			}

			inBuf = m_HidParams.hid_get_feature(0xF3);
			if (inBuf.Length == 2 || inBuf[1] != p_Data.Length)
			{
				return false;
			}

			Array.Copy(inBuf, 6, p_Data, 0, p_Data.Length);
			return true;
		}
		#endregion
	}
}
