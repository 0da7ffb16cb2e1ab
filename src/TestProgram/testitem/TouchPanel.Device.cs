/*
 * Reads and writes 16-bit words in the touch controller's parameter memory over the random access
 * parameter interface. Ctrl_AutoCal and Ctrl_DxDy open that interface and hand each word to
 * Ctrl_WriteParameter, which writes it, reads it back and compares. GetXYData fetches the edge and
 * calibration words in one block read and prints the ones LowLimit selects. Failures set error
 * 1008 and a message, and the callers then return 999; success returns 100.
 */
using System;
using ct_device;

namespace testprogram.testitem
{
	public partial class TouchPanel
	{
		// Parameter memory of the touch controller (16 bit): X0, Xn, Y0, Yn the edges as reported,
		// DX, DY (1/USER_DEFINE_FACTOR_RANGE of the range), CALIBRATION_A[3], CALIBRATION_B[3], AUTOCAL_GEN_CONF
		private const ushort RAM_X0					= 0x0200;
		private const ushort RAM_DX					= 0x0208;
		private const ushort RAM_DY					= 0x020A;
		private const ushort RAM_CALIBRATION_A		= 0x0210;
		private const ushort RAM_CALIBRATION_B		= 0x0216;
		private const ushort RAM_AUTOCAL_GEN_CONF	= 0x021E;

		// Write a 16 bits parameter and read it back
		private bool Ctrl_WriteParameter(string p_Name, ushort p_Address, short p_Value)
		{
			Byte[]	l_Data = new Byte[2];
			short	l_Value;
			bool	l_Done;
			// The cast to UInt16 formats negative values as two's complement, so -1 is sent as
			// "0xFFFF".
			RandomAccessParameter l_Param = new RandomAccessParameter(p_Name, p_Name, "Touch", "", p_Address, 1, 2, "0x"+((UInt16)p_Value).ToString("X4"));
			l_Done	= m_SelsatiaDevice.writeRandomAccessParameter(l_Param) && m_SelsatiaDevice.readRandomAccessParameter(p_Address, l_Data);
			// The high byte comes first, and the cast to short restores the sign, so 0xFFFF reads
			// back as -1 and matches p_Value.
			l_Value	= (short)((l_Data[0]<<8) | l_Data[1]);
			if (!l_Done || l_Value != p_Value)
			{
				m_Console		= m_Console + "Write "+p_Name+" to device RAM fail."+Environment.NewLine;
				m_ErrorCode		= 1008;
				m_ErrorMsg		= "Write RAM Error";
				return false;
			}
			m_Console		= m_Console + p_Name+"="+l_Value+Environment.NewLine;
			m_LogContent	= m_LogContent + p_Name+"="+l_Value+Environment.NewLine;
			return true;
		}

		// Get X/Y/Calib Value: LowLimit 0: X0, Xn, Y0, Yn, 1: CALIBRATION_A[n], CALIBRATION_B[n], 2: both
		private int GetXYData()
		{
			string[]	l_Names = { "X0", "Xn", "Y0", "Yn", "CALIBRATION_A[0]", "CALIBRATION_A[1]", "CALIBRATION_A[2]", "CALIBRATION_B[0]", "CALIBRATION_B[1]", "CALIBRATION_B[2]" };
			ushort[]	l_Address = { RAM_X0, RAM_X0+2, RAM_X0+4, RAM_X0+6, RAM_CALIBRATION_A, RAM_CALIBRATION_A+2, RAM_CALIBRATION_A+4, RAM_CALIBRATION_B, RAM_CALIBRATION_B+2, RAM_CALIBRATION_B+4 };
			// This is 28 bytes, from 0x0200 through the last CALIBRATION_B word at 0x021A, fetched
			// in a single read.
			Byte[]		l_Data = new Byte[RAM_CALIBRATION_B+6-RAM_X0];
			int			l_Index;
			string		strMsg = "";
			Module1.ConsoleShow( "TouchPanel::GetXYData()");
			m_SelsatiaDevice.openRandomAccessParameters();
			if (!m_SelsatiaDevice.readRandomAccessParameter(RAM_X0, l_Data))
			{
				m_Console		= m_Console + "Read X/Y/Calib values from device RAM fail."+Environment.NewLine;
				m_ErrorCode		= 1008;
				m_ErrorMsg		= "Read RAM Error";
				return 999;
			}
			for (int i=0; i<l_Names.Length; i++)
			{
				// LowLimit 1 skips the four edges, and LowLimit 0 skips the six calibration words;
				// any other value, such as 2, prints all ten.
				if ((i<4 && (int)m_LowLimit==1) || (i>=4 && (int)m_LowLimit==0))
				{
					continue;
				}
				// Maps each address to a buffer offset: CALIBRATION_A[1] at 0x0212 sits at bytes
				// 18 and 19.
				l_Index	= l_Address[i]-RAM_X0;
				strMsg	= strMsg + l_Names[i]+"="+(short)((l_Data[l_Index]<<8) | l_Data[l_Index+1])+Environment.NewLine;
			}
			m_Console		= m_Console + strMsg;
			m_LogContent	= m_LogContent + strMsg;
			return(100);
		}

		// AUTOCAL_GEN_CONF on (before the calibration) or off (after it)
		private int Ctrl_AutoCal(bool p_Enable)
		{
			Module1.ConsoleShow( "TouchPanel::Ctrl_AutoCal()");
			m_SelsatiaDevice.openRandomAccessParameters();
			if (!Ctrl_WriteParameter("AUTOCAL_GEN_CONF", RAM_AUTOCAL_GEN_CONF, (short)(p_Enable ? 1 : 0)))
			{
				return 999;
			}
			return(100);
		}

		// DX, DY to the device
		private int Ctrl_DxDy(short p_Dx, short p_Dy)
		{
			Module1.ConsoleShow( "TouchPanel::Ctrl_DxDy()");
			m_SelsatiaDevice.openRandomAccessParameters();
			// DY is written only if DX was written and verified.
			if (!Ctrl_WriteParameter("DX", RAM_DX, p_Dx) || !Ctrl_WriteParameter("DY", RAM_DY, p_Dy))
			{
				return 999;
			}
			return(100);
		}
	}
}
