/*
 * Test item that either programs the controller's flash from a BIN file and verifies it (sub-type
 * 0), or only compares the flash checksum with that file (any other sub-type). Execute runs its
 * stages in order: load the file, erase and write, checksum, restore PFlash, reboot. Each stage
 * runs only while m_Result is still 100, so the first failure stores its code and message and
 * skips the rest. The device's debug interface is started for the run and stopped afterwards only
 * if it was closed before, and m_Result is then mapped to PASS or FAIL.
 */
using System;
using ct_ccg_device;

namespace testprogram.testitem
{
    public partial class ProgFlash : TestItem
    {
        public ProgFlash(uint p_SubType, int p_Position, string p_TestName, ct_device.SelsatiaDevice p_SelsatiaDevice) :
            base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
        {
            // If SetupDesc throws, isDone stays false, so the base is disposed before the
            // exception leaves the constructor. The other two constructors use the same pattern.
            bool isDone = false;
            try
            {
                SetupDesc(p_SubType);
                isDone = true;
            }
            finally
            {
                if (!isDone)
                    base.Dispose(true);
            }
        }
        public ProgFlash(uint p_SubType, int p_Position, string p_TestName) :
            base(p_SubType, p_Position, p_TestName)
        {
            bool isDone = false;
            try
            {
                SetupDesc(p_SubType);
                isDone = true;
            }
            finally
            {
                if (!isDone)
                    base.Dispose(true);
            }
        }
        public ProgFlash(uint p_SubType) :
            base(p_SubType)
        {
            bool isDone = false;
            try
            {
                SetupDesc(p_SubType);
                isDone = true;
            }
            finally
            {
                if (!isDone)
                    base.Dispose(true);
            }
        }

        public void SetupDesc(uint p_SubType)
        {
            Module1.ConsoleShow("ProgFlash::SetupDesc()");
            m_XML_TestType = "ProgFlash";
            // Only 0 selects programming; every other value, 1 included, gives the compare-only
            // item.
            if (p_SubType == 0)
            {
                m_XML_TestName = "Program Firmware";
                m_Type = m_XML_TestType + "\t: " + m_XML_TestName;
                m_Description = "Program Firmware is intended to erase the flash, write the firmware of a BIN file and check its checksum";
            }
            else
            {
                m_XML_TestName = "Compare Firmware";
                m_Type = m_XML_TestType + "\t: " + m_XML_TestName;
                m_Description = "Compare Firmware is intended to compare the checksum of the firmware in flash with the one of a BIN file";
            }
            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;
        }

