/*
 * Main window of a touch-controller test tool. It opens and closes a device reached through two
 * HID interfaces of m_SelsatiaDevice, shows its model, serial and IDs, and runs test batches or
 * golden-file creation through m_TestProgram, showing a pass, fail or running picture. WndProc is
 * the hub for device traffic: it forwards raw input to the touch interface, and it reacts to USB
 * arrival and removal by reconnecting or tearing the device down. While Module1.g_ProcessGoing is
 * set by a test or golden run, device-change messages are ignored except for a reboot handshake
 * carried in RebootDevice and the Module1.g_Input/g_Output_RebootDevice values. An advance button
 * covers the top row of buttons until the stored eight-character password is entered.
 */
using BriteFen;
using ct_device;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using Microsoft.Win32;
using System.IO;
using testprogram;


namespace BriteFen
{
    public partial class MainForm : Form
    {

        private Button StartAlgo;
        /// <summary>
        /// Ticks every 40 ms once enabled. CatchStartPToolRun and DisposeResources stop it, and
        /// CatchStopPToolRun restarts it.
        /// </summary>
        private System.Windows.Forms.Timer MainTimer;
        private ToolTip toolTip1;
        private System.ComponentModel.IContainer components;
        private RichTextBox richTextBox_Console;
        private TextBox textBox_Status;
        private TextBox textBox_Model;
        private Button button_Config;
        private Button button_Start;
        private Button button_Golden;
        private ProgressBar progressBar_Main;

        /// <summary>
        /// Device object shared by every handler. Its m_HidCustom and m_HidTouch interfaces must
        /// both be attached for the device to count as connected, and its firmwareId, hardwareId,
        /// serialNo and RebootDevice fields are read and reset here.
        /// </summary>
        SelsatiaDevice m_SelsatiaDevice;
        string m_XMLConfigPath;
        string m_SerialNumber;
        int m_HardwareId;

        int NPOINTS_HISTORY;
        private PointF[,] prevCoords;  // used for coordinates display

        private bool paintMode;

        private int kr;

        private Image trackedTouchesImg;
        private Graphics trackedTouchesGfx;
        private Graphics trackedTouchesGfxCopy;
        private SolidBrush myBrush;
        private Brush[] myColors;
        private Brush[] myBasicColors;
        private Brush[] myLum75Colors;
        private Brush[] myFluoColors;
        private Brush[] myVivaciousColors;
        private TouchesContainer m_Touches;
        private TouchesContainer m_prevTouches;
        private int r;
        private int c;
        private int idx;
        private int radius;
        private int ximage;
        private int yimage;
        private int zimage;

        PTool_Params PTool_Params_wnd;
        DeviceParameters DeviceParameters_wnd;
        bool connect_first_time; // one time

        private OpenFileDialog i_OpenFileDialog;

        public int touchWindowWidth;
        public int touchWindowHeight;
        public int touchPanelWidth;
        public int touchPanelHeight;
        int marginTouchWindow;
        int marginExtWindow;
        int ScreenWidth;
        int ScreenHeight;
        public bool ProVersion;

        private short rotation;
        /// <summary>
        /// Test engine used by Start and Golden. It also supplies m_DefinedBootTime, which sets how
        /// long WndProc waits before each reconnect, and the VID/PID values that let GetChipModel
        /// recognise a device whose firmware ID gives no model.
        /// </summary>
        testprogram.TestProgram m_TestProgram;
        public bool exit_loop;
        private Panel panel1;
        /// <summary>
        /// When non-empty, the file at this path is deleted during disposal.
        /// </summary>
        public string p_FilePath;
        public string ProBatchFile;
        private Button button1;
        private PictureBox pictureBox_pass;
        private PictureBox pictureBox_fail;
        private PictureBox pictureBox_run;
        private Button button2;
        private TextBox textBox_SN;
        private TextBox textBox_HWID;
        private Label label1;
        private Label label2;
        private Button button3;
        private CheckBox checkBox_Continue;

        private Button button_Advance;
        private Label label3;
        private TextBox textBox_XmlID2;

        private Label label4;
        private TextBox textBox_XmlID1;

        public string ProBatchFlag;
        public string ProBatchFlag2;

        /// <summary>
        /// Raised when m_TestProgram reports a run starting or stopping, after MainTimer has been
        /// stopped or restarted.
        /// </summary>
        public event EventHandler EventStartPToolMode;
        public event EventHandler EventStopPToolMode;


