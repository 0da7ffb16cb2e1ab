/*
 * Runs one of three test behaviours chosen by subtype. The device subtype checks the connected USB
 * device's VID and PID against values held in the high and low limits. The customer subtype passes
 * without touching the device. The reset subtype sends a watchdog command, then waits in two timed
 * phases for the shared RebootDevice state to reach its end values. Each constructor fills the
 * display texts and default limits through SetupDesc, and Execute raises the start and stop run
 * events around the work and records the outcome in m_TestState, m_ErrorCode and m_ErrorMsg.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using VelvoTec;
using ct_device;
using BriteFen;

namespace testprogram.testitem
{
	// Connect Device Testing Item
	public class ConnectDevice : TestItem
	{
		public DeviceParameters		m_DeviceParameters_wnd	= null;

		// Constructor
		public ConnectDevice(TestItem p_TestItem) : base(p_TestItem)
		{
			// If SetupDesc throws, the base part is disposed before the exception is rethrown, so
			// a half-built item does not keep the base resources; every constructor in this class
			// follows the same pattern.
			try {
				SetupDesc(p_TestItem.SubType);
			}
			catch (Exception) {
				base.Dispose(true);
				throw;
			}
		}
		// Constructor
		public ConnectDevice(UInt32 p_SubType,
							 TestItem p_TestItem) : base(p_SubType, p_TestItem)
		{
			try {
				SetupDesc(p_SubType);
			}
			catch (Exception) {
				base.Dispose(true);
				throw;
			}
		}
		// Constructor
		public ConnectDevice(UInt32 p_SubType,
							 int p_Position,
							 string p_TestName,
							 SelsatiaDevice p_SelsatiaDevice) : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
		{
			try {
				SetupDesc(p_SubType);
			}
			catch (Exception) {
				base.Dispose(true);
				throw;
			}
		}
		// Constructor
		public ConnectDevice(UInt32 p_SubType,
							 int p_Position,
							 string p_TestName) : base(p_SubType, p_Position, p_TestName)
		{
			try {
				SetupDesc(p_SubType);
			}
			catch (Exception) {
				base.Dispose(true);
				throw;
			}
		}
		// Constructor
		public ConnectDevice(UInt32 p_SubType,
							 int p_Position) : base(p_SubType, p_Position)
		{
			try {
				SetupDesc(p_SubType);
			}
			catch (Exception) {
				base.Dispose(true);
				throw;
			}
		}
		// Constructor
		public ConnectDevice(UInt32 p_SubType) : base(p_SubType)
		{
			try {
				SetupDesc(p_SubType);
			}
			catch (Exception) {
				base.Dispose(true);
				throw;
			}
		}

		// Public Method ------------------------------------------------

		#region Public Method

		// Setup Description
		public void SetupDesc( UInt32 p_SubType)
		{
			Module1.ConsoleShow( "ConnectDevice::SetupDesc()");
			// Type of C#
			m_XML_TestType	= "ConnectDevice";
			// The branch reads m_SubType as it stands when this is called; p_SubType is only
			// stored into it further down. Any value other than the device and customer subtypes
			// falls through to the reset behaviour.
			if (m_SubType==(uint)eConnectDevice.enDEVICE)	// Device
			{
				m_XML_TestName	= "Connect";
				m_Description	= "Connect is intended to specify the USB PID and VID of the connected device.";
				m_Type			= m_XML_TestType+"\t: "+ m_XML_TestName;
			}
			else if (m_SubType==(uint)eConnectDevice.enCUSTOMER)	// Customer
			{
				m_XML_TestName	= "Customer PID/VID";
				m_Description	= "Connect is needed to specify the customer PID and VID before test program start.";
				m_Type			= m_XML_TestType+"\t: "+ m_XML_TestName;
			}
			else	// Reset Device
			{
				m_XML_TestName	= "Reset Device";
				m_Description	= "Reset Device is intended to send reboot command to device";
				m_Type			= m_XML_TestType+"\t: "+ m_XML_TestName;
			}

			m_SubType 		= p_SubType;

			// Default setting
			m_enConsole		= true;
			m_enLog			= true;

			// Limit
			m_HighLimit		= 1;	// 1 == True
			m_LowLimit		= 0;	// 0 == False
		}

		// Execute Test Item
		public override void Execute()
		{
			Module1.ConsoleShow( "ConnectDevice::Execute()");
			// Setup ProgressBar Range
			ResetProgress(1, 14);
			// Reset Error Code
			m_ErrorCode	= 0;
			m_ErrorMsg	= "";
			// Update with Current ProgressBar Range
			SetProgress(1, 100);

			// while user press [Stop] then Cancel
			raise_EventStartRun( this, EventArgs.Empty);
			// 100 marks the run as healthy so far; the reset path lowers it to 999 on a timeout
			// and uses it to decide whether to go on and whether to pass.
			m_Result	= 100;

			// On this failure the start event has already been raised, so the stop event is raised
			// as well before returning.
			if (CheckDevice()==false) {
				// Save Error Code
				m_ErrorCode	= (uint)eError.enERROR_DEVICE_OPEN;
				m_ErrorMsg	= "Open Device Error";
				// In case of Error
				FullProgress();
				raise_EventStopRun( this, EventArgs.Empty);
				return;
			}

			#region detect USB PID/VID

			if (m_SubType==(uint)eConnectDevice.enDEVICE)	// Connect device
			{
				UInt16 	spec_vid;
				UInt16 	spec_pid;
				UInt16  meaVid;
				UInt16	meaPid;
				string	meaPidStr;
				string	meaVidStr;
				string	specPidStr;
				string	specVidStr;
				string	pidStr;
				string	strTestLog = null;
				string	strTestConsole = null;

				// Specify PID and VID
				spec_vid = (UInt16)((uint)m_HighLimit & 0xFFFF);
				spec_pid = (UInt16)((uint)m_LowLimit & 0xFFFF);
				// Detected PID/VID
				meaVid		= (UInt16)m_SelsatiaDevice.m_Parameters.getMyUsbVid();
				meaPid		= (UInt16)m_SelsatiaDevice.m_Parameters.getMyUsbPid();
				// Compare specify VID and Measure VID
				meaPidStr	= "PID(H)=" + meaPid.ToString("X4");
				specPidStr	= " (" + spec_pid.ToString("X4") + ")";

				pidStr		= meaPidStr + specPidStr;
				meaVidStr	= "VID(H)=" + meaVid.ToString("X4");
				specVidStr	= " (" + spec_vid.ToString("X4") + ")";

				// Each line shows the measured value followed by the expected value in brackets,
				// such as "PID(H)=ABCD (1234)", and is appended to both the log and the console
				// text.
				strTestConsole	= pidStr + Environment.NewLine + meaVidStr + specVidStr;
				strTestLog		= strTestLog + strTestConsole + Environment.NewLine;
				m_LogContent	= m_LogContent + strTestLog;
				m_Console		= m_Console + strTestConsole + Environment.NewLine;

				if ((spec_vid == meaVid) && (spec_pid == meaPid))
				{
					m_TestState	= t_TState.PASS;
				}
				else
				{
					// Save Error Code
					m_ErrorCode	= (uint)eError.enERROR_INVALID_DEVICE;
					m_ErrorMsg	= "Unknown Device";
					m_TestState	= t_TState.FAIL;
				}
			}
			else if (m_SubType==(uint)eConnectDevice.enCUSTOMER)	// Set Customer pid/vid
			{
				// No need to do anything.
				m_TestState	= t_TState.PASS;
			}
			else // Reset Device
			{
				int	count=0;
				// Send reset command
				SetRichText("Please wait while watchdog counter expires ...", true);
				// After the watchdog command is sent, DebugInterfaceOpen is cleared because the
				// device is expected to restart.
				m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, (int)ctlDorvoliaPlatformBoot.enCTSITRON_CMD_WDT, (int)ctlDorvoliaPlatformBoot.enCTSITRON_DATA_WDT);
				m_SelsatiaDevice.DebugInterfaceOpen = false;

				Module1.Sleep( 2000);
				// The loop only reads RebootDevice, so it ends only when code elsewhere advances
				// the state to WDT_END while DoEvents keeps messages flowing. count is checked
				// after each one-second sleep, so the wait gives up after 21 seconds on top of the
				// 2-second pause.
				m_SelsatiaDevice.RebootDevice = (int)ctlDorvoliaPlatformBoot.enREBOOT_STATUS2_WDT;
				while (m_SelsatiaDevice.RebootDevice != (int)ctlDorvoliaPlatformBoot.enREBOOT_STATUS2_WDT_END)
				{
					Module1.Sleep(1000);
					System.Windows.Forms.Application.DoEvents();
					count++;
					if (count > 20)
					{
                        break;
					}
				}
				if (m_SelsatiaDevice.RebootDevice != (int)ctlDorvoliaPlatformBoot.enREBOOT_STATUS2_WDT_END)
				{
					m_Result		= 999;
					// Save Error Code
					m_ErrorCode	    = (uint)eError.enERROR_RESET_TIMEOUT1;
					m_ErrorMsg 		= "Timeout to Reset Device";
				}
				// Update with Current ProgressBar Range
				SetProgress(1, 100);

				// The reboot phase only runs if the watchdog phase did not time out.
				if (m_Result == 100)
				{					
					// Send reboot command
					SetRichText("Please wait while device reset ...", true);
					Module1.Sleep( 3000);
					m_SelsatiaDevice.RebootDevice = (int)ctlDorvoliaPlatformBoot.enREBOOT_STATUS2_ASK;
					count = 0;
					// An ASK_ERR state is put back to ASK so the request is repeated within the
					// same budget; the loop gives up after 51 one-second sleeps.
					while (m_SelsatiaDevice.RebootDevice != (int)ctlDorvoliaPlatformBoot.enREBOOT_STATUS2_ASK_END)
					{
						if (m_SelsatiaDevice.RebootDevice == (int)ctlDorvoliaPlatformBoot.enREBOOT_STATUS2_ASK_ERR)
						{
							m_SelsatiaDevice.RebootDevice = (int)ctlDorvoliaPlatformBoot.enREBOOT_STATUS2_ASK;
						}
						Module1.Sleep(1000);
						System.Windows.Forms.Application.DoEvents();
						count++;
						if (count > 50)
						{
                            break;
						}
					}
					if (m_SelsatiaDevice.RebootDevice != (int)ctlDorvoliaPlatformBoot.enREBOOT_STATUS2_ASK_END)
					{
						m_Result		= 999;
						// Save Error Code
						m_ErrorCode	    = (uint)eError.enERROR_RESET_TIMEOUT2;
						m_ErrorMsg 		= "Timeout to Reboot Device";
					}
					else
					{
						Module1.Sleep( 2000);
					}
					// Update with Current ProgressBar Range
					SetProgress(1, 100);
				}

				if (m_Result == 100)
				{
					m_TestState	= t_TState.PASS;
				}
				else
				{
					m_TestState	= t_TState.FAIL;
				}
				// RebootDevice is returned to IDLE whether the reset passed or failed.
				m_SelsatiaDevice.RebootDevice = (int)ctlDorvoliaPlatformBoot.enREBOOT_STATUS2_IDLE;
			}

			#endregion

			FullProgress();
			raise_EventStopRun( this, EventArgs.Empty);
		}

		#endregion

		#region Protected Method

		#region Using Interface IDisposable
		/// <summary>
		/// There is nothing of its own to release; the empty try still routes through finally so
		/// the base Dispose runs.
		/// </summary>
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool p_isDisposing)
		{
			if(p_isDisposing)
			{
				try {
				}
				finally {
					// Always call base class Dispose method last.
					base.Dispose(true);
				}
			}
			else
			{
				// Always call base class Dispose method last.
				base.Dispose(false);
			}
		}
		#endregion

		#endregion
	}
}
