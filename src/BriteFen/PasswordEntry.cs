/*
 * Password-change dialog. OK closes with OK only when the old password matches the stored one, the
 * new one has exactly 8 characters and the confirmation is equal; otherwise it closes with Cancel.
 * The caller reads getPasswordText after OK.
 */
using System;
using System.Windows.Forms;

namespace BriteFen
{
    // Takes the old password and a new one of 8 characters, typed twice.
    public partial class PasswordEntry : Form
    {
        private Label label_Old;
        private Label label_New;
        private Label label_Confirm;
        private TextBox textBox_Old;
        private TextBox textBox_New;
        private TextBox textBox_Confirm;
        private Button button_OK;
        private Button button_Cancel;
        private string m_OldPassword;

        public PasswordEntry()
        {
            InitializeComponent();
        }

        public void setOldPassword(string p_Password)
        {
            m_OldPassword = p_Password;
        }

        public string getPasswordText()
        {
            return this.textBox_New.Text;
        }

        private void button_OK_Click(object sender, EventArgs e)
        {
            // Without setOldPassword, m_OldPassword stays null. TextBox.Text is never null, so the
            // first check then fails and the result is always Cancel.
            if (this.textBox_Old.Text == m_OldPassword && this.textBox_New.Text.Length == 8 && this.textBox_New.Text == this.textBox_Confirm.Text)
                this.DialogResult = DialogResult.OK;
            else
                this.DialogResult = DialogResult.Cancel;
        }

        private void InitializeComponent()
        {
            this.label_Old = new System.Windows.Forms.Label();
            this.label_New = new System.Windows.Forms.Label();
            this.label_Confirm = new System.Windows.Forms.Label();
            this.textBox_Old = new System.Windows.Forms.TextBox();
            this.textBox_New = new System.Windows.Forms.TextBox();
            this.textBox_Confirm = new System.Windows.Forms.TextBox();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_Old
            // 
            this.label_Old.Location = new System.Drawing.Point(12, 15);
            this.label_Old.Name = "label_Old";
            this.label_Old.Size = new System.Drawing.Size(110, 18);
            this.label_Old.Text = "Old password :";
            // 
            // label_New
            // 
            this.label_New.Location = new System.Drawing.Point(12, 41);
            this.label_New.Name = "label_New";
            this.label_New.Size = new System.Drawing.Size(110, 18);
            this.label_New.Text = "New password :";
            // 
            // label_Confirm
            // 
            this.label_Confirm.Location = new System.Drawing.Point(12, 67);
            this.label_Confirm.Name = "label_Confirm";
            this.label_Confirm.Size = new System.Drawing.Size(110, 18);
            this.label_Confirm.Text = "Confirm :";
            // 
            // textBox_Old
            // 
            this.textBox_Old.Location = new System.Drawing.Point(128, 12);
            this.textBox_Old.MaxLength = 8;
            this.textBox_Old.Name = "textBox_Old";
            this.textBox_Old.PasswordChar = '*';
            this.textBox_Old.Size = new System.Drawing.Size(120, 20);
            this.textBox_Old.TabIndex = 0;
            // 
            // textBox_New
            // 
            this.textBox_New.Location = new System.Drawing.Point(128, 38);
            this.textBox_New.MaxLength = 8;
            this.textBox_New.Name = "textBox_New";
            this.textBox_New.PasswordChar = '*';
            this.textBox_New.Size = new System.Drawing.Size(120, 20);
            this.textBox_New.TabIndex = 1;
            // 
            // textBox_Confirm
            // 
            this.textBox_Confirm.Location = new System.Drawing.Point(128, 64);
            this.textBox_Confirm.MaxLength = 8;
            this.textBox_Confirm.Name = "textBox_Confirm";
            this.textBox_Confirm.PasswordChar = '*';
            this.textBox_Confirm.Size = new System.Drawing.Size(120, 20);
            this.textBox_Confirm.TabIndex = 2;
            // 
            // button_OK
            // 
            this.button_OK.Location = new System.Drawing.Point(92, 96);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 3;
            this.button_OK.Text = "OK";
            this.button_OK.Click += new System.EventHandler(this.button_OK_Click);
            // 
            // button_Cancel
            // 
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(173, 96);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 4;
            this.button_Cancel.Text = "Cancel";
            // 
            // PasswordEntry
            // 
            this.AcceptButton = this.button_OK;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(262, 131);
            this.Controls.Add(this.label_Old);
            this.Controls.Add(this.label_New);
            this.Controls.Add(this.label_Confirm);
            this.Controls.Add(this.textBox_Old);
            this.Controls.Add(this.textBox_New);
            this.Controls.Add(this.textBox_Confirm);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswordEntry";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SelsaTia GUI - Change Password";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
