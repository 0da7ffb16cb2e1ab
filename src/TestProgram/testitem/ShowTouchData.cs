/*
 * Tool window that keeps the device's image readout on while it is open. Every 500 ms it asks for
 * one frame, adds it to per-pixel running sums and shows the max, min, mean and standard deviation
 * of the chosen view. Touch reports from the touch HID interface are handled in CatchTouch, which
 * keeps the last position of up to ten fingers and a scan timestamp widened to 32 bits. PreSetEnv
 * must run before the form is shown: it allocates the finger arrays UpdateLabels reads, turns
 * readout on, hooks the touch event and starts the timer. Closing the form undoes these steps in
 * reverse.
 */
using System;
using System.Windows.Forms;
using ct_device;

namespace BriteFen
{
    // Shows the touches of the device (finger X/Y, timestamps) and the statistics of its frames
    // (ShowType: 0 the frame, 1 the average, 2 the standard deviation of the frames; ShowRange 1: less the first frame).
    public partial class ShowTouchData : Form
    {
        /// <summary>
        /// Set this before PreSetEnv. True shows the touch label and the "Show Touch Data" title;
        /// false hides the label and titles the window "Show Gaussian".
        /// </summary>
        public bool m_Display;
        public int m_ShowData;
        public int m_ShowType;
        public int m_ShowRange;
        public double m_reg_max, m_reg_min, m_reg_mean, m_reg_std;
        public int[] m_finger_X_End, m_finger_Y_End;
        public uint m_TimeStamp16_End, m_TimeStamp32_End;
        public double m_TimeStampSec_End;

        private ct_device.SelsatiaDevice m_SelsatiaDevice;
        private UInt16[] m_Frame;
        /// <summary>
        /// Per-pixel sum, sum of squares and first frame. All are sized to the frame and reset
        /// together with m_NbFrames when the frame size changes.
        /// </summary>
        private double[] m_Sum, m_SumSq, m_First;
        private int m_NbFrames;
        private bool m_Stamped;

        private Label label_Frame;
        private Label label_Touch;
        private Button button_Close;
        private Timer timer_Frame;
        private System.ComponentModel.IContainer components;

        public ShowTouchData(ct_device.SelsatiaDevice p_SelsatiaDevice)
        {
            Module1.ConsoleShow("ShowTouchData::ShowTouchData()");
            m_SelsatiaDevice = p_SelsatiaDevice;
            InitializeComponent();
        }

        public void PreSetEnv()
        {
            TouchesContainer l_Old;
            Module1.ConsoleShow("ShowTouchData::PreSetEnv()");
            m_finger_X_End = new int[10];
            m_finger_Y_End = new int[10];
            m_TimeStamp16_End = 0;
            m_TimeStamp32_End = 0;
            m_TimeStampSec_End = 0;
            m_Stamped = false;
            m_reg_max = 0;
            m_reg_min = 0;
            m_reg_mean = 0;
            m_reg_std = 0;
            m_Frame = null;
            m_NbFrames = 0;
            this.label_Touch.Visible = m_Display;
            this.Text = m_Display ? "Show Touch Data" : "Show Gaussian";
            UpdateLabels();

            // image readout on while shown
            m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 5, 1);
            // the touches queued before are old: read them all first
            l_Old = new TouchesContainer(m_SelsatiaDevice.nTouchesMax);
            // The queue is drained before the hook below, so the first CatchTouch sees only
            // touches that arrive afterwards.
            while (m_SelsatiaDevice.ControllerGetTouches(l_Old)) { }
            l_Old.Dispose();
            m_SelsatiaDevice.m_HidTouch.EventNewData += new EventHandler(CatchTouch);
            this.timer_Frame.Start();
        }

