/*
 * Builds a small fixed-size window with a "Please wait..." label above a progress bar. Both
 * controls are public, so callers can change the text or advance the bar, and the icon is loaded
 * from the form's resources.
 */
using System.Windows.Forms;
using System.Drawing;

namespace BriteFen
{
    public class PleaseWait : Form
    {
        public Label label1;
        public ProgressBar progressBar1;

        private System.ComponentModel.Container components = null;

        public PleaseWait()
        {
            this.InitializeComponent();
        }

        private void DisposeComponents()
        {
            if (this.components != null)
            {
                this.components.Dispose();
            }
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(PleaseWait));
            label1 = new Label();
            progressBar1 = new ProgressBar();
            SuspendLayout();
            label1.AutoSize = true;
            Point location;
            Point location2 = new Point(12, 9);
            label1.Location = location2;
            label1.Name = "label1";
            Size size = new Size(70, 13);
            label1.Size = size;
            label1.TabIndex = 3;
            label1.Text = "Please wait...";
            location = new Point(15, 36);
            progressBar1.Location = location;
            progressBar1.Name = "progressBar1";
            Size size2 = new Size(145, 23);
            progressBar1.Size = size2;
            progressBar1.TabIndex = 2;
            SizeF sizeF = new SizeF(6f, 13f);
            AutoScaleDimensions = sizeF;
            AutoScaleMode = AutoScaleMode.Font;
            Size size3 = new Size(177, 74);
            ClientSize = size3;
            Controls.Add(label1);
            Controls.Add(progressBar1);
            Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
            Name = "PleaseWait";
            Text = "Please Wait";
            ResumeLayout(false);
            PerformLayout();
        }

        protected override void Dispose(bool disposing)
        {
            // On the finalizer path (disposing false), the components container is left alone and
            // only the base form cleans up.
            if (!disposing)
            {
                base.Dispose(false);
                return;
            }
            try
            {
                this.DisposeComponents();
            }
            finally
            {
                base.Dispose(true);
            }
        }
    }
}
