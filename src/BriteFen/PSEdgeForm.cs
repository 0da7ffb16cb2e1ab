/*
 * Edge-corner dialog. The constructor fills the eight boxes from the named file when one exists.
 * OK parses all eight boxes, copies them to the public fields and closes with OK. Cancel sets
 * m_PressEsc and closes.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace BriteFen
{
    // Edge corner shifts (pixels) of the four corners: entered, or loaded from the TXT file of the
    // StrValue (eight numbers DX0 DY0 DX1 DY1 DX2 DY2 DX3 DY3, separated by blanks, commas, semicolons or lines).
    public partial class PSEdgeForm : Form
    {
        public bool m_PressEsc;
        public float DX0, DX1, DX2, DX3, DY0, DY1, DY2, DY3;

        private Label label_Title;
        private Label[] label_Corner;
        private TextBox[] textBox_DX;
        private TextBox[] textBox_DY;
        private Button button_OK;
        private Button button_Cancel;

        public PSEdgeForm(string p_StrValue)
        {
            Module1.ConsoleShow("PSEdgeForm::PSEdgeForm()");
            InitializeComponent();
            m_PressEsc = false;
            if (p_StrValue != null && File.Exists(p_StrValue))
            {
                string[] l_Values = File.ReadAllText(p_StrValue).Split(new char[] { ' ', '\t', ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // Values are taken in pairs, so a file with 5 numbers fills corners 0 and 1 and
                // ignores the fifth. The remaining boxes keep "0", and entries are not checked
                // until OK.
                for (int i = 0; i < 4 && 2 * i + 1 < l_Values.Length; i++)
                {
                    this.textBox_DX[i].Text = l_Values[2 * i];
                    this.textBox_DY[i].Text = l_Values[2 * i + 1];
                }
            }
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            float[] l_DX = new float[4];
            float[] l_DY = new float[4];
            for (int i = 0; i < 4; i++)
            {
                // Parsing uses the current culture. The first bad corner aborts, leaving the
                // public fields unchanged and the dialog open.
                if (!float.TryParse(this.textBox_DX[i].Text, out l_DX[i]) || !float.TryParse(this.textBox_DY[i].Text, out l_DY[i]))
                {
                    MessageBox.Show("Warning: " + this.label_Corner[i].Text + " DX/DY is not a number !!", "Error Message");
                    return;
                }
            }
            // The public fields change only after all eight values have parsed.
            DX0 = l_DX[0]; DY0 = l_DY[0];
            DX1 = l_DX[1]; DY1 = l_DY[1];
            DX2 = l_DX[2]; DY2 = l_DY[2];
            DX3 = l_DX[3]; DY3 = l_DY[3];
            m_PressEsc = false;
            this.DialogResult = DialogResult.OK;
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            // Esc reaches here through CancelButton, so m_PressEsc is set for both the key and the
            // button.
            m_PressEsc = true;
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Rows are 28 pixels apart, and the tab order runs DX then DY along each row, 0 to 7,
        /// before OK and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            string[] l_Names = { "Top-Left", "Top-Right", "Bottom-Left", "Bottom-Right" };
            this.label_Title = new System.Windows.Forms.Label();
            this.label_Corner = new System.Windows.Forms.Label[4];
            this.textBox_DX = new System.Windows.Forms.TextBox[4];
            this.textBox_DY = new System.Windows.Forms.TextBox[4];
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_Title
            // 
            this.label_Title.Location = new System.Drawing.Point(12, 9);
            this.label_Title.Name = "label_Title";
            this.label_Title.Size = new System.Drawing.Size(300, 18);
            this.label_Title.Text = "Edge corner shift (pixel) :          DX          DY";
            // 
            // label_Corner, textBox_DX, textBox_DY
            // 
            for (int i = 0; i < 4; i++)
            {
                this.label_Corner[i] = new System.Windows.Forms.Label();
                this.label_Corner[i].Location = new System.Drawing.Point(12, 36 + 28 * i);
                this.label_Corner[i].Name = "label_Corner" + i;
                this.label_Corner[i].Size = new System.Drawing.Size(120, 18);
                this.label_Corner[i].Text = l_Names[i];
                this.textBox_DX[i] = new System.Windows.Forms.TextBox();
                this.textBox_DX[i].Location = new System.Drawing.Point(140, 33 + 28 * i);
                this.textBox_DX[i].Name = "textBox_DX" + i;
                this.textBox_DX[i].Size = new System.Drawing.Size(70, 20);
                this.textBox_DX[i].TabIndex = 2 * i;
                this.textBox_DX[i].Text = "0";
                this.textBox_DY[i] = new System.Windows.Forms.TextBox();
                this.textBox_DY[i].Location = new System.Drawing.Point(220, 33 + 28 * i);
                this.textBox_DY[i].Name = "textBox_DY" + i;
                this.textBox_DY[i].Size = new System.Drawing.Size(70, 20);
                this.textBox_DY[i].TabIndex = 2 * i + 1;
                this.textBox_DY[i].Text = "0";
                this.Controls.Add(this.label_Corner[i]);
                this.Controls.Add(this.textBox_DX[i]);
                this.Controls.Add(this.textBox_DY[i]);
            }
            // 
            // button_OK
            // 
            this.button_OK.Location = new System.Drawing.Point(134, 150);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 8;
            this.button_OK.Text = "OK";
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.Location = new System.Drawing.Point(215, 150);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 9;
            this.button_Cancel.Text = "Cancel";
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // PSEdgeForm
            // 
            this.AcceptButton = this.button_OK;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(304, 185);
            this.Controls.Add(this.label_Title);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PSEdgeForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SelsaTia GUI - Edge Corner";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
