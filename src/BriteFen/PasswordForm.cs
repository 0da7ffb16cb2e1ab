/*
 * Password prompt whose buttons set DialogResult directly. setTitle changes the prompt and maximum
 * length, and the caller reads getPasswordText and compares it.
 */
using System;
using System.Windows.Forms;

namespace BriteFen
{
    // Asks for a password; the caller compares it.
    public partial class PasswordForm : Form
    {
        private Label label_Title;
        private TextBox textBox_Password;
        private Button button_OK;
        private Button button_Cancel;

        public PasswordForm()
        {
            InitializeComponent();
        }

        public void setTitle(string p_Title, int p_MaxLength)
        {
            this.label_Title.Text = p_Title;
            this.textBox_Password.MaxLength = p_MaxLength;
        }

        public string getPasswordText()
        {
            return this.textBox_Password.Text;
        }

        private void InitializeComponent()
        {
            this.label_Title = new System.Windows.Forms.Label();
            this.textBox_Password = new System.Windows.Forms.TextBox();
            this.button_OK = new System.Windows.Forms.Button();
            this.button_Cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_Title
            // 
            this.label_Title.Location = new System.Drawing.Point(12, 12);
            this.label_Title.Name = "label_Title";
            this.label_Title.Size = new System.Drawing.Size(220, 18);
            this.label_Title.Text = "Enter PASSWORD ...";
            // 
            // textBox_Password
            // 
            this.textBox_Password.Location = new System.Drawing.Point(12, 36);
            this.textBox_Password.Name = "textBox_Password";
            this.textBox_Password.PasswordChar = '*';
            this.textBox_Password.Size = new System.Drawing.Size(220, 20);
            this.textBox_Password.TabIndex = 0;
            // 
            // button_OK
            // 
            this.button_OK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button_OK.Location = new System.Drawing.Point(76, 66);
            this.button_OK.Name = "button_OK";
            this.button_OK.Size = new System.Drawing.Size(75, 23);
            this.button_OK.TabIndex = 1;
            this.button_OK.Text = "OK";
            // 
            // button_Cancel
            // 
            this.button_Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_Cancel.Location = new System.Drawing.Point(157, 66);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(75, 23);
            this.button_Cancel.TabIndex = 2;
            this.button_Cancel.Text = "Cancel";
            // 
            // PasswordForm
            // 
            this.AcceptButton = this.button_OK;
            this.CancelButton = this.button_Cancel;
            this.ClientSize = new System.Drawing.Size(244, 100);
            this.Controls.Add(this.label_Title);
            this.Controls.Add(this.textBox_Password);
            this.Controls.Add(this.button_OK);
            this.Controls.Add(this.button_Cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswordForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SelsaTia GUI - Password";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