        private void ShowTouchData_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.timer_Frame.Stop();
            // A new delegate to the same method compares equal, so this removes the handler added
            // in PreSetEnv.
            m_SelsatiaDevice.m_HidTouch.EventNewData -= new EventHandler(CatchTouch);
            m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 5, 0);
        }

        private void timer_Frame_Tick(object sender, EventArgs e)
        {
            int l_Size = m_SelsatiaDevice.FrameWidth * m_SelsatiaDevice.FrameHeight;
            double l_Value, l_Mean, l_Max, l_Min, l_Sum, l_SumSq;
            // With no frame size known yet there is nothing to read, and the arrays stay
            // unallocated.
            if (l_Size == 0)
                return;
            if (m_Frame == null || m_Frame.Length != l_Size)
            {
                m_Frame = new UInt16[l_Size];
                m_Sum = new double[l_Size];
                m_SumSq = new double[l_Size];
                m_First = new double[l_Size];
                m_NbFrames = 0;
            }
            m_SelsatiaDevice.ControllerGetImg(m_Frame);
            m_NbFrames++;
            l_Max = double.MinValue;
            l_Min = double.MaxValue;
            l_Sum = 0;
            l_SumSq = 0;
            for (int i = 0; i < l_Size; i++)
            {
                if (m_NbFrames == 1)
                    m_First[i] = m_Frame[i];
                m_Sum[i] += m_Frame[i];
                m_SumSq[i] += (double)m_Frame[i] * m_Frame[i];
                // The deviation is E[x²] − mean², clamped at 0 against rounding. For example, a
                // pixel reading 10 then 14 gives mean 12, E[x²] 148, variance 4 and std 2; with
                // ShowRange 1 the average view shows 12 − 10 = 2.
                l_Mean = m_Sum[i] / m_NbFrames;
                if (m_ShowType == 1)
                    l_Value = l_Mean;
                else if (m_ShowType == 2)
                    l_Value = Math.Sqrt(Math.Max(0, m_SumSq[i] / m_NbFrames - l_Mean * l_Mean));
                else
                    l_Value = m_Frame[i];
                if (m_ShowRange == 1 && m_ShowType != 2)
                    l_Value -= m_First[i];
                l_Max = Math.Max(l_Max, l_Value);
                l_Min = Math.Min(l_Min, l_Value);
                l_Sum += l_Value;
                l_SumSq += l_Value * l_Value;
            }
            // These are whole-frame statistics of the displayed values. l_Size is positive here,
            // so the starting MinValue and MaxValue are always replaced.
            m_reg_max = l_Max;
            m_reg_min = l_Min;
            m_reg_mean = l_Sum / l_Size;
            m_reg_std = Math.Sqrt(Math.Max(0, l_SumSq / l_Size - m_reg_mean * m_reg_mean));
            UpdateLabels();
        }

        public unsafe void CatchTouch(object Sender, EventArgs e)
        {
            TouchesContainer l_Touch = new TouchesContainer(m_SelsatiaDevice.nTouchesMax);
            try
            {
                if (!m_SelsatiaDevice.ControllerGetTouches(l_Touch))
                    return;
                // Report slot i maps to finger i+1 on screen, up to ten. Slots with finger_id 0
                // are skipped, and a touch whose tipSwitch is not 1 keeps its last position but
                // still updates the timestamp.
                for (int i = 0; i < l_Touch.nMax && i < 10; i++)
                {
                    OneTouch* l_One = l_Touch.touches + i;
                    if (l_One->finger_id == 0)
                        continue;
                    if (l_One->tipSwitch == 1)
                    {
                        // The position is scaled by 32767 and rounded to even at halves: x = 0.5
                        // gives 16383.5, stored as 16384.
                        m_finger_X_End[i] = (int)Math.Round(l_One->position.x * 32767);
                        m_finger_Y_End[i] = (int)Math.Round(l_One->position.y * 32767);
                    }
                    // scan time of the report (100 us), carried into 32 bits
                    uint l_Stamp16 = (UInt16)l_One->data;
                    // A stamp lower than the previous one means the 16-bit counter wrapped, so the
                    // upper half is bumped: previous 0xFFF0 and new 0x0010 give 0x10010. The first
                    // stamp after PreSetEnv never bumps.
                    if (m_Stamped && l_Stamp16 < m_TimeStamp16_End)
                        m_TimeStamp32_End += 0x10000;
                    m_TimeStamp32_End = (m_TimeStamp32_End & 0xFFFF0000) | l_Stamp16;
                    m_TimeStamp16_End = l_Stamp16;
                    // For example, a 32-bit stamp of 25000 gives 2.5000 s.
                    m_TimeStampSec_End = m_TimeStamp32_End / 10000.0;
                    m_Stamped = true;
                }
            }
            finally
            {
                l_Touch.Dispose();
            }
            UpdateLabels();
        }

        private void UpdateLabels()
        {
            string l_Text = "";
            this.label_Frame.Text = "Frames=" + m_NbFrames + Environment.NewLine
                + "Max=" + m_reg_max.ToString("F1") + ", Min=" + m_reg_min.ToString("F1") + Environment.NewLine
                + "Avg=" + m_reg_mean.ToString("F2") + ", StdDev=" + m_reg_std.ToString("F2");
            for (int i = 0; i < 10; i++)
            {
                l_Text += "Finger " + (i + 1) + ": X=" + m_finger_X_End[i] + ", Y=" + m_finger_Y_End[i] + Environment.NewLine;
            }
            l_Text += "Timestamp(16 bits)=" + m_TimeStamp16_End + ", (32 bits)=" + m_TimeStamp32_End + ", (sec)=" + m_TimeStampSec_End.ToString("F4");
            this.label_Touch.Text = l_Text;
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label_Frame = new System.Windows.Forms.Label();
            this.label_Touch = new System.Windows.Forms.Label();
            this.button_Close = new System.Windows.Forms.Button();
            this.timer_Frame = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // label_Frame
            // 
            this.label_Frame.Location = new System.Drawing.Point(12, 9);
            this.label_Frame.Name = "label_Frame";
            this.label_Frame.Size = new System.Drawing.Size(250, 48);
            // 
            // label_Touch
            // 
            this.label_Touch.Location = new System.Drawing.Point(12, 62);
            this.label_Touch.Name = "label_Touch";
            this.label_Touch.Size = new System.Drawing.Size(330, 170);
            // 
            // button_Close
            // 
            this.button_Close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Close.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_Close.Location = new System.Drawing.Point(273, 240);
            this.button_Close.Name = "button_Close";
            this.button_Close.Size = new System.Drawing.Size(75, 23);
            this.button_Close.TabIndex = 0;
            this.button_Close.Text = "Close";
            // 
            // timer_Frame
            // 
            this.timer_Frame.Interval = 500;
            this.timer_Frame.Tick += new System.EventHandler(this.timer_Frame_Tick);
            // 
            // ShowTouchData
            // 
            this.AcceptButton = this.button_Close;
            this.CancelButton = this.button_Close;
            this.ClientSize = new System.Drawing.Size(360, 275);
            this.Controls.Add(this.label_Frame);
            this.Controls.Add(this.label_Touch);
            this.Controls.Add(this.button_Close);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ShowTouchData";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Show Touch Data";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ShowTouchData_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