        public override unsafe void Execute()
        {
            bool old_DebugInterfaceOpen;
            int result;
            uint checksum = 0;
            string strTestConsole = null;
            flash.Flash pFlash = null;
            Module1.ConsoleShow("ProgFlash::Execute()");
            ResetProgress(1, 14);
            m_ErrorCode = 0;
            m_ErrorMsg = "";
            SetProgress(1, 100);

            // A failed device check returns before the start event is raised, so no stop event is
            // raised either.
            if (CheckDevice() == false)
            {
                m_ErrorCode = (uint)t_ErrorCode.ERROR_OPEN_DEVICE;
                m_ErrorMsg = "Open Device Error";
                FullProgress();
                return;
            }

            // The earlier state is kept so that the debug interface is stopped at the end only
            // when this run was the one that opened it.
            old_DebugInterfaceOpen = m_SelsatiaDevice.DebugInterfaceOpen;
            m_SelsatiaDevice.ControllerStartDebugInterface();

            raise_EventStartRun(this, EventArgs.Empty);
            Module1.Sleep(200);

            pFlash = m_SelsatiaDevice.m_Flash;
            // 100 means no failure yet. Later stages run only while it holds, and each failure
            // replaces it with a nonzero code.
            m_Result = 100;
            SetRichText("Load " + m_StrValue + " ...", true);
            // m_StrValue is the firmware file path. A nonzero return skips every later stage and
            // records code 990.
            if (pFlash.LoadFirmware(m_StrValue) != 0)
            {
                m_Result = 990;
                m_ErrorCode = 990;
                m_ErrorMsg = "Firmware file unreadable";
            }
            SetProgress(1, 0);

            // Program: erase and write
            if (m_Result == 100 && m_SubType == 0)
            {
                SetRichText("Erase Flash ...", true);
                result = pFlash.EraseFlash(m_SelsatiaDevice.m_HidCustom, m_SelsatiaDevice.m_HidTouch);
                SetProgress(1, 0);
                // Write runs only after a successful erase. An erase failure carries its own code
                // into the check below.
                if (result == 0)
                {
                    SetRichText("Write Flash ...", true);
                    result = pFlash.WriteFlash(m_SelsatiaDevice.m_HidCustom);
                }
                SetProgress(1, 0);
                if (result != 0)
                {
                    m_Result = result;
                    m_ErrorCode = (uint)result;
                    m_ErrorMsg = "Program Flash Error";
                }
            }

            // Checksum of the device against the file
            if (m_Result == 100)
            {
                SetRichText("Checksum Flash ...", true);
                // The checksum covers GetFirmwareSize() bytes and is written through a pointer to
                // the local, which is why Execute is unsafe.
                result = pFlash.ChecksumFlashRequest(pFlash.GetFirmwareSize(), &checksum, m_SelsatiaDevice.m_HidCustom, m_SelsatiaDevice.m_HidTouch);
                SetProgress(1, 0);
                // The line is logged before the result is checked, so a failed request still adds
                // a line to both the log and the console.
                strTestConsole = "Checksum(H)=" + checksum.ToString("X4") + " (" + pFlash.GetExpectedChecksum().ToString("X4") + ")";
                m_LogContent = m_LogContent + strTestConsole + Environment.NewLine;
                m_Console = m_Console + strTestConsole + Environment.NewLine;
                if (result != 0)
                {
                    m_Result = result;
                    m_ErrorCode = (uint)result;
                    m_ErrorMsg = "Checksum Request Error";
                }
                else if (checksum != pFlash.GetExpectedChecksum())
                {
                    m_Result = 993;
                    m_ErrorCode = 993;
                    m_ErrorMsg = "Checksum Mismatch";
                }
            }

            // Program: restore PFlash, reboot DUT
            if (m_Result == 100 && m_SubType == 0)
            {
                // PFlash is restored when HighLimit is 1 or more. The reboot follows when LowLimit
                // is positive or HighLimit is exactly 2, and only if any restore succeeded. For
                // example, HighLimit 1 with LowLimit 0 restores without rebooting, while HighLimit
                // 0 with LowLimit 1 reboots without restoring.
                if (m_HighLimit >= 1)
                {
                    SetRichText("Restore PFlash ...", true);
                    result = m_SelsatiaDevice.PFlashOperation(flash.SetupConfigOpCode.OPCODE_RESTORE_PFLASH);
                    if (result != 0)
                    {
                        m_Result = result;
                        m_ErrorCode = (uint)result;
                        m_ErrorMsg = "Restore PFlash Error";
                    }
                }
                if (m_Result == 100 && (m_LowLimit > 0 || m_HighLimit == 2))
                {
                    if (RebootDUT() == false)
                    {
                        m_Result = 999;
                        m_ErrorCode = 999;
                        m_ErrorMsg = "Timeout to Reboot Device";
                    }
                }
            }

            if (m_Result == 100)
                m_TestState = t_TState.PASS;
            else
                m_TestState = t_TState.FAIL;
            // m_Result is cleared after the verdict, so it no longer carries the failure code;
            // m_ErrorCode and m_ErrorMsg keep it.
            m_Result = 0;

            if (!old_DebugInterfaceOpen)
                m_SelsatiaDevice.ControllerStopDebugInterface();

            FullProgress();
            raise_EventStopRun(this, EventArgs.Empty);
        }
    }
}
