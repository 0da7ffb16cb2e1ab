/*
 * Modal dialog that asks for DX and DY in millimetres, checks them against limits set by the
 * caller, and returns them in Input_Width and Input_Height. Both results stay 999999.0 unless OK
 * accepts both values. Each time the dialog becomes visible it resets the results, rebuilds the
 * range labels and reads the device's stored DX/DY from the random-access parameter memory for
 * display.
 */
using System;
using System.Windows.Forms;

namespace BriteFen
{
    // Asks DX and DY (mm) within Min..Max; shows the DX, DY registers of the device. 999999.0 on cancel.
    public partial class DxDyEntry : Form
    {
        /// <summary>
        /// Set these limits before showing the dialog. The labels are built from them on each show,
        /// and OK checks against them inclusively.
        /// </summary>
        public double Max_Width, Max_Height, Min_Width, Min_Height;
        public double Input_Width, Input_Height;

        private ct_device.SelsatiaDevice m_SelsatiaDevice;
        private Label label_Width;
        private TextBox textBox_Width;
        private Label label_Height;
        private TextBox textBox_Height;
        private Label label_Device;
        private Button button_OK;
        private Button button_Cancel;

        public DxDyEntry(ct_device.SelsatiaDevice p_SelsatiaDevice)
        {
            Module1.ConsoleShow("DxDyEntry::DxDyEntry()");
            m_SelsatiaDevice = p_SelsatiaDevice;
            InitializeComponent();
        }

        private void DxDyEntry_VisibleChanged(object sender, EventArgs e)
        {
            Byte[] l_Data = new Byte[4];
            if (!this.Visible)
                return;
            // The results are reset on every show, so closing from the title bar, which runs
            // neither button handler, still leaves 999999.0.
            Input_Width = 999999.0;
            Input_Height = 999999.0;
            this.label_Width.Text = "DX (mm) [" + Min_Width + " ~ " + Max_Width + "]";
            this.label_Height.Text = "DY (mm) [" + Min_Height + " ~ " + Max_Height + "]";
            // The parameter memory is opened before the read below. The 4 bytes hold two
            // big-endian signed 16-bit values: for example, bytes 0x01, 0x2C give DX=300, shown
            // raw with the scale divisor in brackets.
            m_SelsatiaDevice.openRandomAccessParameters();
            // DX, DY of the device (0x0208, 0x020A)
            if (m_SelsatiaDevice.readRandomAccessParameter(0x0208, l_Data))
                this.label_Device.Text = "Device DX=" + (short)((l_Data[0] << 8) | l_Data[1]) + ", DY=" + (short)((l_Data[2] << 8) | l_Data[3]) + " (1/" + (int)VelvoTec.ctlDorvoliaPlatform2.USER_DEFINE_FACTOR_RANGE + ")";
            else
                this.label_Device.Text = "Device DX/DY: read fail";
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            double l_Width, l_Height;
            // Both fields must parse and lie within their inclusive ranges. Otherwise the warning
            // shows and the dialog stays open with the previous results unchanged.
            if (!double.TryParse(this.textBox_Width.Text, out l_Width) || !double.TryParse(this.textBox_Height.Text, out l_Height)
                || l_Width < Min_Width || l_Width > Max_Width || l_Height < Min_Height || l_Height > Max_Height)
            {
                MessageBox.Show("Warning: DX/DY out of range !!", "Error Message");
                return;
            }
            Input_Width = l_Width;
            Input_Height = l_Height;
            this.DialogResult = DialogResult.OK;
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            Input_Width = 999999.0;
            Input_Height = 999999.0;
            this.DialogResult = DialogResult.Cancel;
        }

        private void InitializeComponent()
        {
            this.label_Width = new System.Windows.Forms.Label();
            this.textBox_Width = new System.Windows.Forms.TextBox();
            this.label_Height = new System.Windows.Forms.Label();
            this.textBox_Height = new System.Windows.Forms.TextBox();
            this.label_Device = new System.Windows.Forms.Label();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_Width
            // 
            this.label_Width.Location = new System.Drawing.Point(12, 12);
            this.label_Width.Name = "label_Width";
            this.label_Width.Size = new System.Drawing.Size(140, 18);
            // 
            // textBox_Width
            // 
            this.textBox_Width.Location = new System.Drawing.Point(160, 9);
            this.textBox_Width.Name = "textBox_Width";
            this.textBox_Width.Size = new System.Drawing.Size(80, 20);
            this.textBox_Width.TabIndex = 0;
            this.textBox_Width.Text = "0";
            // 
            // label_Height
            // 
            this.label_Height.Location = new System.Drawing.Point(12, 40);
            this.label_Height.Name = "label_Height";
            this.label_Height.Size = new System.Drawing.Size(140, 18);
            // 
            // textBox_Height
            // 
            this.textBox_Height.Location = new System.Drawing.Point(160, 37);
            this.textBox_Height.Name = "textBox_Height";
            this.textBox_Height.Size = new System.Drawing.Size(80, 20);
            this.textBox_Height.TabIndex = 1;
            this.textBox_Height.Text = "0";
            // 
            // label_Device
            // 
            this.label_Device.Location = new System.Drawing.Point(12, 66);
            this.label_Device.Name = "label_Device";
            this.label_Device.Size = new System.Drawing.Size(228, 18);
            // 
            // button_OK
            // 
            this.button_OK.Location = new System.Drawing.Point(84, 92);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 2;
            this.button_OK.Text = "OK";
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.Location = new System.Drawing.Point(165, 92);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 3;
            this.button_Cancel.Text = "Cancel";
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // DxDyEntry
            // 
            this.AcceptButton = this.button_OK;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(252, 127);
            this.Controls.Add(this.label_Width);
            this.Controls.Add(this.textBox_Width);
            this.Controls.Add(this.label_Height);
            this.Controls.Add(this.textBox_Height);
            this.Controls.Add(this.label_Device);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DxDyEntry";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SelsaTia GUI - DX/DY Manual";
            this.VisibleChanged += new System.EventHandler(this.DxDyEntry_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