        /// <summary>
        /// Tears down in an order where each step still has what it needs. The file is deleted and
        /// the timer stopped first so it raises no further ticks, and handlers are detached from
        /// m_TestProgram. The custom HID thread is stopped before that interface is detached, and
        /// the debug interface is stopped only if the DSP is still marked running. Parameter access
        /// is closed before the device itself is disposed.
        /// </summary>
        private void DisposeResources(bool disposing)
        {
            if (this.p_FilePath != null)
            {
                if (this.p_FilePath.Length > 0)
                {
                    File.Delete(this.p_FilePath);
                }

                Module1.Sleep(200U);
            }

            this.MainTimer.Enabled = false;

            if (!this.DeviceParameters_wnd.IsDisposed)
            {
                this.DeviceParameters_wnd.Dispose();
            }

            if (m_TestProgram != null)
            {
                 // Removing with a new delegate works because delegates to the same method on the
                 // same instance compare equal; this keeps m_TestProgram from calling into a
                 // disposed form.
                 m_TestProgram.EventStartRun -= new EventHandler(this.CatchStartPToolRun);
                 m_TestProgram.EventStopRun -= new EventHandler(this.CatchStopPToolRun);
            }
            this.m_SelsatiaDevice.m_HidCustom.AbortThread();
            this.m_SelsatiaDevice.m_HidCustom.detachUsbDevice();

            // StartAlgo_Click's close branch and WndProc's disconnect branch set DSP_Stopped, so
            // the stop command is sent only when neither has already shut the DSP down.
            if (!Module1.DSP_Stopped)
            {
                this.m_SelsatiaDevice.ControllerStopDebugInterface();
            }

            this.m_SelsatiaDevice.closeRandomAccessParameters();
                        
            this.m_SelsatiaDevice.Dispose();

            if (this.components == null) return;
            this.components.Dispose();
        }
        /// <summary>
        /// Builds the fixed-size window: minimum and maximum size are both 565x550. The pass, fail
        /// and run pictures share location (14,159) and size, so refreshWindow shows one by
        /// toggling Visible. button_Advance is added to Controls before the Golden, Configuration
        /// and Change Password buttons, so it sits above them in z-order and, at the X that
        /// showAdvance gives it, spans their row.
        /// </summary>
        protected void InitializeComponent()
        {
            ComponentResourceManager resources = null;
            this.components = new System.ComponentModel.Container();
            resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.StartAlgo = new System.Windows.Forms.Button();
            this.MainTimer = new System.Windows.Forms.Timer(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.button_Config = new System.Windows.Forms.Button();
            this.button_Start = new System.Windows.Forms.Button();
            this.button_Golden = new System.Windows.Forms.Button();
            this.textBox_Model = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.textBox_SN = new System.Windows.Forms.TextBox();
            this.textBox_HWID = new System.Windows.Forms.TextBox();
            this.checkBox_Continue = new System.Windows.Forms.CheckBox();
            this.textBox_XmlID2 = new System.Windows.Forms.TextBox();
            this.textBox_XmlID1 = new System.Windows.Forms.TextBox();
            this.richTextBox_Console = new System.Windows.Forms.RichTextBox();
            this.textBox_Status = new System.Windows.Forms.TextBox();
            this.progressBar_Main = new System.Windows.Forms.ProgressBar();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox_pass = new System.Windows.Forms.PictureBox();
            this.pictureBox_fail = new System.Windows.Forms.PictureBox();
            this.pictureBox_run = new System.Windows.Forms.PictureBox();
            this.button2 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.button3 = new System.Windows.Forms.Button();
            this.button_Advance = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_pass)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_fail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_run)).BeginInit();
            this.SuspendLayout();
            // 
            // StartAlgo
            // 
            this.StartAlgo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.StartAlgo.Location = new System.Drawing.Point(14, 117);
            this.StartAlgo.Name = "StartAlgo";
            this.StartAlgo.Size = new System.Drawing.Size(96, 22);
            this.StartAlgo.TabIndex = 1;
            this.StartAlgo.Text = "OPEN";
            this.toolTip1.SetToolTip(this.StartAlgo, "Connect or disconnect the touch device");
            this.StartAlgo.UseVisualStyleBackColor = true;
            this.StartAlgo.Click += new System.EventHandler(this.StartAlgo_Click);
            // 
            // MainTimer
            // 
            this.MainTimer.Enabled = true;
            this.MainTimer.Interval = 40;
            this.MainTimer.Tick += new System.EventHandler(this.MainTimer_Tick);
            // 
            // button_Config
            // 
            this.button_Config.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.button_Config.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.button_Config.FlatAppearance.BorderSize = 3;
            this.button_Config.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.button_Config.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_Config.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_Config.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            this.button_Config.Location = new System.Drawing.Point(293, 9);
            this.button_Config.Name = "button_Config";
            this.button_Config.Size = new System.Drawing.Size(104, 32);
            this.button_Config.TabIndex = 78;
            this.button_Config.Text = "Configuration";
            this.toolTip1.SetToolTip(this.button_Config, "Configuration of the test items");
            this.button_Config.UseVisualStyleBackColor = false;
            this.button_Config.Click += new System.EventHandler(this.button_Config_Click);
            // 
            // button_Start
            // 
            this.button_Start.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_Start.Location = new System.Drawing.Point(402, 159);
            this.button_Start.Name = "button_Start";
            this.button_Start.Size = new System.Drawing.Size(137, 40);
            this.button_Start.TabIndex = 79;
            this.button_Start.Text = "START";
            this.toolTip1.SetToolTip(this.button_Start, "Start to test");
            this.button_Start.UseVisualStyleBackColor = true;
            this.button_Start.Click += new System.EventHandler(this.button_Start_Click);
            // 
            // button_Golden
            // 
            this.button_Golden.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.button_Golden.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.button_Golden.FlatAppearance.BorderSize = 3;
            this.button_Golden.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.button_Golden.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_Golden.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_Golden.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            this.button_Golden.Location = new System.Drawing.Point(14, 9);
            this.button_Golden.Name = "button_Golden";
            this.button_Golden.Size = new System.Drawing.Size(275, 32);
            this.button_Golden.TabIndex = 80;
            this.button_Golden.Text = "Make Open/Short and Noise Test Golden File";
            this.toolTip1.SetToolTip(this.button_Golden, "Make the golden sample file");
            this.button_Golden.UseVisualStyleBackColor = false;
            this.button_Golden.Click += new System.EventHandler(this.button_Golden_Click);
            // 
            // textBox_Model
            // 
            this.textBox_Model.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox_Model.Location = new System.Drawing.Point(116, 118);
            this.textBox_Model.Name = "textBox_Model";
            this.textBox_Model.ReadOnly = true;
            this.textBox_Model.Size = new System.Drawing.Size(173, 21);
            this.textBox_Model.TabIndex = 77;
            this.textBox_Model.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTip1.SetToolTip(this.textBox_Model, "Information of the touch device");
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.button1.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.button1.FlatAppearance.BorderSize = 3;
            this.button1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            this.button1.Location = new System.Drawing.Point(401, 9);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(139, 32);
            this.button1.TabIndex = 83;
            this.button1.Text = "Change Password";
            this.toolTip1.SetToolTip(this.button1, "Change default password");
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // textBox_SN
            // 
            this.textBox_SN.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox_SN.Location = new System.Drawing.Point(324, 118);
            this.textBox_SN.MaxLength = 8;
            this.textBox_SN.Name = "textBox_SN";
            this.textBox_SN.ReadOnly = true;
            this.textBox_SN.Size = new System.Drawing.Size(88, 21);
            this.textBox_SN.TabIndex = 88;
            this.textBox_SN.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTip1.SetToolTip(this.textBox_SN, "Serial Number of the touch device");
            // 
            // textBox_HWID
            // 
            this.textBox_HWID.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox_HWID.Location = new System.Drawing.Point(451, 117);
            this.textBox_HWID.MaxLength = 8;
            this.textBox_HWID.Name = "textBox_HWID";
            this.textBox_HWID.ReadOnly = true;
            this.textBox_HWID.Size = new System.Drawing.Size(88, 21);
            this.textBox_HWID.TabIndex = 89;
            this.textBox_HWID.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTip1.SetToolTip(this.textBox_HWID, "Hardware ID of the touch device");
            // 
            // checkBox_Continue
            // 
            this.checkBox_Continue.AutoSize = true;
            this.checkBox_Continue.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.checkBox_Continue.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.checkBox_Continue.FlatAppearance.BorderSize = 3;
            this.checkBox_Continue.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.checkBox_Continue.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBox_Continue.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(255)))));
            this.checkBox_Continue.Location = new System.Drawing.Point(14, 48);
            this.checkBox_Continue.Name = "checkBox_Continue";
            this.checkBox_Continue.Size = new System.Drawing.Size(145, 20);
            this.checkBox_Continue.TabIndex = 93;
            this.checkBox_Continue.Text = "Test fail will continue";
            this.toolTip1.SetToolTip(this.checkBox_Continue, "Choose, if test fail will continue");
            this.checkBox_Continue.UseVisualStyleBackColor = false;
            // 
            // textBox_XmlID2
            // 
            this.textBox_XmlID2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox_XmlID2.Location = new System.Drawing.Point(451, 91);
            this.textBox_XmlID2.MaxLength = 8;
            this.textBox_XmlID2.Name = "textBox_XmlID2";
            this.textBox_XmlID2.ReadOnly = true;
            this.textBox_XmlID2.Size = new System.Drawing.Size(88, 21);
            this.textBox_XmlID2.TabIndex = 96;
            this.textBox_XmlID2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTip1.SetToolTip(this.textBox_XmlID2, "Serial Number of the touch device");
            // 
            // textBox_XmlID1
            // 
            this.textBox_XmlID1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox_XmlID1.Location = new System.Drawing.Point(280, 92);
            this.textBox_XmlID1.MaxLength = 8;
            this.textBox_XmlID1.Name = "textBox_XmlID1";
            this.textBox_XmlID1.ReadOnly = true;
            this.textBox_XmlID1.Size = new System.Drawing.Size(88, 21);
            this.textBox_XmlID1.TabIndex = 98;
            this.textBox_XmlID1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTip1.SetToolTip(this.textBox_XmlID1, "Serial Number of the touch device");
            // 
            // richTextBox_Console
            // 
            this.richTextBox_Console.Location = new System.Drawing.Point(13, 213);
            this.richTextBox_Console.Name = "richTextBox_Console";
            this.richTextBox_Console.ReadOnly = true;
            this.richTextBox_Console.Size = new System.Drawing.Size(527, 205);
            this.richTextBox_Console.TabIndex = 75;
            this.richTextBox_Console.Text = "";
            // 
            // textBox_Status
            // 
            this.textBox_Status.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBox_Status.Location = new System.Drawing.Point(12, 481);
            this.textBox_Status.Name = "textBox_Status";
            this.textBox_Status.ReadOnly = true;
            this.textBox_Status.Size = new System.Drawing.Size(528, 21);
            this.textBox_Status.TabIndex = 76;
            this.textBox_Status.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // progressBar_Main
            // 
            this.progressBar_Main.Location = new System.Drawing.Point(12, 428);
            this.progressBar_Main.Name = "progressBar_Main";
            this.progressBar_Main.Size = new System.Drawing.Size(528, 17);
            this.progressBar_Main.TabIndex = 81;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlText;
            this.panel1.Location = new System.Drawing.Point(14, 373);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(122, 32);
            this.panel1.TabIndex = 82;
            this.panel1.Visible = false;
            // 
            // pictureBox_pass
            // 
            this.pictureBox_pass.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox_pass.Image")));
            this.pictureBox_pass.Location = new System.Drawing.Point(14, 159);
            this.pictureBox_pass.Name = "pictureBox_pass";
            this.pictureBox_pass.Size = new System.Drawing.Size(381, 40);
            this.pictureBox_pass.TabIndex = 84;
            this.pictureBox_pass.TabStop = false;
            // 
            // pictureBox_fail
            // 
            this.pictureBox_fail.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox_fail.Image")));
            this.pictureBox_fail.Location = new System.Drawing.Point(14, 159);
            this.pictureBox_fail.Name = "pictureBox_fail";
            this.pictureBox_fail.Size = new System.Drawing.Size(381, 40);
            this.pictureBox_fail.TabIndex = 85;
            this.pictureBox_fail.TabStop = false;
            // 
            // pictureBox_run
            // 
            this.pictureBox_run.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox_run.Image")));
            this.pictureBox_run.Location = new System.Drawing.Point(14, 159);
            this.pictureBox_run.Name = "pictureBox_run";
            this.pictureBox_run.Size = new System.Drawing.Size(381, 40);
            this.pictureBox_run.TabIndex = 94;
            this.pictureBox_run.TabStop = false;
            // 
            // button2
            // 
            this.button2.Enabled = false;
            this.button2.Location = new System.Drawing.Point(13, 77);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(528, 4);
            this.button2.TabIndex = 87;
            this.button2.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(417, 122);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(32, 13);
            this.label1.TabIndex = 90;
            this.label1.Text = "HW :";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(294, 122);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(28, 13);
            this.label2.TabIndex = 91;
            this.label2.Text = "SN :";
            // 
            // button3
            // 
            this.button3.Enabled = false;
            this.button3.Location = new System.Drawing.Point(12, 466);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(528, 4);
            this.button3.TabIndex = 92;
            this.button3.UseVisualStyleBackColor = true;
            // 
            // button_Advance
            // 
            this.button_Advance.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(128)))));
            this.button_Advance.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_Advance.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_Advance.ForeColor = System.Drawing.Color.White;
            this.button_Advance.Location = new System.Drawing.Point(26, 9);
            this.button_Advance.Name = "button_Advance";
            this.button_Advance.Size = new System.Drawing.Size(525, 32);
            this.button_Advance.TabIndex = 95;
            this.button_Advance.Text = "Advance Function";
            this.button_Advance.UseVisualStyleBackColor = true;
            this.button_Advance.Click += new System.EventHandler(this.button_Advance_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(383, 95);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(65, 13);
            this.label3.TabIndex = 97;
            this.label3.Text = "XMLS_ID2 :";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(212, 96);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(65, 13);
            this.label4.TabIndex = 99;
            this.label4.Text = "XMLS_ID1 :";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(557, 523);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.textBox_XmlID1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBox_XmlID2);
            this.Controls.Add(this.button_Advance);
            this.Controls.Add(this.checkBox_Continue);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox_HWID);
            this.Controls.Add(this.textBox_SN);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.pictureBox_fail);
            this.Controls.Add(this.pictureBox_pass);
            this.Controls.Add(this.pictureBox_run);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.progressBar_Main);
            this.Controls.Add(this.button_Golden);
            this.Controls.Add(this.button_Start);
            this.Controls.Add(this.button_Config);
            this.Controls.Add(this.textBox_Model);
            this.Controls.Add(this.textBox_Status);
            this.Controls.Add(this.richTextBox_Console);
            this.Controls.Add(this.StartAlgo);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(565, 550);
            this.MinimumSize = new System.Drawing.Size(565, 550);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SelsaTia GUI";
            this.Deactivate += new System.EventHandler(this.MainForm_Deactivate);
            this.SizeChanged += new System.EventHandler(this.MainForm_Resize);
            this.Activated += new System.EventHandler(this.MainForm_Activated);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_pass)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_fail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_run)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Handles window messages for device traffic. Raw input is forwarded only when both
        /// interfaces are attached, so input arriving while either is detached is dropped. The rest
        /// chooses between a reconnect branch and a disconnect branch. The trigger is either a real
        /// WM_DEVICECHANGE or a reboot request during a run, and a result code is written back into
        /// RebootDevice.
        /// </summary>
        protected override unsafe void WndProc(ref Message m)
        {
            bool isUsbDeviceNotification;
            int i;
            int j;
            bool isConnected;

            if (m.Msg == 0x00FF) // const int WM_INPUT = 0x00FF;
            {
                if (this.m_SelsatiaDevice.m_HidCustom.isDeviceAttached())
                {
                    if (this.m_SelsatiaDevice.m_HidTouch.isDeviceAttached())
                    {
                        // LParam is the raw-input handle; GetIF0Data takes it as a pointer, which
                        // is why the method is marked unsafe.
                        this.m_SelsatiaDevice.m_HidTouch.GetIF0Data(m.LParam.ToPointer());
                    }
                }
            }

            if (Module1.g_ProcessGoing == true)
            {
                // A pending request of 1 or 2 is copied into g_Input_RebootDevice and RebootDevice
                // becomes 55, which is above zero, so the check below runs the device branch on
                // this very message, whatever its type. Any other value returns early, so during a
                // run ordinary device-change messages pass through untouched. Example:
                // RebootDevice 2 gives g_Input 2 and RebootDevice 55. The reconnect branch runs,
                // RebootDevice ends as 22 or 23, and later messages take the early return.
                if (this.m_SelsatiaDevice.RebootDevice == 1 || this.m_SelsatiaDevice.RebootDevice == 2)
                {
                    Module1.g_Input_RebootDevice = this.m_SelsatiaDevice.RebootDevice;
                    this.m_SelsatiaDevice.RebootDevice = 55;
                }
                else
                {
                    base.WndProc(ref m);
                    return;
                }
            }
            // Outside a reboot request, arrival leads to reconnection and the other three listed
            // codes lead to the disconnect branch; any other message skips both.
            if ((m.Msg == 0x0219 && ((int)(m.WParam) == 0x00008000 || (int)(m.WParam) == 0x00008003 || (int)(m.WParam) == 0x00008004 || (int)(m.WParam) == 0x0018)) || // WM_DEVICECHANGE
                (Module1.g_ProcessGoing == true && this.m_SelsatiaDevice.RebootDevice > 0))
            {
                switch (m.WParam.ToInt32())
                {
                    case 0x8000://DBT_DEVICEARRIVAL: 
                        isUsbDeviceNotification = true;
                        break;
                    case 0x8004: //DBT_DEVICEREMOVECOMPLETE:
                        isUsbDeviceNotification = false;
                        break;
                    case 0x8003: //DBT_DEVICEQUERYREMOVE:
                        isUsbDeviceNotification = false;
                        break;
                    case 0x0018: //DBT_CONFIGCHANGED
                        isUsbDeviceNotification = false;
                        break;
                    default:
                        isUsbDeviceNotification = false;
                        break;
                }
                if (Module1.g_ProcessGoing == true && this.m_SelsatiaDevice.RebootDevice > 0)
                {
                    // Request 2 forces the reconnect branch whatever the message; request 1 takes
                    // the branch the message selects, which for anything but an arrival is the
                    // disconnect branch. The 99 written here is overwritten by whichever branch
                    // then runs.
                    if (Module1.g_Input_RebootDevice == 2)
                    {
                        isUsbDeviceNotification = true;
                    }
                    Module1.g_Output_RebootDevice = 99;                    
                }
                // Outside a reboot request, an arrival while both interfaces are already attached
                // changes nothing.
                if (isUsbDeviceNotification)
                {
                    // Device Connected
                    if (!this.m_SelsatiaDevice.m_HidCustom.isDeviceAttached() || !this.m_SelsatiaDevice.m_HidTouch.isDeviceAttached() ||
                        (Module1.g_ProcessGoing == true && this.m_SelsatiaDevice.RebootDevice > 0))
                    {
                        isConnected = false;
                        // At most two connection attempts. Each waits through one
                        // Module1.Sleep(500U) plus two more per unit of m_DefinedBootTime before
                        // calling connectDevice(false). With m_DefinedBootTime 3 that is seven
                        // sleeps per attempt, fourteen if the first attempt fails.
                        // updateModelStatus(2) is repeated between sleeps so the status boxes are
                        // refreshed while the thread is blocked.
                        for (i = 0; i < 2 && !isConnected; i += 1)
                        {
                            updateModelStatus(2); // status_message = 2 => Opening
                            Module1.Sleep(500U);
                            for (j = 0; j < this.m_TestProgram.m_DefinedBootTime; j += 1)
                            {
                                updateModelStatus(2); // status_message = 2 => Opening
                                Module1.Sleep(500U);
                                updateModelStatus(2); // status_message = 2 => Opening
                                Module1.Sleep(500U);                                
                            }
                            isConnected = connectDevice(false);
                        }
                        if (isConnected)
                        {
                            // Same bring-up sequence as the open branch of StartAlgo_Click, plus
                            // readConfig on the parameters window; DeviceBootReady records whether
                            // rx_usb succeeded.
                            Module1.DSP_Stopped = false;
                            this.m_SelsatiaDevice.m_HidTouch.RegisterIF0(this.Handle);
                            this.m_SelsatiaDevice.ControllerSendCommand(this.m_SelsatiaDevice.m_HidTouch, 0, 0xFF);
                            Module1.Sleep(100U);
                            this.m_SelsatiaDevice.ControllerSendCommand(this.m_SelsatiaDevice.m_HidTouch, 5, 1);
                            Module1.Sleep(100U);
                            this.m_SelsatiaDevice.m_HidCustom.enableStreaming();
                            Module1.Sleep(100U);
                            this.m_SelsatiaDevice.DeviceBootReady = updateMainForm();
                            this.m_SelsatiaDevice.ControllerSendCommand(this.m_SelsatiaDevice.m_HidTouch, 5, 0);
                            Module1.Sleep(100U);
                            DeviceParameters_wnd.readConfig();
                            this.StartAlgo.Text = "CLOSE";
                            updateModelStatus(3); // status_message = 3 => Loaded
                            function_GetXMLID();
                            // 22 reports a successful reconnect and 23 a failed one; either
                            // reaches RebootDevice at the end of this method only while a run is
                            // in progress.
                            Module1.g_Output_RebootDevice = 22;
                        }
                        else
                        {
                            Module1.DSP_Stopped = true;
                            updateModelStatus(0); // status_message = 0 => Open
                            this.StartAlgo.Text = "OPEN";
                            Module1.g_Output_RebootDevice = 23;
                        }
                    }
                }
                // Device Disconected
                else
                {
                    // Detaches each interface only if it is attached. The identity fields are
                    // zeroed so get_fwIdString returns an empty string and GetChipModel falls back
                    // to VID/PID matching, and 12 is reported.
                    updateModelStatus(1); // status_message = 1 => Closing
                    Module1.DSP_Stopped = true;
                    DeviceParameters_wnd.destroyConfig();
                    if (this.i_OpenFileDialog != null)
                    {
                        this.i_OpenFileDialog.Dispose();
                    };
                    this.m_XMLConfigPath = "";
                    if (this.m_SelsatiaDevice.m_HidCustom.isDeviceAttached())
                    {
                        this.m_SelsatiaDevice.m_HidCustom.AbortThread();
                        this.m_SelsatiaDevice.m_HidCustom.detachUsbDevice();
                    }
                    if (this.m_SelsatiaDevice.m_HidTouch.isDeviceAttached())
                    {
                        // For the touch interface, the random-access parameters are closed before
                        // its thread is stopped and it is detached.
                        this.m_SelsatiaDevice.closeRandomAccessParameters();
                        this.m_SelsatiaDevice.m_HidTouch.AbortThread();
                        this.m_SelsatiaDevice.m_HidTouch.detachUsbDevice();
                    }
                    this.m_SelsatiaDevice.firmwareId = 0U;
                    this.m_SelsatiaDevice.hardwareId = 0U;
                    this.m_SelsatiaDevice.serialNo = 0U;
                    this.m_SelsatiaDevice.m_Flash.isLegacy = false;
                    this.m_SelsatiaDevice.m_Flash.is16not32 = false;
                    this.m_SelsatiaDevice.DebugInterfaceOpen = false;
                    // status_message = 0 => Open
                    updateModelStatus(0);
                    this.StartAlgo.Text = "OPEN";
                    Module1.g_Output_RebootDevice = 12; // Disconnect OK
                }
            }

            // Writes the branch result back so the requester can read it from RebootDevice.
            // Because the value is no longer 1 or 2, later messages take the early return until a
            // new request is made.
            if (Module1.g_ProcessGoing == true)
            {
                this.m_SelsatiaDevice.RebootDevice = Module1.g_Output_RebootDevice;
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Toggles the device between opened and closed, using Module1.DSP_Stopped as the current
        /// state. The button is disabled for the whole call so a second click cannot start an
        /// overlapping open or close, and both exit paths re-enable it.
        /// </summary>
        private void StartAlgo_Click(object sender, EventArgs e)
        {
            this.m_SelsatiaDevice.RebootDevice = 0;
            this.StartAlgo.Enabled = false;

            this.m_SelsatiaDevice.m_HidTouch.WakeUp_Device();

            this.richTextBox_Console.Clear();
            this.progressBar_Main.Value = 0;
            // refreshWindow(99) hides all three result pictures; its default branch clears the
            // console and progress bar as well.
            refreshWindow(99);

            if (Module1.DSP_Stopped == true)
            {
                updateModelStatus(2); // status_message = 2 => Opening
                // connectDevice(true) is tried only when an interface is missing; if both are
                // attached the bring-up commands go to the existing connection.
                if (this.m_SelsatiaDevice.m_HidTouch.isDeviceAttached() != true ||
                    this.m_SelsatiaDevice.m_HidCustom.isDeviceAttached() != true)
                {
                    if (connectDevice(true) != true)
                    {
                        updateModelStatus(0); // status_message = 0 => Open
                        this.StartAlgo.Text = "OPEN";
                        this.StartAlgo.Enabled = true;
                        return;
                    }
                }

                // Bring-up: the device data is read through updateMainForm while readout is
                // enabled, then readout is turned off again with command 5, 0. Each step is
                // separated by Module1.Sleep(100U).
                this.m_SelsatiaDevice.m_HidTouch.RegisterIF0(this.Handle);
                this.m_SelsatiaDevice.ControllerSendCommand(this.m_SelsatiaDevice.m_HidTouch, 0, 0xFF); // Reset Streaming Dis/Enable Count
                Module1.Sleep(100U);
                this.m_SelsatiaDevice.ControllerSendCommand(this.m_SelsatiaDevice.m_HidTouch, 5, 1); // Enable Image Readout/Algo
                Module1.Sleep(100U);
                this.m_SelsatiaDevice.m_HidCustom.enableStreaming(); // Enable Custom HID data stream
                Module1.Sleep(100U);
                this.m_SelsatiaDevice.DeviceBootReady = updateMainForm();
                this.m_SelsatiaDevice.ControllerSendCommand(this.m_SelsatiaDevice.m_HidTouch, 5, 0);
                Module1.Sleep(100U);
                // DSP_Stopped is cleared only after bring-up, so the next click takes the close
                // branch.
                Module1.DSP_Stopped = false;
                updateMainForm();
                this.StartAlgo.Text = "CLOSE";
                updateModelStatus(3); // status_message = 3 => Loaded
                function_GetXMLID();

            }
            else
            {
                // status_message = 1 => Closing
                updateModelStatus(1);

                // Closing only sends command 1 with 0xFF and marks the DSP stopped. The HID
                // interfaces stay attached, so the next open skips connectDevice.
                this.m_SelsatiaDevice.ControllerSendCommand(this.m_SelsatiaDevice.m_HidTouch, 1, 0xFF);
                Module1.Sleep(100U);
                Module1.DSP_Stopped = true;
                this.StartAlgo.Text = "OPEN";
                updateModelStatus(0); // status_message = 0 => Open
            }

            this.StartAlgo.Enabled = true;
        }
        private void MainTimer_Tick(object sender, EventArgs e)
        {
        }
        private void updateTouches()
        {

        }
        /// <summary>
        /// Writes two lines to my_preferences under the common application data folder: the PID
        /// (the debug PID when seconddev is true) and then the VID. StreamWriter replaces any
        /// existing file, and the folder must already exist or the constructor throws.
        /// </summary>
        private void writePidVidToFile([MarshalAs(UnmanagedType.U1)] bool seconddev)
        {

            string filePath = null;
            StreamWriter streamWriter;
            string folder = null;

            string commonApplicationData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            commonApplicationData += "\\AlraVel";
            commonApplicationData += "\\SelsaTia GUI";
            folder = commonApplicationData;
            filePath = folder + "\\my_preferences";

            streamWriter = new StreamWriter(filePath);

            if (seconddev)
            {
                streamWriter.WriteLine(this.m_SelsatiaDevice.m_Parameters.getMyUsbPid_DBG());
            }
            else
            {
                streamWriter.WriteLine(this.m_SelsatiaDevice.m_Parameters.getMyUsbPid());
            }
            streamWriter.WriteLine(this.m_SelsatiaDevice.m_Parameters.getMyUsbVid());
            streamWriter.Close();
        }

        /// <summary>
        /// Returns whether rx_usb succeeded and calls ResizeArrays only in that case, so the arrays
        /// are resized only after a successful read.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool updateMainForm ()
        {
            var result = false;

            if (this.m_SelsatiaDevice.rx_usb())
            {
                this.m_SelsatiaDevice.ResizeArrays();
                result = true;
            }
            return result;
        }

        private void MainForm_Deactivate(object sender, System.EventArgs e)
        {
        }
        private void MainForm_Resize(object sender, System.EventArgs e)
        {
        }

        //Create event StartPToolMode
        protected void raise_EventStartPToolMode(object sender, EventArgs e)
        {
            // Copying the delegate to a local first means a subscriber removed between the null
            // check and the call cannot cause a null reference.
            var handler = this.EventStartPToolMode;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        //Create event StopPToolMode
        protected void raise_EventStopPToolMode(object sender, EventArgs e)
        {
            var handler = this.EventStopPToolMode;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// Handlers for m_TestProgram's run events: MainTimer is stopped for a run and restarted
        /// when it ends, and each event is forwarded with this form as sender.
        /// </summary>
        public void CatchStartPToolRun(object Sender, EventArgs e)
        {
            this.MainTimer.Enabled = false;
            raise_EventStartPToolMode(this, EventArgs.Empty);
        }

        public void CatchStopPToolRun(object Sender, EventArgs e)
        {
            this.MainTimer.Enabled = true;
            raise_EventStopPToolMode(this, EventArgs.Empty);
        }       
        
        /// <summary>
        /// Runs a full test batch synchronously on the UI thread. g_ProcessGoing is set first so
        /// WndProc ignores device-change messages, except reboot requests, while the batch runs.
        /// The open, config, golden and password buttons and the checkbox are disabled, and
        /// everything is restored and g_ProcessGoing cleared only after Execute returns.
        /// </summary>
        private void button_Start_Click(object sender, EventArgs e)
        {
            this.m_SelsatiaDevice.RebootDevice = 0;

            Module1.g_ProcessGoing = true;
            this.StartAlgo.Enabled = false;
            this.button_Start.Enabled = false;
            this.button_Config.Enabled = false;
            this.button_Golden.Enabled = false;
            this.button1.Enabled = false;

            // Shows the advance button again, covering the top-row buttons after each run.
            showAdvance(true);

            refreshWindow(9);

            // The checkbox value is copied into Module1.p_RunBatch_NoStop, which is also passed to
            // Execute.
            if(checkBox_Continue.Checked)
            {
                Module1.p_RunBatch_NoStop = true;
            }else
            {
                Module1.p_RunBatch_NoStop = false;
            }
            this.checkBox_Continue.Enabled = false;

            /// ScreenWidth ScreenHeight are parameters by the desktop size
            this.m_TestProgram.PrepareEnv(this.panel1, this, this.ScreenWidth, this.ScreenHeight);
            /// set the progress bar and the window console for messages status
            this.m_TestProgram.DefProgress(this.progressBar_Main, this.richTextBox_Console);
            this.m_TestProgram.StartLot("");
            /// batch file kit run
            this.m_TestProgram.Execute(true, Module1.p_RunBatchFile, Module1.p_RunBatch_NoStop);

            function_GetXMLID();

            // Only a final state of S_END counts as a pass; any other state shows the fail
            // picture.
            if (m_TestProgram.getState() == tPState.S_END)
            {
                refreshWindow(0);
            }
            else
            {
                refreshWindow(1);
            }

            this.StartAlgo.Enabled = true;
            this.button_Start.Enabled = true;
            this.button_Config.Enabled = true;
            this.button_Golden.Enabled = true;
            this.button1.Enabled = true;
            this.checkBox_Continue.Enabled = true;

            Module1.g_ProcessGoing = false;
            this.BringToFront();
            Application.DoEvents();

        }

        //this button makes the golden sample file
        private void button_Golden_Click(object sender, EventArgs e)
        {
            // Uses the same locking as button_Start_Click. The device is woken and the test
            // program reset before SaveGoldenFile, and the console is replaced with getConsole's
            // text. The pass picture is then shown whatever SaveGoldenFile did.
            this.m_SelsatiaDevice.RebootDevice = 0;
            Module1.g_ProcessGoing = true;
            this.StartAlgo.Enabled = false;
            this.button_Start.Enabled = false;
            this.button_Config.Enabled = false;
            this.button_Golden.Enabled = false;
            this.button1.Enabled = false;
            this.checkBox_Continue.Enabled = false;

            refreshWindow(9);

            // Wake up device before do Golden
            this.m_SelsatiaDevice.m_HidTouch.WakeUp_Device();

            m_TestProgram.Reset();

            m_TestProgram.SaveGoldenFile();
            richTextBox_Console.Text = m_TestProgram.getConsole();
            refreshWindow(0);

            this.StartAlgo.Enabled = true;
            this.button_Start.Enabled = true;
            this.button_Config.Enabled = true;
            this.button_Golden.Enabled = true;
            this.button1.Enabled = true;
            this.checkBox_Continue.Enabled = true;

            Module1.g_ProcessGoing = false;
            this.BringToFront();
            Application.DoEvents();
        }

        /// <summary>
        /// Status 0, 1 and 2 clear the identity boxes and show a fixed message, and any value below
        /// 3 also disables Start and Golden. Any value of 3 or more identifies the chip from the
        /// firmware ID and shows its model line and a connected message. Negative values skip the
        /// text changes but still disable the buttons.
        /// </summary>
        private void updateModelStatus(int status)
        {
            string versionID = null;
            uint modelid;
            string info = null;
            string msg = null;
            
            if (status == 1)
            {
                textBox_Model.Text = "";
                textBox_SN.Text = "";
                textBox_HWID.Text = "";
                textBox_XmlID1.Text = "";
                textBox_XmlID2.Text = "";
                textBox_Status.Text = "Closing ...";
            }
            else if (status == 2)
            {
                textBox_Model.Text = "";
                textBox_SN.Text = "";
                textBox_HWID.Text = "";
                textBox_XmlID1.Text = "";
                textBox_XmlID2.Text = "";
                textBox_Status.Text = "Opening ...";
            }
            else if (status == 0)
            {
                textBox_Model.Text = "";
                textBox_SN.Text = "";
                textBox_HWID.Text = "";
                textBox_XmlID1.Text = "";
                textBox_XmlID2.Text = "";
                textBox_Status.Text = "Unload device !";
            }

            if (status < 3)
            {
                textBox_Model.Refresh();
                textBox_SN.Refresh();
                textBox_HWID.Refresh();
                textBox_XmlID1.Refresh();
                textBox_XmlID2.Refresh();
                textBox_Status.Refresh();
                this.button_Start.Enabled = false;
                this.button_Golden.Enabled = false;
                this.button_Start.Refresh();
                this.button_Golden.Refresh();
            }
            else
            {
                modelid = GetChipModel();
                versionID = get_fwIdString();

                # region CHIP_T90X_S90X
                // These four models share one display: the firmware ID, plus the VID and PID as
                // four hex digits each. The ushort cast keeps only the low 16 bits, so 0x00012345
                // would print as 0x2345.
                if (modelid == (uint)Module1.E_DUT.DUT_E_T90X || modelid == (uint)Module1.E_DUT.DUT_E_T30X
                    || modelid == (uint)Module1.E_DUT.DUT_UNKNOW_0x0a45_0x7660_0x7661 || modelid == (uint)Module1.E_DUT.DUT_E_S20XX)
                {

                    info = "F/W ID : ";
                    info += versionID;

                    ushort usbvid = (ushort)this.m_SelsatiaDevice.m_Parameters.getMyUsbVid();
                    ushort usbpid = (ushort)this.m_SelsatiaDevice.m_Parameters.getMyUsbPid();

                    msg = "DUT (VID=0x" + usbvid.ToString("X4") + ", PID=0x" + usbpid.ToString("X4") + ") is connected !";
                }
                #endregion

                # region CHIP_P1X
                else if (modelid == (uint)Module1.E_DUT.DUT_E_P12_NOT_SUPPORT)
                {
                    info = "P12 F/W Version : ";
                    info += "00 00";

                    msg = "P12 is connected !";
                } 
                else if (modelid == (uint)Module1.E_DUT.DUT_E_P13)
                {
                    info = "P13 F/W ID : ";
                    info += versionID;

                    msg = "P13 is connected !";                    
                }
                else if (modelid == (uint)Module1.E_DUT.DUT_E_P14)
                {
                    info = "P14 F/W ID : ";
                    info += versionID;
                    msg = "P14 is connected !";                    
                } 
                else if (modelid == (uint)Module1.E_DUT.DUT_E_P20)
                {
                    info = "P20 F/W ID : ";
                    info += versionID;
                    msg = "P20 is connected !";                    
                }
                #endregion

                // If device can not identify
                else
                {
                    info = "Not Support";
                    msg = "UnKnow device !";
                }

                // Technology support control Start button
                if (modelid == 0 || modelid < (uint)Module1.E_DUT.DUT_E_P20)
                {
                    // Models that are zero or below DUT_E_P20 in Module1.E_DUT's ordering lock
                    // Start and Golden. Otherwise the buttons are enabled unless a run is in
                    // progress, in which case their state is left as it is.
                    this.button_Start.Enabled = false;
                    this.button_Golden.Enabled = false;
                }
                else if (!Module1.g_ProcessGoing)
                {                        
                    this.button_Start.Enabled = true;
                    this.button_Golden.Enabled = true;
                }
                this.button_Start.Refresh();
                this.button_Golden.Refresh();

                textBox_Model.Text = info;
                textBox_Status.Text = msg;
                textBox_Model.Refresh();
                textBox_Status.Refresh();

            }
        }

        #region GetChipModel

        /// <summary>
        /// Maps the dotted firmware string to a model. The revision suffix is cut at '(' and the
        /// rest trimmed and upper-cased, so 'T1.3.20 (r5)' becomes 'T1.3.20', giving DUT_E_P20.
        /// Exact matches are tested before the 'T1.4' substring and the generic rule (any 'T' and
        /// '.'), so 'T1.3.13' is P13, 'T1.4.05' is T90X and 'T1.3.15' is S20XX. Strings starting
        /// with S or X contain no 'T', since hex digits never do, and stay unknown, as does an
        /// empty string.
        /// </summary>
        private uint GetChipModel()
        {
            uint result;
            string version;

            result = (uint)Module1.E_DUT.DUT_E_UNKNOW;
            version = get_fwIdString();
            if (version.Length > 0)
            {
                int revisionStart = version.IndexOf('(');
                version = version.Substring(0, revisionStart).Trim().ToUpper();

                if (version == "T1.3.12")
                {
                    result = (uint)Module1.E_DUT.DUT_E_P12_NOT_SUPPORT;
                }
                else if (version == "T1.3.13")
                {
                    result = (uint)Module1.E_DUT.DUT_E_P13;
                }
                else if (version == "T1.3.14")
                {
                    result = (uint)Module1.E_DUT.DUT_E_P14;
                }
                else if (version == "T1.3.20")
                {
                    result = (uint)Module1.E_DUT.DUT_E_P20;
                }
                else if (version == "T1.3.30")
                {
                    result = (uint)Module1.E_DUT.DUT_E_T30X;
                }
                else if (version.IndexOf("T1.4") >= 0)
                {
                    result = (uint)Module1.E_DUT.DUT_E_T90X;
                }
                else if (version.IndexOf("T") >= 0 && version.IndexOf(".") >= 0)
                {
                    result = (uint)Module1.E_DUT.DUT_E_S20XX;
                }
            }

            // An unidentified device counts as DUT_UNKNOW_0x0a45_0x7660_0x7661 only when both
            // interfaces are attached and VID, PID and debug PID all equal m_TestProgram's defined
            // values; otherwise DUT_E_UNKNOW is returned.
            if (result == (uint)Module1.E_DUT.DUT_E_UNKNOW)
            {
                /// the unknown chip is identified by its VID and PIDs
                ushort usbvid = (ushort)this.m_SelsatiaDevice.m_Parameters.getMyUsbVid();
                ushort usbpid = (ushort)this.m_SelsatiaDevice.m_Parameters.getMyUsbPid();
                ushort usbpid_DBG = (ushort)this.m_SelsatiaDevice.m_Parameters.getMyUsbPid_DBG();
                if (this.m_SelsatiaDevice.m_HidCustom.isDeviceAttached() == true &&
                    this.m_SelsatiaDevice.m_HidTouch.isDeviceAttached() == true &&
                    usbvid == m_TestProgram.m_DefinedVID && usbpid == m_TestProgram.m_DefinedPID && usbpid_DBG == m_TestProgram.m_DefinedPID_DBG)
                {
                    result = (uint)Module1.E_DUT.DUT_UNKNOW_0x0a45_0x7660_0x7661;
                }
            }

            return result;
        }
        #endregion

        #region GetVersion
        /// <summary>
        /// Builds a string like 'T1.3.20 (r5)' from firmwareId, or returns an empty string when it
        /// is zero. With firmwareId 0x13201005 the eight-digit hex form is '13201005'. Digit 4 is
        /// '1', giving 'T'; digits 0 to 3 give '1', '.3', '.2' and '0'; and the low 12 bits are
        /// 0x005, printed as 'r5'.
        /// </summary>
        private string get_fwIdString()
        {
            string result;
            result = "";

            if (this.m_SelsatiaDevice.firmwareId != 0U)
            {
                string hexId = this.m_SelsatiaDevice.firmwareId.ToString("X8");
                uint fwBits;
                #region BIT_12_15_controlFW

                // Index 4 of the eight-digit hex string is the nibble at bits 12 to 15, since
                // index 0 holds bits 28 to 31.
                if (hexId[4].CompareTo('1') == 0)   // get bit 12~15 T:Switched-Mode S:Resistance
                {
                    result = "T";
                }
                else if (hexId[4].CompareTo('2') == 0)
                {
                    result = "S";
                }
                else
                {
                    result = "X";
                }
                /// dotify
                result += hexId[0].ToString();
                result += ("." + hexId[1].ToString());
                result += ("." + hexId[2].ToString());
                result += hexId[3].ToString();

                fwBits = this.m_SelsatiaDevice.firmwareId & 0xFFF; // get bit 0~11
                // The revision is printed in decimal, so low bits of 0xABC become r2748.
                result += (" (r" + fwBits.ToString() + ")");
                #endregion

            }

            return result;
        }

        /// <summary>
        /// Moves button_Advance to button_Golden's X, keeping its own Y, and shows or hides it.
        /// When shown it lies over the top row, so hiding it is what exposes Golden, Configuration
        /// and Change Password.
        /// </summary>
        private void showAdvance([MarshalAs(UnmanagedType.U1)] bool status)
        {
            System.Drawing.Point ptest = new System.Drawing.Point();
            ptest.X = this.button_Golden.Location.X;
            ptest.Y = this.button_Advance.Location.Y;
            this.button_Advance.Location = ptest;
            this.button_Advance.Visible = status;
            this.button_Advance.Refresh();
        }

        /// <summary>
        /// Hides all three result pictures, then shows one: 0 is pass, 1 is fail and 9 is running.
        /// Any other value shows none and clears the console and progress bar. DoEvents lets the
        /// change paint before the caller continues with blocking work.
        /// </summary>
        private void refreshWindow(int status)
        {
            this.pictureBox_run.Visible = false;
            this.pictureBox_pass.Visible = false;
            this.pictureBox_fail.Visible = false;
            switch (status)
            {
                case 0:
                    this.pictureBox_pass.Visible = true;
                    break;
                case 1:
                    this.pictureBox_fail.Visible = true;
                    break;
                case 9:
                    this.pictureBox_run.Visible = true;
                    break;
                default:
                    this.richTextBox_Console.Clear();
                    this.progressBar_Main.Value = 0;
                    break;
            }
            this.BringToFront();
            Application.DoEvents();
        }
        #endregion
        #region Dispose
        /// <summary>
        /// With disposing true, the device and file cleanup runs inside try so base.Dispose still
        /// runs if it throws. The finalizer path (false) skips that cleanup and only calls the
        /// base.
        /// </summary>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeResources(true);
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
        #endregion

        /// <summary>
        /// Shows the current eight-byte password in PasswordEntry. On OK, m_DefinedPSW is replaced
        /// with the first eight characters of the new text, each cast to a byte, so a character
        /// above 0xFF keeps only its low byte. Success shows the advance button again, so the new
        /// password is needed to uncover the buttons.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            int i;
            string old_psw;
            PasswordEntry PasswordEntry_wnd;
            char[] pbuf;

            refreshWindow(99);

            old_psw = "";
            for (i = 0; i < 8; i += 1)
            {
                old_psw += Convert.ToChar(this.m_SelsatiaDevice.m_DefinedPSW[i]);
            }

            PasswordEntry_wnd = new PasswordEntry();
            PasswordEntry_wnd.setOldPassword(old_psw);
            DialogResult dr = PasswordEntry_wnd.ShowDialog();
            this.BringToFront();
            Application.DoEvents();

            if (dr == DialogResult.OK)
            {
                this.m_SelsatiaDevice.m_DefinedPSW = new byte[8];

                pbuf = PasswordEntry_wnd.getPasswordText().ToCharArray(0, 8);
                for (i = 0; i < 8; i += 1)
                {
                    this.m_SelsatiaDevice.m_DefinedPSW[i] = (byte)pbuf[i];
                }
                MessageBox.Show("Change Password Successfully !!", "PASS", MessageBoxButtons.OK, MessageBoxIcon.Information);
                showAdvance(true);
            }
            else
            {
                MessageBox.Show("Warning: Fail change password !!", "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            PasswordEntry_wnd.Dispose();

        }

        /// <summary>
        /// Hides the advance button only when the dialog returns OK and its text equals the eight
        /// stored bytes read as characters. A shorter, longer or different entry, or Cancel, leaves
        /// button_Advance visible.
        /// </summary>
        private void button_Advance_Click(object sender, EventArgs e)
        {
            int i;
            string old_psw;
            PasswordForm PasswordForm_wnd;

            old_psw = null;
            PasswordForm_wnd = new PasswordForm();
            PasswordForm_wnd.setTitle("Enter PASSWORD ...", 8);
            DialogResult dr = PasswordForm_wnd.ShowDialog();
            this.BringToFront();
            Application.DoEvents();

            if (dr == DialogResult.OK)
            {
                old_psw = "";
                for (i = 0; i < 8; i += 1)
                {
                    old_psw += Convert.ToChar(this.m_SelsatiaDevice.m_DefinedPSW[i]);
                }

                if (old_psw == PasswordForm_wnd.getPasswordText())
                {
                    PasswordForm_wnd.Dispose();
                    showAdvance(false);
                    return;
                }

            }

            PasswordForm_wnd.Dispose();
            showAdvance(true);
        }
    }

}
