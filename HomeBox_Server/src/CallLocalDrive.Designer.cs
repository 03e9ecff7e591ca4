namespace HomeBox_Server
{
    partial class CallLocalDrive
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 261);
            this.Name = "CallLocalDrive";
            this.Text = "CallLocalDrive";
            this.Load += new System.EventHandler(this.CallLocalDrive_Load);
            this.ResumeLayout(false);
        }
    }
}
