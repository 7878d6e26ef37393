namespace MP_IMAGE_TOOL
{
    partial class Form1
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置 Managed 資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        /// <summary>
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.chipToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.amebaZToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.amebaDToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.amebaZ2ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.label_FilePath = new System.Windows.Forms.Label();
            this.textBox_FilePath = new System.Windows.Forms.TextBox();
            this.button_Browse = new System.Windows.Forms.Button();
            this.label_Addr = new System.Windows.Forms.Label();
            this.textBox_Addr = new System.Windows.Forms.TextBox();
            this.label_Len = new System.Windows.Forms.Label();
            this.textBox_Len = new System.Windows.Forms.TextBox();
            this.label_Baudrate = new System.Windows.Forms.Label();
            this.comboBox_baudrate = new System.Windows.Forms.ComboBox();
            this.label_FlashPin = new System.Windows.Forms.Label();
            this.comboBox_FlashPin = new System.Windows.Forms.ComboBox();
            this.checkBox_SkipSys = new System.Windows.Forms.CheckBox();
            this.checkBox_SkipWifi = new System.Windows.Forms.CheckBox();
            this.checkBox_Verification = new System.Windows.Forms.CheckBox();
            this.listBox_Device = new System.Windows.Forms.ListBox();
            this.button_Scan = new System.Windows.Forms.Button();
            this.button_Download = new System.Windows.Forms.Button();
            this.flowLayoutPanel_Progress = new System.Windows.Forms.FlowLayoutPanel();
            this.textBox_Log = new System.Windows.Forms.TextBox();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.chipToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(560, 24);
            this.menuStrip1.TabIndex = 0;
            // 
            // chipToolStripMenuItem
            // 
            this.chipToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.amebaZToolStripMenuItem,
            this.amebaDToolStripMenuItem,
            this.amebaZ2ToolStripMenuItem});
            this.chipToolStripMenuItem.Name = "chipToolStripMenuItem";
            this.chipToolStripMenuItem.Text = "Chip";
            // 
            // amebaZToolStripMenuItem
            // 
            this.amebaZToolStripMenuItem.Checked = true;
            this.amebaZToolStripMenuItem.Name = "amebaZToolStripMenuItem";
            this.amebaZToolStripMenuItem.Text = "AmebaZ";
            this.amebaZToolStripMenuItem.Click += new System.EventHandler(this.chipToolStripMenuItem_Click);
            // 
            // amebaDToolStripMenuItem
            // 
            this.amebaDToolStripMenuItem.Name = "amebaDToolStripMenuItem";
            this.amebaDToolStripMenuItem.Text = "AmebaD";
            this.amebaDToolStripMenuItem.Click += new System.EventHandler(this.chipToolStripMenuItem_Click);
            // 
            // amebaZ2ToolStripMenuItem
            // 
            this.amebaZ2ToolStripMenuItem.Name = "amebaZ2ToolStripMenuItem";
            this.amebaZ2ToolStripMenuItem.Text = "AmebaZ2";
            this.amebaZ2ToolStripMenuItem.Click += new System.EventHandler(this.chipToolStripMenuItem_Click);
            // 
            // label_FilePath
            // 
            this.label_FilePath.AutoSize = true;
            this.label_FilePath.Location = new System.Drawing.Point(12, 38);
            this.label_FilePath.Name = "label_FilePath";
            this.label_FilePath.Text = "Image";
            // 
            // textBox_FilePath
            // 
            this.textBox_FilePath.Location = new System.Drawing.Point(90, 35);
            this.textBox_FilePath.Name = "textBox_FilePath";
            this.textBox_FilePath.Size = new System.Drawing.Size(370, 22);
            this.textBox_FilePath.TabIndex = 1;
            // 
            // button_Browse
            // 
            this.button_Browse.Location = new System.Drawing.Point(468, 34);
            this.button_Browse.Name = "button_Browse";
            this.button_Browse.Size = new System.Drawing.Size(80, 24);
            this.button_Browse.TabIndex = 2;
            this.button_Browse.Text = "Browse";
            this.button_Browse.Click += new System.EventHandler(this.button_Browse_Click);
            // 
            // label_Addr
            // 
            this.label_Addr.AutoSize = true;
            this.label_Addr.Location = new System.Drawing.Point(12, 70);
            this.label_Addr.Name = "label_Addr";
            this.label_Addr.Text = "Address";
            // 
            // textBox_Addr
            // 
            this.textBox_Addr.Location = new System.Drawing.Point(90, 67);
            this.textBox_Addr.Name = "textBox_Addr";
            this.textBox_Addr.Size = new System.Drawing.Size(170, 22);
            this.textBox_Addr.TabIndex = 3;
            this.textBox_Addr.Text = "0x08000000";
            // 
            // label_Len
            // 
            this.label_Len.AutoSize = true;
            this.label_Len.Location = new System.Drawing.Point(290, 70);
            this.label_Len.Name = "label_Len";
            this.label_Len.Text = "Length";
            // 
            // textBox_Len
            // 
            this.textBox_Len.Location = new System.Drawing.Point(368, 67);
            this.textBox_Len.Name = "textBox_Len";
            this.textBox_Len.Size = new System.Drawing.Size(180, 22);
            this.textBox_Len.TabIndex = 4;
            this.textBox_Len.Text = "0x200000";
            // 
            // label_Baudrate
            // 
            this.label_Baudrate.AutoSize = true;
            this.label_Baudrate.Location = new System.Drawing.Point(12, 102);
            this.label_Baudrate.Name = "label_Baudrate";
            this.label_Baudrate.Text = "Baud rate";
            // 
            // comboBox_baudrate
            // 
            this.comboBox_baudrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBox_baudrate.Items.AddRange(new object[] {
            "115200",
            "128000",
            "153600",
            "230400",
            "380400",
            "460800",
            "500000",
            "921600",
            "1000000",
            "1382400",
            "1444400",
            "1500000",
            "2000000",
            "3000000",
            "4000000"});
            this.comboBox_baudrate.Location = new System.Drawing.Point(90, 99);
            this.comboBox_baudrate.Name = "comboBox_baudrate";
            this.comboBox_baudrate.Size = new System.Drawing.Size(170, 24);
            this.comboBox_baudrate.TabIndex = 5;
            this.comboBox_baudrate.SelectedIndex = 11;
            // 
            // label_FlashPin
            // 
            this.label_FlashPin.AutoSize = true;
            this.label_FlashPin.Location = new System.Drawing.Point(290, 102);
            this.label_FlashPin.Name = "label_FlashPin";
            this.label_FlashPin.Text = "Flash pin";
            // 
            // comboBox_FlashPin
            // 
            this.comboBox_FlashPin.Items.AddRange(new object[] {
            "PIN_A7_A12",
            "PIN_B6_B12"});
            this.comboBox_FlashPin.Location = new System.Drawing.Point(368, 99);
            this.comboBox_FlashPin.Name = "comboBox_FlashPin";
            this.comboBox_FlashPin.Size = new System.Drawing.Size(180, 24);
            this.comboBox_FlashPin.TabIndex = 6;
            this.comboBox_FlashPin.Text = "PIN_A7_A12";
            // 
            // checkBox_SkipSys
            // 
            this.checkBox_SkipSys.AutoSize = true;
            this.checkBox_SkipSys.Location = new System.Drawing.Point(15, 134);
            this.checkBox_SkipSys.Name = "checkBox_SkipSys";
            this.checkBox_SkipSys.TabIndex = 7;
            this.checkBox_SkipSys.Text = "Skip system";
            // 
            // checkBox_SkipWifi
            // 
            this.checkBox_SkipWifi.AutoSize = true;
            this.checkBox_SkipWifi.Location = new System.Drawing.Point(190, 134);
            this.checkBox_SkipWifi.Name = "checkBox_SkipWifi";
            this.checkBox_SkipWifi.TabIndex = 8;
            this.checkBox_SkipWifi.Text = "Skip wifi";
            // 
            // checkBox_Verification
            // 
            this.checkBox_Verification.AutoSize = true;
            this.checkBox_Verification.Location = new System.Drawing.Point(368, 134);
            this.checkBox_Verification.Name = "checkBox_Verification";
            this.checkBox_Verification.TabIndex = 9;
            this.checkBox_Verification.Text = "Verification";
            // 
            // listBox_Device
            // 
            this.listBox_Device.Location = new System.Drawing.Point(15, 166);
            this.listBox_Device.Name = "listBox_Device";
            this.listBox_Device.Size = new System.Drawing.Size(150, 116);
            this.listBox_Device.TabIndex = 10;
            // 
            // button_Scan
            // 
            this.button_Scan.Location = new System.Drawing.Point(15, 290);
            this.button_Scan.Name = "button_Scan";
            this.button_Scan.Size = new System.Drawing.Size(70, 28);
            this.button_Scan.TabIndex = 11;
            this.button_Scan.Text = "Scan";
            this.button_Scan.Click += new System.EventHandler(this.button_Scan_Click);
            // 
            // button_Download
            // 
            this.button_Download.Location = new System.Drawing.Point(90, 290);
            this.button_Download.Name = "button_Download";
            this.button_Download.Size = new System.Drawing.Size(75, 28);
            this.button_Download.TabIndex = 12;
            this.button_Download.Text = "Download";
            this.button_Download.Click += new System.EventHandler(this.button_Download_Click);
            // 
            // flowLayoutPanel_Progress
            // 
            this.flowLayoutPanel_Progress.AutoScroll = true;
            this.flowLayoutPanel_Progress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flowLayoutPanel_Progress.Location = new System.Drawing.Point(180, 166);
            this.flowLayoutPanel_Progress.Name = "flowLayoutPanel_Progress";
            this.flowLayoutPanel_Progress.Size = new System.Drawing.Size(368, 152);
            this.flowLayoutPanel_Progress.TabIndex = 13;
            // 
            // textBox_Log
            // 
            this.textBox_Log.Location = new System.Drawing.Point(15, 328);
            this.textBox_Log.Multiline = true;
            this.textBox_Log.Name = "textBox_Log";
            this.textBox_Log.ReadOnly = true;
            this.textBox_Log.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox_Log.Size = new System.Drawing.Size(533, 150);
            this.textBox_Log.TabIndex = 14;
            // 
            // Form1
            // 
            this.ClientSize = new System.Drawing.Size(560, 490);
            this.Controls.Add(this.textBox_Log);
            this.Controls.Add(this.flowLayoutPanel_Progress);
            this.Controls.Add(this.button_Download);
            this.Controls.Add(this.button_Scan);
            this.Controls.Add(this.listBox_Device);
            this.Controls.Add(this.checkBox_Verification);
            this.Controls.Add(this.checkBox_SkipWifi);
            this.Controls.Add(this.checkBox_SkipSys);
            this.Controls.Add(this.comboBox_FlashPin);
            this.Controls.Add(this.label_FlashPin);
            this.Controls.Add(this.comboBox_baudrate);
            this.Controls.Add(this.label_Baudrate);
            this.Controls.Add(this.textBox_Len);
            this.Controls.Add(this.label_Len);
            this.Controls.Add(this.textBox_Addr);
            this.Controls.Add(this.label_Addr);
            this.Controls.Add(this.button_Browse);
            this.Controls.Add(this.textBox_FilePath);
            this.Controls.Add(this.label_FilePath);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "MP_IMAGE_TOOL";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem chipToolStripMenuItem;
        public System.Windows.Forms.ToolStripMenuItem amebaZToolStripMenuItem;
        public System.Windows.Forms.ToolStripMenuItem amebaDToolStripMenuItem;
        public System.Windows.Forms.ToolStripMenuItem amebaZ2ToolStripMenuItem;
        private System.Windows.Forms.Label label_FilePath;
        public System.Windows.Forms.TextBox textBox_FilePath;
        private System.Windows.Forms.Button button_Browse;
        private System.Windows.Forms.Label label_Addr;
        public System.Windows.Forms.TextBox textBox_Addr;
        private System.Windows.Forms.Label label_Len;
        public System.Windows.Forms.TextBox textBox_Len;
        private System.Windows.Forms.Label label_Baudrate;
        public System.Windows.Forms.ComboBox comboBox_baudrate;
        private System.Windows.Forms.Label label_FlashPin;
        public System.Windows.Forms.ComboBox comboBox_FlashPin;
        public System.Windows.Forms.CheckBox checkBox_SkipSys;
        public System.Windows.Forms.CheckBox checkBox_SkipWifi;
        public System.Windows.Forms.CheckBox checkBox_Verification;
        private System.Windows.Forms.ListBox listBox_Device;
        private System.Windows.Forms.Button button_Scan;
        private System.Windows.Forms.Button button_Download;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel_Progress;
        private System.Windows.Forms.TextBox textBox_Log;
    }
}
