/*
 * Two device checks that append their report lines to both the console and the log text.
 * Check_FWID compares selected identity fields of the connected device with hex values from
 * StrValue and returns 100 on a match, or 0 with an invalid-device error. Get_HWSN only reports
 * the IDs and the serial number and always returns 100.
 */
using System;

namespace testprogram.testitem
{
    public partial class DeviceInfo
    {
        // StrValue: HW ID, FW ID, TP width (CS), TP height (CD), 8 hex digits each; the SubType's
        // bits 0..3 choose which of them are compared with the device.
        private int Check_FWID(uint p_SubType)
        {
            // names and device are parallel arrays; index i is SubType bit i, e.g. SubType 5 (bits
            // 0 and 2) checks HW_ID and TP_Width only, and the unselected fields are not logged.
            string[] names = { "HW_ID", "FW_ID", "TP_Width", "TP_Height" };
            uint[] device = { m_SelsatiaDevice.hardwareId, m_SelsatiaDevice.firmwareId, m_SelsatiaDevice.FrameWidth, m_SelsatiaDevice.FrameHeight };
            // Padding to 32 characters keeps each 8-character Substring in range for a short
            // StrValue; missing digits read as zero, and characters past the 32nd are ignored.
            string spec = m_StrValue.PadRight(32, '0');
            int result = 100;

            Module1.ConsoleShow("DeviceInfo::Check_FWID()");

            for (int i = 0; i < 4; i++)
            {
                if ((p_SubType & (1u << i)) == 0)
                    continue;
                uint expected = Module1.HexStr0x2Int(spec.Substring(i * 8, 8));
                string line = names[i] + "(H)=" + device[i].ToString("X8") + " (" + expected.ToString("X8") + ")";
                m_Console = m_Console + line + Environment.NewLine;
                m_LogContent = m_LogContent + line + Environment.NewLine;
                if (device[i] != expected)
                    result = 0;
            }
            if (result != 100)
            {
                m_ErrorCode = (uint)VelvoTec.eError.enERROR_INVALID_DEVICE;
                m_ErrorMsg = "FWID Mismatch";
            }
            return result;
        }

        // Reports HW_ID, SN and FW_ID of the device.
        private int Get_HWSN(uint p_SubType)
        {
            Module1.ConsoleShow("DeviceInfo::Get_HWSN()");

            string line = "HW_ID=" + m_SelsatiaDevice.hardwareId.ToString("X8") + ", SN=" + m_SelsatiaDevice.serialNo.ToString("X8") + ", FW_ID=" + getFWID();
            m_Console = m_Console + line + Environment.NewLine;
            m_LogContent = m_LogContent + line + Environment.NewLine;
            return 100;
        }
    }
}
