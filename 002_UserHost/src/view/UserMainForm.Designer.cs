namespace UserHost.view
{
    partial class UserMainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UserMainForm));
            this.comCombo = new System.Windows.Forms.ComboBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabMonitor = new System.Windows.Forms.TabPage();
            this.livePlayer = new WebEye.StreamPlayerControl();
            this.tabConfig = new System.Windows.Forms.TabPage();
            this.tcpLabel = new System.Windows.Forms.Label();
            this.portLabel = new System.Windows.Forms.Label();
            this.portConPanel = new System.Windows.Forms.Panel();
            this.tcpConnPanel = new System.Windows.Forms.Panel();
            this.upperControlPanel = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.remoteConnectionIndicator = new System.Windows.Forms.Panel();
            this.remotePasswordLabel = new System.Windows.Forms.Label();
            this.remoteControlCB = new System.Windows.Forms.CheckBox();
            this.disconnectBtn = new System.Windows.Forms.Button();
            this.groupBox6 = new System.Windows.Forms.GroupBox();
            this.addressTextBox = new System.Windows.Forms.TextBox();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.videoRecordingBtn = new System.Windows.Forms.Button();
            this.connectBtn = new System.Windows.Forms.Button();
            this.videoRecordingsTooltip = new System.Windows.Forms.ToolTip(this.components);
            this.videoRecordingTT = new System.Windows.Forms.ToolTip(this.components);
            this.recordingsTT = new System.Windows.Forms.ToolTip(this.components);
            this.connectTT = new System.Windows.Forms.ToolTip(this.components);
            this.networkStatusTimer = new System.Windows.Forms.Timer(this.components);
            this.stopRecordingTT = new System.Windows.Forms.ToolTip(this.components);
            this.comPoller = new System.Windows.Forms.Timer(this.components);
            this.disconnectTT = new System.Windows.Forms.ToolTip(this.components);
            this.tabControl1.SuspendLayout();
            this.tabMonitor.SuspendLayout();
            this.upperControlPanel.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox6.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // comCombo
            // 
            this.comCombo.DisplayMember = "5";
            this.comCombo.FormattingEnabled = true;
            this.comCombo.Location = new System.Drawing.Point(6, 22);
            this.comCombo.Name = "comCombo";
            this.comCombo.Size = new System.Drawing.Size(65, 21);
            this.comCombo.TabIndex = 0;
            this.comCombo.ValueMember = "5";
            this.comCombo.SelectedIndexChanged += new System.EventHandler(this.comCombo_SelectedIndexChanged);
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            // 
            // tabControl1
            // 
            this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabControl1.Controls.Add(this.tabMonitor);
            this.tabControl1.Controls.Add(this.tabConfig);
            this.tabControl1.Location = new System.Drawing.Point(12, 70);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1248, 540);
            this.tabControl1.TabIndex = 9;
            // 
            // tabMonitor
            // 
            this.tabMonitor.Controls.Add(this.livePlayer);
            this.tabMonitor.Location = new System.Drawing.Point(4, 22);
            this.tabMonitor.Name = "tabMonitor";
            this.tabMonitor.Padding = new System.Windows.Forms.Padding(3);
            this.tabMonitor.Size = new System.Drawing.Size(1240, 514);
            this.tabMonitor.TabIndex = 0;
            this.tabMonitor.Text = "Monitor";
            this.tabMonitor.UseVisualStyleBackColor = true;
            // 
            // livePlayer
            // 
            this.livePlayer.ConnectionTimeout = System.TimeSpan.Parse("00:00:05");
            this.livePlayer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.livePlayer.FrameTimeout = System.TimeSpan.Parse("00:00:05");
            this.livePlayer.Location = new System.Drawing.Point(3, 3);
            this.livePlayer.Name = "livePlayer";
            this.livePlayer.Size = new System.Drawing.Size(1234, 508);
            this.livePlayer.TabIndex = 0;
            this.livePlayer.VideoOptions = null;
            this.livePlayer.VideoUri = null;
            // 
            // tabConfig
            // 
            this.tabConfig.Location = new System.Drawing.Point(4, 22);
            this.tabConfig.Name = "tabConfig";
            this.tabConfig.Padding = new System.Windows.Forms.Padding(3);
            this.tabConfig.Size = new System.Drawing.Size(1240, 514);
            this.tabConfig.TabIndex = 2;
            this.tabConfig.Text = "Configure";
            this.tabConfig.UseVisualStyleBackColor = true;
            // 
            // tcpLabel
            // 
            this.tcpLabel.AutoSize = true;
            this.tcpLabel.Location = new System.Drawing.Point(520, 10);
            this.tcpLabel.Name = "tcpLabel";
            this.tcpLabel.Size = new System.Drawing.Size(58, 13);
            this.tcpLabel.TabIndex = 3;
            this.tcpLabel.Text = "Video TCP";
            // 
            // portLabel
            // 
            this.portLabel.AutoSize = true;
            this.portLabel.Location = new System.Drawing.Point(77, 10);
            this.portLabel.Name = "portLabel";
            this.portLabel.Size = new System.Drawing.Size(47, 13);
            this.portLabel.TabIndex = 2;
            this.portLabel.Text = "485 Port";
            // 
            // portConPanel
            // 
            this.portConPanel.BackColor = System.Drawing.Color.Red;
            this.portConPanel.Location = new System.Drawing.Point(90, 27);
            this.portConPanel.Name = "portConPanel";
            this.portConPanel.Size = new System.Drawing.Size(16, 16);
            this.portConPanel.TabIndex = 0;
            // 
            // tcpConnPanel
            // 
            this.tcpConnPanel.BackColor = System.Drawing.Color.Red;
            this.tcpConnPanel.Location = new System.Drawing.Point(536, 34);
            this.tcpConnPanel.Name = "tcpConnPanel";
            this.tcpConnPanel.Size = new System.Drawing.Size(16, 16);
            this.tcpConnPanel.TabIndex = 1;
            this.tcpConnPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.tcpConnPanel_Paint);
            // 
            // upperControlPanel
            // 
            this.upperControlPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.upperControlPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.upperControlPanel.Controls.Add(this.groupBox1);
            this.upperControlPanel.Controls.Add(this.disconnectBtn);
            this.upperControlPanel.Controls.Add(this.tcpLabel);
            this.upperControlPanel.Controls.Add(this.tcpConnPanel);
            this.upperControlPanel.Controls.Add(this.groupBox6);
            this.upperControlPanel.Controls.Add(this.groupBox5);
            this.upperControlPanel.Controls.Add(this.videoRecordingBtn);
            this.upperControlPanel.Controls.Add(this.connectBtn);
            this.upperControlPanel.Location = new System.Drawing.Point(0, 0);
            this.upperControlPanel.Name = "upperControlPanel";
            this.upperControlPanel.Size = new System.Drawing.Size(1264, 64);
            this.upperControlPanel.TabIndex = 11;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.remoteConnectionIndicator);
            this.groupBox1.Controls.Add(this.remotePasswordLabel);
            this.groupBox1.Controls.Add(this.remoteControlCB);
            this.groupBox1.Location = new System.Drawing.Point(143, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(131, 56);
            this.groupBox1.TabIndex = 27;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Remote Support";
            // 
            // remoteConnectionIndicator
            // 
            this.remoteConnectionIndicator.BackColor = System.Drawing.Color.Red;
            this.remoteConnectionIndicator.Location = new System.Drawing.Point(33, 26);
            this.remoteConnectionIndicator.Name = "remoteConnectionIndicator";
            this.remoteConnectionIndicator.Size = new System.Drawing.Size(16, 16);
            this.remoteConnectionIndicator.TabIndex = 28;
            // 
            // remotePasswordLabel
            // 
            this.remotePasswordLabel.AutoSize = true;
            this.remotePasswordLabel.Location = new System.Drawing.Point(55, 29);
            this.remotePasswordLabel.Name = "remotePasswordLabel";
            this.remotePasswordLabel.Size = new System.Drawing.Size(0, 13);
            this.remotePasswordLabel.TabIndex = 27;
            // 
            // remoteControlCB
            // 
            this.remoteControlCB.AutoSize = true;
            this.remoteControlCB.Location = new System.Drawing.Point(12, 28);
            this.remoteControlCB.Name = "remoteControlCB";
            this.remoteControlCB.Size = new System.Drawing.Size(15, 14);
            this.remoteControlCB.TabIndex = 26;
            this.remoteControlCB.UseVisualStyleBackColor = true;
            this.remoteControlCB.CheckedChanged += new System.EventHandler(this.remoteControlCB_CheckedChanged);
            // 
            // disconnectBtn
            // 
            this.disconnectBtn.BackgroundImage = global::UserHost.Properties.Resources.disconnect;
            this.disconnectBtn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.disconnectBtn.Location = new System.Drawing.Point(402, 4);
            this.disconnectBtn.Name = "disconnectBtn";
            this.disconnectBtn.Size = new System.Drawing.Size(56, 55);
            this.disconnectBtn.TabIndex = 23;
            this.disconnectBtn.Click += new System.EventHandler(this.disconnectBtn_Click);
            // 
            // groupBox6
            // 
            this.groupBox6.Controls.Add(this.addressTextBox);
            this.groupBox6.Location = new System.Drawing.Point(279, 4);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(54, 56);
            this.groupBox6.TabIndex = 16;
            this.groupBox6.TabStop = false;
            this.groupBox6.Text = "Addr.";
            // 
            // addressTextBox
            // 
            this.addressTextBox.Location = new System.Drawing.Point(7, 22);
            this.addressTextBox.MaxLength = 3;
            this.addressTextBox.Name = "addressTextBox";
            this.addressTextBox.Size = new System.Drawing.Size(41, 20);
            this.addressTextBox.TabIndex = 0;
            this.addressTextBox.Text = "1";
            this.addressTextBox.TextChanged += new System.EventHandler(this.addressTextBox_TextChanged);
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.comCombo);
            this.groupBox5.Controls.Add(this.portLabel);
            this.groupBox5.Controls.Add(this.portConPanel);
            this.groupBox5.Location = new System.Drawing.Point(3, 2);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Size = new System.Drawing.Size(134, 56);
            this.groupBox5.TabIndex = 14;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Com Port";
            // 
            // videoRecordingBtn
            // 
            this.videoRecordingBtn.BackgroundImage = global::UserHost.Properties.Resources.video_editor_pro_2013;
            this.videoRecordingBtn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.videoRecordingBtn.Location = new System.Drawing.Point(464, 4);
            this.videoRecordingBtn.Name = "videoRecordingBtn";
            this.videoRecordingBtn.Size = new System.Drawing.Size(55, 56);
            this.videoRecordingBtn.TabIndex = 24;
            this.videoRecordingBtn.Click += new System.EventHandler(this.videoButton_Click);
            // 
            // connectBtn
            // 
            this.connectBtn.BackgroundImage = global::UserHost.Properties.Resources.connect;
            this.connectBtn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.connectBtn.Location = new System.Drawing.Point(339, 5);
            this.connectBtn.Name = "connectBtn";
            this.connectBtn.Size = new System.Drawing.Size(57, 55);
            this.connectBtn.TabIndex = 25;
            this.connectBtn.Click += new System.EventHandler(this.ConnectClick);
            // 
            // networkStatusTimer
            // 
            this.networkStatusTimer.Interval = 500;
            // 
            // comPoller
            // 
            this.comPoller.Interval = 1000;
            this.comPoller.Tick += new System.EventHandler(this.comPoller_Tick);
            // 
            // UserMainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1264, 611);
            this.Controls.Add(this.upperControlPanel);
            this.Controls.Add(this.tabControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(1000, 600);
            this.Name = "UserMainForm";
            this.Text = "FGD Communicator";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainFormFormClosing);
            this.Load += new System.EventHandler(this.UserFormLoad);
            this.tabControl1.ResumeLayout(false);
            this.tabMonitor.ResumeLayout(false);
            this.upperControlPanel.ResumeLayout(false);
            this.upperControlPanel.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox6.ResumeLayout(false);
            this.groupBox6.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.ComboBox comCombo;
        private System.Windows.Forms.Button connectBtn;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabMonitor;
        private System.Windows.Forms.Panel upperControlPanel;
        private System.Windows.Forms.Button videoRecordingBtn;
        private System.Windows.Forms.TabPage tabConfig;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.ToolTip videoRecordingsTooltip;
        private System.Windows.Forms.ToolTip videoRecordingTT;
        private System.Windows.Forms.ToolTip recordingsTT;
        private System.Windows.Forms.ToolTip connectTT;
        private System.Windows.Forms.GroupBox groupBox6;
        private System.Windows.Forms.TextBox addressTextBox;
        private System.Windows.Forms.Label tcpLabel;
        private System.Windows.Forms.Label portLabel;
        private System.Windows.Forms.Panel tcpConnPanel;
        private System.Windows.Forms.Panel portConPanel;
        private System.Windows.Forms.Timer networkStatusTimer;
        private System.Windows.Forms.ToolTip stopRecordingTT;
        private System.Windows.Forms.Button disconnectBtn;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label remotePasswordLabel;
        private System.Windows.Forms.CheckBox remoteControlCB;
        private System.Windows.Forms.Panel remoteConnectionIndicator;
        private WebEye.StreamPlayerControl livePlayer;
        private System.Windows.Forms.Timer comPoller;
        private System.Windows.Forms.ToolTip disconnectTT;
    }
}
