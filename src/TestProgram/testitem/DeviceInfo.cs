/*
 * Implements a test item that reads identity data from the attached device: subtypes below 100 run
 * a firmware ID check, and 100 and above read the hardware ID, serial number and firmware ID. Each
 * constructor forwards to the matching TestItem constructor, then runs this class's SetupDesc to
 * replace the generic texts, and disposes the base part if that step throws. Execute drives the
 * progress bar, checks that the device is ready, runs the chosen check and turns its result into a
 * pass or fail state. getFWID formats the device's firmware ID as a readable version string.
 */
using System;
namespace testprogram.testitem
{
    public partial class DeviceInfo : TestItem
    {

        // Method

        // The function create a DeviceInfo object
        public DeviceInfo(TestItem p_TestItem) :
            base(p_TestItem)
        {
            // isDone turns true only after SetupDesc returns; if SetupDesc throws, the finally
            // block calls the base Dispose directly before the exception leaves the constructor,
            // and every constructor below repeats this pattern.
            bool isDone = false;
            try
            {
                // The base constructor has already run TestItem.SetupDesc with the same subtype,
                // so m_SubType is set when this class's SetupDesc tests it.
                SetupDesc(p_TestItem.SubType);
                isDone = true;
            }
            finally
            {
                if (!isDone)
                    base.Dispose(true);
            }
        }
        public DeviceInfo(uint p_SubType, TestItem p_TestItem) :
            base(p_SubType, p_TestItem)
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
        public DeviceInfo(uint p_SubType, int p_Position, string p_TestName, ct_device.SelsatiaDevice p_SelsatiaDevice) :
            base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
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
        public DeviceInfo(uint p_SubType, int p_Position, string p_TestName) :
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
        public DeviceInfo(uint p_SubType, int p_Position) :
            base(p_SubType, p_Position)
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
        public DeviceInfo(uint p_SubType) :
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

        // /** required for object lifetime management **/
        private void CleanUpResources()
        {
        }
        // Methods
        public void SetupDesc(uint p_SubType)
        {
            Module1.ConsoleShow("DeviceInfo::SetupDesc()");
            // m_SubType already holds the value stored during base construction; 0 to 99 selects
            // the firmware ID texts and 100 and above the HW/SN/FW texts, matching the split in
            // Execute.
            if (m_SubType < 100)
            {
                m_XML_TestType = "DeviceInfo";
                m_XML_TestName = "Check FWID";
                m_Type = "DeviceInfo" + "\t: " + "Check FWID";
                m_Description = "Device Info is intended to get identifiers of the SelsaTia device, or Panel Dimension";
            }
            else
            {
                m_XML_TestType = "DeviceInfo";
                m_XML_TestName = "Get HW/SN/FW";
                m_Type = "DeviceInfo" + "\t: " + "Get HW/SN/FW";
                m_Description = "Get HW/SN/FW is intended to get HW_ID, SN and FW_ID values";
            }
            m_SubType = p_SubType;
            m_enConsole = true;
            m_enLog = true;
        }

        public override void Execute()
        {
            Module1.ConsoleShow("DeviceInfo::Execute()");
            // Five steps of size 1: SetProgress below fills one step and waits once, and
            // FullProgress completes the bar on both paths, so DefProgress must have been called
            // first.
            ResetProgress(1, 5);
            m_ErrorCode = 0;
            m_ErrorMsg = "";
            SetProgress(1, 100);

            // The parameterless CheckDevice also requires DeviceBootReady, and on failure it
            // already writes a console message and sets the state to eError; only the error code
            // and text are added here.
            if (CheckDevice() == false)
            {
                m_ErrorCode = (uint)VelvoTec.eError.enERROR_DEVICE_OPEN;
                m_ErrorMsg = "Open Device Error";
                FullProgress();
            }
            else
            {
                if (m_SubType < 100)
                {
                    SetRichText("Check FWID ...", true);
                    m_Result = Check_FWID(m_SubType);
                }
                else
                {
                    SetRichText("Get HW/SN/FW ...", true);
                    m_Result = Get_HWSN(m_SubType);
                }
                // Only a result of exactly 100 passes; any other value, such as 99.5, fails.
                if (m_Result == 100)
                {
                    m_TestState = t_TState.eTestPass;
                }
                else
                {
                    m_TestState = t_TState.eTestFail;
                }
                // m_Result is cleared after the state is decided, so the Result property reads 0
                // once Execute returns.
                m_Result = 0.0d;
                FullProgress();
            }
        }
        public string getFWID()
        {
            string result = null;
            string sFWID = null;
            Module1.ConsoleShow("DeviceInfo::getFWID()");

            result = "";
            // A zero firmware ID yields an empty string.
            if (m_SelsatiaDevice.firmwareId == 0)
            {
            }
            else
            {
                // Eight uppercase hex digits with leading zeros, e.g. 0x12341ABC gives "12341ABC";
                // its fifth digit picks the prefix letter: 1 gives T, 2 gives S, anything else X.
                sFWID = m_SelsatiaDevice.firmwareId.ToString("X8");

                if (((sFWID[4].CompareTo('1') == 0)))
                {

                    result = "T";
                }
                else if (((sFWID[4].CompareTo('2') == 0)))
                {

                    result = "S";
                }
                else
                {
                    result = "X";
                }
                // The first four digits form the version part, so the example becomes "T1.2.34".
                result = result + sFWID[0];
                result = result + "." + sFWID[1];
                result = result + "." + sFWID[2];
                result = result + sFWID[3];

                // The low 12 bits equal the last three hex digits; 0xABC is 2748, so the full
                // example result is "T1.2.34 (r2748)".
                double dReleaseID = m_SelsatiaDevice.firmwareId & 0X00000fff;
                result = result + " (r" + Convert.ToInt32(dReleaseID).ToString() + ")";
            }
            return result;
        }

        #region " Class destructor"
        // /** required for object lifetime management **/
        // Note that this method is protected.
        protected override void Dispose(bool safeToAlsoCleanManagedResources)
        {
            // The finally block ensures the base cleanup still runs if this class's cleanup
            // throws.
            if (safeToAlsoCleanManagedResources)
            {
                try
                {
                    CleanUpResources();
                }
                finally
                {
                    // ensure that base class doesn't attempt to double clean managed resources
                    base.Dispose(true);
                }

            }
            else
            {
                base.Dispose(false);
            }
        }
        #endregion " Class destructor"
    }
}
