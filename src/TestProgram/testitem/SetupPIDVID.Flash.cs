/*
 * Programs the USB vendor and product ids held in the limits into the device's parameter memory
 * and commits them to flash, or reads them back and checks them against the limits. Both methods
 * open the random access parameters, work on them and close them again, then append the ids to
 * m_Console. On failure they set m_ErrorCode and m_ErrorMsg; 100 is their success result.
 */
using System;
using ct_device;

namespace testprogram.testitem
{
	public partial class SetupPIDVID
	{
		// VID (HighLimit) and PID (LowLimit) into the parameters at 0x0010 / 0x0012, stored in flash;
		// StrValue "1": the device reboots on them (TestProgram.getPIDVID: the program looks for it there).
		private int UpdatePidVid()
		{
			// The id goes as four upper-case hex digits after 0x, so HighLimit 0x1234 gives
			// "0x1234"; the Substring(2) calls below rely on that prefix.
			RandomAccessParameter vid = new RandomAccessParameter("USB_VID", "", "USB", "", 0x0010, 1, 2, "0x" + ((uint)m_HighLimit).ToString("X4"));
			RandomAccessParameter pid = new RandomAccessParameter("USB_PID", "", "USB", "", 0x0012, 1, 2, "0x" + ((uint)m_LowLimit).ToString("X4"));
			int result = 0;

			Module1.ConsoleShow("SetupPIDVID::UpdatePidVid()");

			m_SelsatiaDevice.openRandomAccessParameters();
			// The && chain stops at the first failure: a failed VID write leaves the PID and flash
			// untouched, and the flash step counts only when it returns 0.
			if (m_SelsatiaDevice.writeRandomAccessParameter(vid) && m_SelsatiaDevice.writeRandomAccessParameter(pid)
				&& m_SelsatiaDevice.PFlashOperation(flash.SetupConfigOpCode.OPCODE_WRITE_PFLASH) == 0)
			{
				result = 100;
			}
			m_SelsatiaDevice.closeRandomAccessParameters();
			m_Console = m_Console + "VID(H)=" + vid.Value.Substring(2) + ", PID(H)=" + pid.Value.Substring(2) + Environment.NewLine;

			if (result != 100)
			{
				m_ErrorCode = (uint)VelvoTec.eError.enERROR_INVALID_DEVICE;
				m_ErrorMsg = "Program PID/VID Error";
			}
			else if (m_StrValue == "1")
			{
				// The state is set to PASS before the reboot, and a failed reboot still replaces
				// the result with 999.
				m_TestState = t_TState.PASS;	// programmed: the reconnection looks for the new PID/VID
				if (RebootDUT() == false)
				{
					result = 999;
					m_ErrorCode = 999;
					m_ErrorMsg = "Timeout to Reboot Device";
				}
			}
			return result;
		}

		// The VID/PID in the device's parameters against HighLimit / LowLimit.
		private int ComparePidVid()
		{
			byte[] data = new byte[4];
			int result = 0;

			Module1.ConsoleShow("SetupPIDVID::ComparePidVid()");

			m_SelsatiaDevice.openRandomAccessParameters();
			if (m_SelsatiaDevice.readRandomAccessParameter(0x0010, data))
			{
				// Four bytes from 0x0010 cover both ids, each with its high byte first: bytes 12
				// 34 56 78 give VID 0x1234 and PID 0x5678.
				uint meaVid = (uint)(data[0] << 8 | data[1]);
				uint meaPid = (uint)(data[2] << 8 | data[3]);
				m_Console = m_Console + "VID(H)=" + meaVid.ToString("X4") + " (" + ((uint)m_HighLimit).ToString("X4") + ")" + Environment.NewLine
					+ "PID(H)=" + meaPid.ToString("X4") + " (" + ((uint)m_LowLimit).ToString("X4") + ")" + Environment.NewLine;
				if (meaVid == (uint)m_HighLimit && meaPid == (uint)m_LowLimit)
					result = 100;
			}
			m_SelsatiaDevice.closeRandomAccessParameters();

			if (result != 100)
			{
				m_ErrorCode = (uint)VelvoTec.eError.enERROR_INVALID_DEVICE;
				m_ErrorMsg = "PID/VID Mismatch";
			}
			return result;
		}
	}
}
