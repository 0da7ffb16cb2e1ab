/*
 * Either programs or compares the device's PID and VID in flash, depending on whether the subtype
 * is 0. Execute checks the device and opens the debug interface for the duration of the work. It
 * then calls UpdatePidVid or ComparePidVid and maps a result of exactly 100 to PASS and anything
 * else to FAIL.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using VelvoTec;
using ct_device;
using BriteFen;

namespace testprogram.testitem
{
	// Setup PID/VID Testing Item
	public partial class SetupPIDVID : TestItem
	{
		// Constructor
		public SetupPIDVID(TestItem p_TestItem) : base(p_TestItem)
		{
			// If SetupDesc throws, the base part is disposed before the exception is rethrown;
			// every constructor here does the same.
			try {
				SetupDesc(p_TestItem.SubType);
			}
			catch (Exception) {
				base.Dispose(true);
				throw;
			}
		}
		// Constructor
		public SetupPIDVID(UInt32 p_SubType,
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
		public SetupPIDVID(UInt32 p_SubType,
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
		public SetupPIDVID(UInt32 p_SubType,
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
		public SetupPIDVID(UInt32 p_SubType,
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
		public SetupPIDVID(UInt32 p_SubType) : base(p_SubType)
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
			Module1.ConsoleShow( "SetupPIDVID::SetupDesc()");
			m_XML_TestType	= "SetupPIDVID";
			// Only subtype 0 programs; every other value, not just 1, selects the compare
			// behaviour.
			if (p_SubType==0)	// Program PID VID
			{
				m_XML_TestName	= "Program PID/VID";
				m_Type			= m_XML_TestType+"\t: "+ m_XML_TestName;
				m_Description	= "Program PID/VID is intended to program PID/VID in flash";
			}
			else	// Compare PID VID
			{
				m_XML_TestName	= "Compare PID/VID";
				m_Type			= m_XML_TestType+"\t: "+ m_XML_TestName;
				m_Description	= "Compare PID/VID is intended to compare PID/VID in flash";
			}

			m_SubType 		= p_SubType;

			// Default setting
			m_enConsole		= true;
			m_enLog			= true;
		}

		// Execute Test Item
		public override void Execute()
		{
			bool		old_DebugInterfaceOpen;
			Module1.ConsoleShow( "SetupPIDVID::Execute()");
			// Setup ProgressBar Range
			ResetProgress(1, 14);
			// Reset Error Code
			m_ErrorCode	= 0;
			m_ErrorMsg	= "";
			// Update with Current ProgressBar Range
			SetProgress(1, 100);

			// This returns before any run event is raised, so on this path neither the start nor
			// the stop event is sent.
			if (CheckDevice()==false) {
				// Save Error Code
				m_ErrorCode	= (uint)eError.enERROR_DEVICE_OPEN;
				m_ErrorMsg	= "Open Device Error";
				// In case of Error
				FullProgress();
				return;
			}

			// The debug interface state is saved before it is started, so it is closed again only
			// if it was closed on entry; a caller that already had it open keeps it open.
			old_DebugInterfaceOpen = m_SelsatiaDevice.DebugInterfaceOpen;
			m_SelsatiaDevice.ControllerStartDebugInterface();

			raise_EventStartRun( this, EventArgs.Empty);
			Module1.Sleep( 200);
			#region Update PID VID

			// Program PID/VID
			if (m_SubType==0)
			{
				SetRichText("PID/VID Update to Flash ...", true);
				m_Result	= UpdatePidVid();
			}
			else
			{
				SetRichText("PID/VID Compare from Flash ...", true);
				m_Result	= ComparePidVid();
			}

			if (m_Result==100)
			{
				m_TestState	= t_TState.PASS;
			}
			else
			{
				m_TestState	= t_TState.FAIL;
			}
			// m_Result is cleared once m_TestState holds the outcome, so the value from this run
			// is not carried forward.
			m_Result	= 0;

            if (!old_DebugInterfaceOpen)
            {
			    m_SelsatiaDevice.ControllerStopDebugInterface();
			}

			#endregion
			FullProgress();
			raise_EventStopRun( this, EventArgs.Empty);
		}

		#endregion

		#region Protected Method

		#region Using Interface IDisposable
		/// <summary>
		/// There are no resources of its own to release; finally ensures the base Dispose still
		/// runs.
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
