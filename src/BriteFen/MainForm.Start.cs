/*
 * Builds the main window and loads the test program. The constructor creates the device and a test
 * program that shares it, hooks the start/stop events, and records the screen size and
 * command-line arguments. It then sets g_UpdateConfig when a file was named and calls
 * MainForm_Activated directly. MainForm_Activated acts only while g_UpdateConfig is set, and
 * clears it first. It replaces the test program with a fresh, re-hooked one, decrypts the chosen
 * file to a plain file, loads it, and deletes the plain copy. button_Config_Click shows the
 * parameters dialog and then runs the same reload.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ct_device;

namespace BriteFen
{
    public partial class MainForm
    {
        // args0: the test-program file to load, args1/args2: the batch flags.
        public MainForm(string args0, string args1, string args2)
        {
            Module1.ConsoleShow("MainForm::MainForm()");
            InitializeComponent();

            this.m_SelsatiaDevice = new SelsatiaDevice();
            this.m_SelsatiaDevice.m_DefinedPSW = new byte[] { 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38 }; // "12345678"

            this.m_TestProgram = new testprogram.TestProgram();
            // The test program, and the DeviceParameters window below, work on this same device
            // object.
            this.m_TestProgram.m_SelsatiaDevice = this.m_SelsatiaDevice;
            this.m_TestProgram.EventStartRun += new EventHandler(this.CatchStartPToolRun);
            this.m_TestProgram.EventStopRun += new EventHandler(this.CatchStopPToolRun);

            this.DeviceParameters_wnd = new DeviceParameters(this.m_SelsatiaDevice);
            // Metrics 0 and 1 are the primary screen's width and height in pixels.
            this.ScreenWidth = Module1.GetSystemMetrics(0);
            this.ScreenHeight = Module1.GetSystemMetrics(1);
            this.ProBatchFile = args0;
            this.ProBatchFlag = args1;
            this.ProBatchFlag2 = args2;
            this.connect_first_time = true;

            Module1.DSP_Stopped = true;
            updateModelStatus(0);
            showAdvance(true);

            // the program given on the command line is loaded now (activation needs a window manager on X)
            Module1.g_UpdateConfig = (args0.Length > 0);
            MainForm_Activated(this, EventArgs.Empty);
        }

        private void MainForm_Activated(object sender, EventArgs e)
        {
            if (Module1.g_UpdateConfig == false)
                return;
            Module1.g_UpdateConfig = false;

            if (this.PTool_Params_wnd != null)
            {
                // A non-empty new file name, set by Save As in the parameters dialog, wins over
                // the original file name.
                this.ProBatchFile = (this.PTool_Params_wnd.getNewFileName().Length > 0) ? this.PTool_Params_wnd.getNewFileName() : this.PTool_Params_wnd.getFileName();
            }

            // Removing a newly built delegate works because delegates compare by target and
            // method. This detaches the old program before it is disposed.
            this.m_TestProgram.EventStartRun -= new EventHandler(this.CatchStartPToolRun);
            this.m_TestProgram.EventStopRun -= new EventHandler(this.CatchStopPToolRun);
            this.m_TestProgram.Dispose();
            this.m_TestProgram = new testprogram.TestProgram();
            this.m_TestProgram.m_SelsatiaDevice = this.m_SelsatiaDevice;
            this.m_TestProgram.WindowHandle = this.Handle;
            this.m_TestProgram.EventStartRun += new EventHandler(this.CatchStartPToolRun);
            this.m_TestProgram.EventStopRun += new EventHandler(this.CatchStopPToolRun);

            // If decryption fails, the fresh empty program remains and the console text is left
            // unchanged.
            if (Module1.Decrypt_file(this.ProBatchFile) == true)
            {
                string s_FileName = Module1.Dec_fileName(this.ProBatchFile);
                FileStream fileStrm = new FileStream(s_FileName, FileMode.Open);
                try
                {
                    this.m_TestProgram.loadProgram(fileStrm);
                }
                finally
                {
                    // Runs even when loadProgram throws, so the decrypted copy is always closed
                    // and deleted.
                    fileStrm.Close();
                    File.Delete(s_FileName);
                }
                this.richTextBox_Console.Text = "Test program : " + this.m_TestProgram.getProgramName();
            }
        }

        private void button_Config_Click(object sender, EventArgs e)
        {
            // The dialog is created again once it has been closed and disposed.
            if (this.PTool_Params_wnd == null || this.PTool_Params_wnd.IsDisposed)
            {
                this.PTool_Params_wnd = new PTool_Params(this.m_SelsatiaDevice, this.richTextBox_Console, this.progressBar_Main);
            }
            this.PTool_Params_wnd.Preset(this.ProBatchFile);
            this.PTool_Params_wnd.ShowDialog();
            // This reloads only if something set g_UpdateConfig while the dialog was open.
            MainForm_Activated(this, EventArgs.Empty);
        }
    }
}
