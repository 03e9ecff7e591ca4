namespace RalvoRio
{
    partial class Form1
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
            this.components = new System.ComponentModel.Container();
            this.userIDTextBox = new System.Windows.Forms.TextBox();
            this.userPasswordTextBox = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.serviceURLTB = new System.Windows.Forms.TextBox();
            this.drivePrefix = new System.Windows.Forms.TextBox();
            this.tbVolumnLable = new System.Windows.Forms.TextBox();
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.cbHomeCloudServer = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.versionLabel = new System.Windows.Forms.Label();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.UITimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // userIDTextBox
            // 
            this.userIDTextBox.Location = new System.Drawing.Point(20, 20);
            this.userIDTextBox.Name = "userIDTextBox";
            this.userIDTextBox.Size = new System.Drawing.Size(300, 20);
            this.userIDTextBox.TabIndex = 0;
            this.userIDTextBox.TextChanged += new System.EventHandler(this.userIDTextBox_TextChanged);
            // 
            // userPasswordTextBox
            // 
            this.userPasswordTextBox.Location = new System.Drawing.Point(20, 50);
            this.userPasswordTextBox.Name = "userPasswordTextBox";
            this.userPasswordTextBox.Size = new System.Drawing.Size(300, 20);
            this.userPasswordTextBox.TabIndex = 1;
            this.userPasswordTextBox.UseSystemPasswordChar = true;
            this.userPasswordTextBox.TextChanged += new System.EventHandler(this.userPasswordTextBox_TextChanged);
            this.userPasswordTextBox.Enter += new System.EventHandler(this.userPasswordTextBox_Enter);
            this.userPasswordTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.userPasswordTextBox_KeyPress);
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(20, 83);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(80, 20);
            this.label7.Text = "Service URL";
            // 
            // serviceURLTB
            // 
            this.serviceURLTB.Location = new System.Drawing.Point(100, 80);
            this.serviceURLTB.Name = "serviceURLTB";
            this.serviceURLTB.Size = new System.Drawing.Size(220, 20);
            this.serviceURLTB.TabIndex = 2;
            // 
            // drivePrefix
            // 
            this.drivePrefix.Location = new System.Drawing.Point(20, 110);
            this.drivePrefix.Name = "drivePrefix";
            this.drivePrefix.Size = new System.Drawing.Size(70, 20);
            this.drivePrefix.TabIndex = 3;
            // 
            // tbVolumnLable
            // 
            this.tbVolumnLable.Location = new System.Drawing.Point(100, 110);
            this.tbVolumnLable.Name = "tbVolumnLable";
            this.tbVolumnLable.Size = new System.Drawing.Size(220, 20);
            this.tbVolumnLable.TabIndex = 4;
            this.tbVolumnLable.Text = "HomeCloud Drive";
            // 
            // radioButton1
            // 
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new System.Drawing.Point(20, 140);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(140, 20);
            this.radioButton1.TabIndex = 5;
            this.radioButton1.TabStop = true;
            this.radioButton1.Text = "MySyncFolder";
            // 
            // radioButton2
            // 
            this.radioButton2.Location = new System.Drawing.Point(170, 140);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(150, 20);
            this.radioButton2.TabIndex = 6;
            this.radioButton2.Text = "MyCollection";
            // 
            // cbHomeCloudServer
            // 
            this.cbHomeCloudServer.Location = new System.Drawing.Point(20, 168);
            this.cbHomeCloudServer.Name = "cbHomeCloudServer";
            this.cbHomeCloudServer.Size = new System.Drawing.Size(300, 20);
            this.cbHomeCloudServer.TabIndex = 7;
            this.cbHomeCloudServer.Text = "HomeCloud server";
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(20, 198);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(300, 28);
            this.button1.TabIndex = 8;
            this.button1.Text = "Connect";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // versionLabel
            // 
            this.versionLabel.Location = new System.Drawing.Point(20, 236);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(300, 20);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenu = this.contextMenu1;
            this.notifyIcon1.Icon = System.Drawing.SystemIcons.Application;
            this.notifyIcon1.Text = "HomeCloud Drive";
            this.notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseClick);
            this.notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseDoubleClick);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItem3,
            this.menuItem4,
            this.menuItem2,
            this.menuItem1});
            this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 0;
            this.menuItem3.Text = "Show";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click_1);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 1;
            this.menuItem4.Text = "Open drive";
            this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click_1);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 2;
            this.menuItem2.Text = "Web page";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 3;
            this.menuItem1.Text = "Logout and exit";
            this.menuItem1.Visible = false;
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // UITimer
            // 
            this.UITimer.Interval = 1000;
            this.UITimer.Tick += new System.EventHandler(this.UITimer_Tick);
            // 
            // Form1
            // 
            this.ClientSize = new System.Drawing.Size(340, 266);
            this.Controls.Add(this.userIDTextBox);
            this.Controls.Add(this.userPasswordTextBox);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.serviceURLTB);
            this.Controls.Add(this.drivePrefix);
            this.Controls.Add(this.tbVolumnLable);
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.cbHomeCloudServer);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.versionLabel);
            this.Name = "Form1";
            this.Text = "HomeCloud Drive";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox userIDTextBox;
        private System.Windows.Forms.TextBox userPasswordTextBox;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox serviceURLTB;
        private System.Windows.Forms.TextBox drivePrefix;
        private System.Windows.Forms.TextBox tbVolumnLable;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.CheckBox cbHomeCloudServer;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label versionLabel;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.Timer UITimer;
    }
}
