using System;

namespace ct_device
{
	public partial class SelsatiaDevice
	{
		//read a 16 bits parameter (big endian) of the random access memory
		public bool readRandomAccessParameter(UInt16 p_Address, out Int16 p_Value)
		{
			Byte[] outBuf = null;
			Byte[] inBuf = null;

			Module1.ConsoleShow("SelsatiaDevice::readRandomAccessParameter()");

			p_Value = 0;
			if (m_HidParams.isDeviceAttached() == false)
			{
				return false;
			}

			// random access report Id = 0xF3: read request of 2 bytes, then the answer
			outBuf = new Byte[m_HidParams.getFeatureByteLength()];
			outBuf[0] = 0xF3;
			outBuf[1] = 0x80 | 2;
			outBuf[4] = (Byte)(p_Address >> 8);
			outBuf[5] = (Byte)(p_Address & Byte.MaxValue);
			if (!m_HidParams.hid_set_feature(outBuf))
			{
				return false;
			}
			inBuf = m_HidParams.hid_get_feature(0xF3);
			if (inBuf.Length < 8 || inBuf[0] != 0xF3 || inBuf[4] != outBuf[4] || inBuf[5] != outBuf[5])
			{
				return false;
			}
			p_Value = (Int16)((inBuf[6] << 8) | inBuf[7]);
			return true;
		}
	}
}
