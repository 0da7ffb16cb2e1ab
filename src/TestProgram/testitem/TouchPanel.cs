/*
 * Runs touch panel test items selected by subtype: timed calibration with optional
 * auto-calibration and flash save, a touch data dialog, X/Y and calibration values, a Gaussian
 * frame view, and manual DX/DY entry sent to the device. PrepareEnv needs to run before
 * calibration, because it caches the screen size, builds the hidden full-screen window and
 * dialogs, and creates the first drawing surface. Execute opens the debug interface around the
 * chosen routine and turns a return of exactly 100 into PASS. The limits set in SetupDesc are read
 * by the routines as mode switches, bit masks or divisors.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using VelvoTec;
using ct_device;
using BriteFen;

namespace testprogram.testitem
{
	// TouchPanel Testing Item
	public partial class TouchPanel : TestItem
	{
		#region Variable Declaration
		/// <summary>
		/// This starts as the graphics of the panel passed to PrepareEnv. open_window disposes it
		/// and replaces it with the full-screen window's graphics, and the calibration code treats
		/// null as a user cancel.
		/// </summary>
		public System.Drawing.Graphics	trackedTouchesGfx = null;
		/// <summary>
		/// Both brushes are only assigned in open_window, which Calibration calls before its
		/// drawing loop.
		/// </summary>
		public System.Drawing.Brush		myColorYellow;
		public System.Drawing.Brush		myColorRed;

		public ShowTouchData			ShowTouchData_wnd = null;
		public DxDyEntry				DxDyEntry_wnd = null;

		/// <summary>
		/// The screen sizes come from PrepareEnv and are reused whenever the full-screen window is
		/// rebuilt. The touch window sizes set text positions and are changed to the full-screen
		/// size in open_window.
		/// </summary>
		public int						ScreenWidth;
		public int						ScreenHeight;
		public int						touchWindowWidth;
		public int						touchWindowHeight;
		/// <summary>
		/// This is toggled on each calibration loop pass, so "Don't Touch" is drawn on every other
		/// pass and appears to blink.
		/// </summary>
		public bool						showmessage;
		#endregion
		// Constructor
		public TouchPanel(TestItem p_TestItem) : base(p_TestItem)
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
		public TouchPanel(UInt32 p_SubType,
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
		public TouchPanel(UInt32 p_SubType,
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
		public TouchPanel(UInt32 p_SubType,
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
		public TouchPanel(UInt32 p_SubType,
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
		public TouchPanel(UInt32 p_SubType) : base(p_SubType)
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
			Module1.ConsoleShow( "TouchPanel::SetupDesc()");
			m_XML_TestType	= "TouchPanel";
			if (p_SubType==0)	// Calibration
			{
				m_XML_TestName	= "Calibration";
				m_Type			= m_XML_TestType+"\t: "+ m_XML_TestName;
				m_Description	= "Calibration is intended to calibration touch panel";
			}
			else if (p_SubType==1)	// Show Touch Data
			{
				m_XML_TestName	= "Show Touch Data";
				m_Type			= m_XML_TestType+"\t: "+ m_XML_TestName;
				m_Description	= "Show Touch Data is intended to show touch finger information";
			}
			else if (p_SubType==2)	// Get X/Y Data
			{
				m_XML_TestName	= "Get X/Y Value";
				// For this subtype only, the displayed type name differs from m_XML_TestName.
				m_Type			= m_XML_TestType+"\t: "+ "Get X/Y/Calib Value";
				m_Description	= "Get X/Y/Calib Value is intended to get X0, Xn, Y0, Yn, CALIBRATION_A[n], CALIBRATION_B[n] values";
			}
			else if (p_SubType==3)	// Show Gaussian
			{
				m_XML_TestName	= "Show Gaussian";
				m_Type			= m_XML_TestType+"\t: "+ m_XML_TestName;
				m_Description	= "Show Gaussian is intended to show touch frame information";
			}
			else // DX/DY Manual
			{
				m_XML_TestName	= "DX/DY Manual";
				m_Type			= m_XML_TestType+"\t: "+ m_XML_TestName;
				m_Description	= "DX/DY Manual is intended to set DX, DY values in Flash";
			}

			m_SubType 		= p_SubType;

			// Default setting
			m_enConsole		= true;
			m_enLog			= true;

			// Limit
			m_LowLimit = 0.0;	// waiting time delay for calibration (second)
			if (p_SubType==0)
			{
				m_LowLimit	= 0.0; // 0 == AutoCal DontWriteToFlash after Calibration
			}
			if (p_SubType==1)
			{
				// ShowTouchInfo and ShowGaussian pass this to the dialog as the show mode and test
				// it against the max, min, average and standard-deviation masks to choose which
				// statistics to log.
				m_LowLimit	= 1.0; // 1 == Show Data0
			}
			if (p_SubType==4)
			{
				// DXDY_Manual divides the entered DX by m_LowLimit and the entered DY by
				// m_HighLimit, so these defaults of 1 leave the entries unscaled.
				m_HighLimit	= 1;	// 1 == UseNewData, 0 == UseHostValue
				m_LowLimit 	= 1;	// 1 == DontWriteToFlash after Calibration and AutoCal
			}
		}

		// Execute Test Item
		public override void Execute()
		{
			Module1.ConsoleShow( "TouchPanel::Execute()");
			// Setup ProgressBar Range
			ResetProgress(1, 5);
			// Reset Error Code
			m_ErrorCode	= 0;
			m_ErrorMsg	= "";
			// Update with Current ProgressBar Range
			SetProgress(1, 100);

			// This returns before any run event is raised, so on this path neither start nor stop
			// is sent.
			if (CheckDevice()==false) {
				// Save Error Code
				m_ErrorCode	= (uint)eError.enERROR_DEVICE_OPEN;
				m_ErrorMsg	= "Open Device Error";
				// In case of Error
				FullProgress();
				return;
			}

			// The prior debug interface state is kept so the interface is closed at the end only
			// if it was closed on entry.
			bool old_DebugInterfaceOpen = m_SelsatiaDevice.DebugInterfaceOpen;
			m_SelsatiaDevice.ControllerStartDebugInterface();

			raise_EventStartRun( this, EventArgs.Empty);
			Module1.Sleep( 200);
			#region Calibration
			if (m_SubType==0)	// Calibration
			{
				SetRichText("Calibration ...", true);
				m_Result	= Calibration();
			}
			else if (m_SubType==1)	// Show Touch Data
			{
				SetRichText("Show Touch Data ...", true);
				m_Result	= ShowTouchInfo();
			}
			else if (m_SubType==2)	// Get X/Y/Calib Data
			{
				SetRichText("Get X/Y/Calib Value ...", true);
				m_Result	= GetXYData();
			}
			else if (m_SubType==3)	// Show Gaussian
			{
				SetRichText("Show Gaussian ...", true);
				m_Result	= ShowGaussian();
			}
			else // DX/DY Manual
			{
				SetRichText("DX/DY Manual ...", true);
				m_Result	= DXDY_Manual();
			}

			if (m_Result==100)
			{
				m_TestState	= t_TState.PASS;
			}
			else
			{
				m_TestState	= t_TState.FAIL;
			}
			// m_Result is cleared once m_TestState holds the outcome.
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

		#region Investigation Method

		// Prepare Environment
		public override void PrepareEnv( Panel		BarTouches,
										 Form		myForm,
										 int		p_ScreenW,
										 int		p_ScreenH)
		{
			Module1.ConsoleShow( "TouchPanel::PrepareEnv()");
			ScreenWidth		= p_ScreenW;
			ScreenHeight	= p_ScreenH;
			touchWindowWidth	= BarTouches.Width;
			touchWindowHeight	= BarTouches.Height;
			// The panel graphics created here are replaced by the full-screen window's graphics
			// when open_window runs.
			trackedTouchesGfx	= BarTouches.CreateGraphics();
			trackedTouchesGfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			// The full-screen window, ShowTouchData and DxDyEntry are created hidden and owned by
			// myForm, so they can be shown later without being built again.
			m_SelsatiaDevice.m_FullScreen					= new FullScreen(ScreenWidth, ScreenHeight, true, 3);
			m_SelsatiaDevice.m_FullScreen.Owner			= myForm;
			m_SelsatiaDevice.m_FullScreen.Width			= ScreenWidth;
			m_SelsatiaDevice.m_FullScreen.Height			= ScreenHeight;
			m_SelsatiaDevice.m_FullScreen.TrackedTouches.Width	= ScreenWidth;
			m_SelsatiaDevice.m_FullScreen.TrackedTouches.Height	= ScreenHeight;
			m_SelsatiaDevice.m_FullScreen.Hide();

			ShowTouchData_wnd	= new ShowTouchData(m_SelsatiaDevice);
			ShowTouchData_wnd.Owner		= myForm;
			ShowTouchData_wnd.Hide();

			DxDyEntry_wnd		= new DxDyEntry(m_SelsatiaDevice);
			DxDyEntry_wnd.Owner			= myForm;
			DxDyEntry_wnd.Hide();
		}

		// Calibration
		public int Calibration()
		{
			bool old_DebugInterfaceOpen;
            Font myFont = null;
			Module1.ConsoleShow( "TouchPanel::Calibration()");
			// If the first auto-calibration fails, the method returns before the debug interface,
			// the font or the full-screen window are touched.
			if (m_LowLimit>0)
			{
				m_Result	= Ctrl_AutoCal(true);
				if (m_Result != 100.0)	// 100 means PASS
				{
					return ((int)m_Result);
				}
            }
            else
            {
				// Result PASS
				m_Result	= 100.0;
            }

			old_DebugInterfaceOpen	= m_SelsatiaDevice.DebugInterfaceOpen;
			// The debug interface is opened before the begin command (2, 255) is sent and restored
			// after the end command (0, 255).
			m_SelsatiaDevice.ControllerStartDebugInterface();
			// 1. Begin Calibration ...
			m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 2, 255);
			// define time to wait. stall a few msec.
			Module1.Sleep(100);
			// Run OpenWindow() to show prompt
			open_window();

			Module1.Sleep(500);
			// 2.Waiting Calibration ...
			UInt32 startTime;
			// The timed phase lasts 6 seconds; with a 400 ms sleep per pass, the loop draws about
			// 15 times before it ends.
			UInt32 calibrate_offset_in_seconds = 6;

			// Store the time for finding the time offset
			startTime = Module1.GetTickCount();

			showmessage = false;
			// Begin Calibration
			myFont = new Font("Arial", 50);
			while (Module1.GetTickCount() - startTime < calibrate_offset_in_seconds * 1000) {
				// Time Delay in Calibration
				Module1.Sleep(400);
				// A disposed full-screen window or a null drawing surface counts as a user cancel.
				// The result becomes 999 with the break error code and the loop exits early, but
				// the end command below is still sent.
				if (m_SelsatiaDevice.m_FullScreen.IsDisposed || trackedTouchesGfx == null) {
					m_Console		= m_Console + "User cancel action, calibration is fail." +Environment.NewLine;
					m_Result		= 999;
					// Save Error Code
					m_ErrorCode	    = (uint)eError.enERROR_CAL_BREAK;
					m_ErrorMsg 		= "User Cancel Action";
					break;
				}
				// Display Message
				trackedTouchesGfx.Clear(Color.Empty);
				trackedTouchesGfx.DrawString("Calibrating ...", myFont, myColorYellow, (float)(touchWindowWidth / 3.0), (float)(touchWindowHeight / 3.0));
				if (!showmessage) {
					trackedTouchesGfx.DrawString("Don't Touch", myFont, myColorRed, (float)(touchWindowWidth / 3.0), (float)(touchWindowHeight / 3.0 + 200));
					showmessage = true;
				} else {
					showmessage = false;
				}
			}
			// Without a flash save the window closes now; with one, it stays up to show "Save
			// Image ..." and is closed after the second auto-calibration.
			if (m_LowLimit<=0.0)	// Do not need to update flash
			{
				// Close window
				close_window();
				Module1.Sleep(500);
			}
			// 3. End Calibration and 4. AutoCal ...
			m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 0, 255);
			// define time to wait. stall a few msec.
			Module1.Sleep(100);
			if (!old_DebugInterfaceOpen)
			{
				m_SelsatiaDevice.ControllerStopDebugInterface();
			}

			// Calibration with Reload Data
			if (m_LowLimit>0)	// Update flash
			{
				// while cancel then done
				if (m_Result==100.0)
				{
					// The window is checked again because the user may have closed it after the
					// timed phase ended.
					if (m_SelsatiaDevice.m_FullScreen.IsDisposed || trackedTouchesGfx == null) {
						m_Console		= m_Console + "User cancel action, calibration is fail." +Environment.NewLine;
						m_Result		= 999;
						// Save Error Code
						m_ErrorCode	    = (uint)eError.enERROR_CAL_BREAK;
						m_ErrorMsg 		= "User Cancel Action";
					}
					else
					{
						// Display Message
						trackedTouchesGfx.Clear(Color.Empty);
						trackedTouchesGfx.DrawString("Calibrating ...", myFont, myColorYellow, (float)(touchWindowWidth / 3.0), (float)(touchWindowHeight / 3.0));
						trackedTouchesGfx.DrawString("Save Image ...", myFont, myColorRed, (float)(touchWindowWidth / 3.0), (float)(touchWindowHeight / 3.0 + 200));
						// The debug interface state is read again here because it was already
						// restored after the end command.
						old_DebugInterfaceOpen = m_SelsatiaDevice.DebugInterfaceOpen;
						m_SelsatiaDevice.ControllerStartDebugInterface();
						m_Result	= Ctrl_AutoCal(false);
						if (!old_DebugInterfaceOpen)
						{
							m_SelsatiaDevice.ControllerStopDebugInterface();
						}
					}
				}
				// Close window
				close_window();
			}
			// m_Result is 100 on success, 999 on cancel, or whatever the last auto-calibration
			// returned.
			myFont.Dispose();
			return ((int)m_Result);
		}
		// Open window
		public void open_window()
		{
            Font myFont = null;
			Module1.ConsoleShow( "TouchPanel::open_window()");
			myColorYellow	= Brushes.Yellow;
			myColorRed		= Brushes.Red;

			// full screen
			if (m_SelsatiaDevice.m_FullScreen.IsDisposed) {
				m_SelsatiaDevice.m_FullScreen	= new FullScreen(ScreenWidth, ScreenHeight, true, 3);
			}
			// The previous surface is disposed before the full-screen window's graphics take its
			// place.
			if (trackedTouchesGfx!=null)
			{
				trackedTouchesGfx.Dispose();
				trackedTouchesGfx = null;
			}
			trackedTouchesGfx = m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx;

			m_SelsatiaDevice.m_FullScreen.Show();
			m_SelsatiaDevice.m_FullScreen.BringToFront();
			m_SelsatiaDevice.m_FullScreen.trackedTouchesGfx.Clear(Color.Empty);

			touchWindowWidth	= m_SelsatiaDevice.m_FullScreen.Width;
			touchWindowHeight	= m_SelsatiaDevice.m_FullScreen.Height;
			// Display Message
			trackedTouchesGfx.Clear(Color.Empty);
			myFont = new Font("Arial", 50);
			trackedTouchesGfx.DrawString("Calibrating ...", myFont, myColorYellow, (float)(touchWindowWidth / 3.0), (float)(touchWindowHeight / 3.0));
			trackedTouchesGfx.DrawString("Don't Touch", myFont, myColorRed, (float)(touchWindowWidth / 3.0), (float)(touchWindowHeight / 3.0 + 200));
			showmessage = true;
			myFont.Dispose();
		}
		// Close window
		public void close_window()
		{
			Module1.ConsoleShow( "TouchPanel::close_window()");
			// Check full screen
			if (!m_SelsatiaDevice.m_FullScreen.IsDisposed)
			{
				m_SelsatiaDevice.m_FullScreen.Close();
			}
		}
		// Show Touch Information
		public int ShowTouchInfo()
		{
			string strMsg = null;

			Module1.ConsoleShow( "TouchPanel::ShowTouchInfo()");
			if (ShowTouchData_wnd== null)
			{
				ShowTouchData_wnd	= new ShowTouchData(m_SelsatiaDevice);
			}
			// The dialog is shown modally, so the values read after ShowDialog are those left when
			// the user closes it.
			ShowTouchData_wnd.m_Display = true;
			ShowTouchData_wnd.m_ShowData = (int)m_LowLimit;
			ShowTouchData_wnd.m_ShowType = (int)m_HighLimit;
			ShowTouchData_wnd.m_ShowRange = Module1.SafeParseInt(m_StrValue, 0);
			ShowTouchData_wnd.PreSetEnv();
			ShowTouchData_wnd.ShowDialog();
			// LowLimit PassOrFail
			if ((((int)m_LowLimit) & (int)ctlDorvoliaPlatformTouchInfo._details_mask_Max)==(int)ctlDorvoliaPlatformTouchInfo._details_mask_Max)
			{
				strMsg = "Processing_Max="+ShowTouchData_wnd.m_reg_max+Environment.NewLine;
				m_Console		= m_Console + strMsg;
				m_LogContent	= m_LogContent + strMsg;
			}
			if ((((int)m_LowLimit) & (int)ctlDorvoliaPlatformTouchInfo._details_mask_Min)==(int)ctlDorvoliaPlatformTouchInfo._details_mask_Min)
			{
				strMsg = "Processing_Min="+ShowTouchData_wnd.m_reg_min+Environment.NewLine;
				m_Console		= m_Console + strMsg;
				m_LogContent	= m_LogContent + strMsg;
			}
			if ((((int)m_LowLimit) & (int)ctlDorvoliaPlatformTouchInfo._details_mask_Avg)==(int)ctlDorvoliaPlatformTouchInfo._details_mask_Avg)
			{
				strMsg = "Processing_Avg="+ShowTouchData_wnd.m_reg_mean+Environment.NewLine;
				m_Console		= m_Console + strMsg;
				m_LogContent	= m_LogContent + strMsg;
			}
			if ((((int)m_LowLimit) & (int)ctlDorvoliaPlatformTouchInfo._details_mask_Std)==(int)ctlDorvoliaPlatformTouchInfo._details_mask_Std)
			{
				strMsg = "Processing_StdDev="+ShowTouchData_wnd.m_reg_std+Environment.NewLine;
				m_Console		= m_Console + strMsg;
				m_LogContent	= m_LogContent + strMsg;
			}
			// HighLimit PassOrFail
			for (int i=0; i<10; i++)
			{
				// All ten finger end positions are logged whatever the mask, numbered from 1.
				strMsg = "X_coord["+(i+1)+"]="+ShowTouchData_wnd.m_finger_X_End[i]+", Y_coord["+(i+1)+"]="+ShowTouchData_wnd.m_finger_Y_End[i]+Environment.NewLine;
				m_Console		= m_Console + strMsg;
				m_LogContent	= m_LogContent + strMsg;
			}
			strMsg = "Timestamp(16 bits)="+ShowTouchData_wnd.m_TimeStamp16_End+Environment.NewLine;
			m_Console		= m_Console + strMsg;
			m_LogContent	= m_LogContent + strMsg;
			strMsg = "Timestamp(32 bits)="+ShowTouchData_wnd.m_TimeStamp32_End+Environment.NewLine;
			m_Console		= m_Console + strMsg;
			m_LogContent	= m_LogContent + strMsg;
			strMsg = "Timestamp(sec)="+ShowTouchData_wnd.m_TimeStampSec_End+Environment.NewLine;
			m_Console		= m_Console + strMsg;
			m_LogContent	= m_LogContent + strMsg;
			// This always returns 100, so the subtype passes once the dialog closes.
			return(100);	// 0% ~ 100%
		}

		// Show Gaussian
		public int ShowGaussian()
		{
			string strMsg = null;

			Module1.ConsoleShow( "TouchPanel::ShowGaussian()");
			if (ShowTouchData_wnd== null)
			{
				ShowTouchData_wnd	= new ShowTouchData(m_SelsatiaDevice);
			}
			// This uses the same dialog as ShowTouchInfo, but with m_Display false, range 0 and a
			// fixed 280 by 160 size; only the masked statistics are logged afterwards.
			ShowTouchData_wnd.m_Display = false;
			ShowTouchData_wnd.m_ShowData = (int)m_LowLimit;
			ShowTouchData_wnd.m_ShowType = (int)m_HighLimit;
			ShowTouchData_wnd.m_ShowRange = 0;
			ShowTouchData_wnd.Width = 280;
			ShowTouchData_wnd.Height = 160;
			ShowTouchData_wnd.PreSetEnv();
			ShowTouchData_wnd.ShowDialog();
			// LowLimit PassOrFail
			if ((((int)m_LowLimit) & (int)ctlDorvoliaPlatformTouchInfo._details_mask_Max)==(int)ctlDorvoliaPlatformTouchInfo._details_mask_Max)
			{
				strMsg = "Processing_Max="+ShowTouchData_wnd.m_reg_max+Environment.NewLine;
				m_Console		= m_Console + strMsg;
				m_LogContent	= m_LogContent + strMsg;
			}
			if ((((int)m_LowLimit) & (int)ctlDorvoliaPlatformTouchInfo._details_mask_Min)==(int)ctlDorvoliaPlatformTouchInfo._details_mask_Min)
			{
				strMsg = "Processing_Min="+ShowTouchData_wnd.m_reg_min+Environment.NewLine;
				m_Console		= m_Console + strMsg;
				m_LogContent	= m_LogContent + strMsg;
			}
			if ((((int)m_LowLimit) & (int)ctlDorvoliaPlatformTouchInfo._details_mask_Avg)==(int)ctlDorvoliaPlatformTouchInfo._details_mask_Avg)
			{
				strMsg = "Processing_Avg="+ShowTouchData_wnd.m_reg_mean+Environment.NewLine;
				m_Console		= m_Console + strMsg;
				m_LogContent	= m_LogContent + strMsg;
			}
			if ((((int)m_LowLimit) & (int)ctlDorvoliaPlatformTouchInfo._details_mask_Std)==(int)ctlDorvoliaPlatformTouchInfo._details_mask_Std)
			{
				strMsg = "Processing_StdDev="+ShowTouchData_wnd.m_reg_std+Environment.NewLine;
				m_Console		= m_Console + strMsg;
				m_LogContent	= m_LogContent + strMsg;
			}
			return(100);	// 0% ~ 100%
		}

		// DXDY Manual
		public int DXDY_Manual()
		{
			int		iDx, iDy;
			double	rDx, rDy;
			Module1.ConsoleShow( "TouchPanel::DXDY_Manual()");
			if (DxDyEntry_wnd== null)
			{
				DxDyEntry_wnd	= new DxDyEntry(m_SelsatiaDevice);
			}
			if (m_SelsatiaDevice.m_FullScreen.IsDisposed) {
				m_SelsatiaDevice.m_FullScreen	= new FullScreen(ScreenWidth, ScreenHeight, true, 3);
			}
			// Both entries are limited to the range -100 to 100.
			DxDyEntry_wnd.Max_Width		= 100;
			DxDyEntry_wnd.Max_Height	= 100;
			DxDyEntry_wnd.Min_Width		= -100;
			DxDyEntry_wnd.Min_Height	= -100;
			DxDyEntry_wnd.ShowDialog();

			// hardware definition, dxdy register to pixel form
			rDx					= DxDyEntry_wnd.Input_Width;
			rDy					= DxDyEntry_wnd.Input_Height;
			// 999999.0 codes, UserCancel DXDY_Entry
			if (rDx==999999.0 || rDy==999999.0)
			{
				m_Console		= m_Console + "Warning: User cancel entry data !!"+Environment.NewLine;
				m_Result		= 999;
				// Save Error Code
				m_ErrorCode	    = (uint)eError.enERROR_ENTRY_CANCEL;
				m_ErrorMsg 		= "User cancel entry data";
			}
			else
			{
				// convert user input pixel to 16 bits of data
				iDx = (Int16)(int)((rDx/m_LowLimit) * (double)ctlDorvoliaPlatform2.USER_DEFINE_FACTOR_RANGE);
				iDy = (Int16)(int)((rDy/m_HighLimit) * (double)ctlDorvoliaPlatform2.USER_DEFINE_FACTOR_RANGE);
				if (iDx<0)
				{
					iDx += 0x00010000;
				}
				if (iDy<0)
				{
					iDy += 0x00010000;
				}
				m_Result	= Ctrl_DxDy((Int16)iDx, (Int16)iDy);
			}
			return ((int)m_Result);
		}

		// Check DXDY Model
		[return: MarshalAs(UnmanagedType.U1)]public bool Check_DXDY_Model()
		{
			int		lModel;
			string	strTmp = null;
			Module1.ConsoleShow( "TouchPanel::Check_DXDY_Model()");
			// check DXDY function or not
			strTmp	= m_SelsatiaDevice.firmwareId.ToString("X8").Substring(0,4);
			if( strTmp.Length>0 )
			{
				lModel = Convert.ToInt32(strTmp, 16);
			}
			else
			{
				lModel = 0;
			}
			uint prjver = m_SelsatiaDevice.firmwareId & 0x00000FFF;
			if ((prjver>=0x00c2 && lModel==0x052a) || lModel>0x052a)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		#endregion

		#region Protected Method

		#region Using Interface IDisposable
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool p_isDisposing)
		{
			if(p_isDisposing)
			{
				// This releases the drawing surface and both dialogs before base disposal; the
				// full-screen window belongs to m_SelsatiaDevice and is not disposed here.
				try {
					if (trackedTouchesGfx != null) trackedTouchesGfx.Dispose();
					if (ShowTouchData_wnd != null) ShowTouchData_wnd.Dispose();
					if (DxDyEntry_wnd != null) DxDyEntry_wnd.Dispose();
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
