/*
 * Connects to a device over a chosen serial port and address, shows its fields on the Configure
 * tab, and plays the device's live video when the device reports a camera. ConnectClick and
 * initConnection build a reader and start its blocking connect on a background thread. From then
 * on, the 500 ms network timer drives the window on the windows thread: it reapplies address
 * changes, sets the link indicators, rebuilds or refills the field editor after model changes, and
 * starts or stops the RTSP stream. The model's Changed handler and the timer share isModelChanged
 * and fieldsChanged, and lock(this) guards the reader swap. A separate one-second poller keeps the
 * port list current and restores the last saved port.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Media;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;

using Common;
using Common.com485;
using Common.model;
using Common.view;
using UserMeta;

namespace UserHost.view
{
    public partial class UserMainForm : Form
	{
		/// <summary>
		/// Replaced on every connect or Remote Support toggle; swaps and closes happen under
		/// lock(this).
		/// </summary>
		private Reader m_reader;
		
		private SensorModel m_model;
        private bool isModelChanged = false;
        /// <summary>
        /// Changed values collected since the last readModel, keyed by field; a later change to the
        /// same key overwrites the earlier one.
        /// </summary>
        private Hashtable fieldsChanged = new Hashtable();
        /// <summary>
        /// Six-digit password of the current remote session; -1 until one is made.
        /// </summary>
        private int remotePwdValue = -1;

        private Hashtable m_logicalMap;
        private Hashtable m_sortingMap;
        private FieldsTab m_configTab;

		/// <summary>
		/// Written by the ping worker thread and read by the timer, so the stream decision uses the
		/// previous tick's ping.
		/// </summary>
		private bool tcpPingAlive;
        private VideoRecordings videoWin;
        /// <summary>
        /// IP the stream was last started for; a different model IP restarts the stream.
        /// </summary>
        private System.Net.IPAddress lastIP;
        /// <summary>
        /// Port names joined by commas at the last poll; null until the first poll, which is also
        /// when the saved port is restored.
        /// </summary>
        private string comItems;
        private Hashtable m_FieldMap = new Hashtable();
        private int m_baudRate = 9600;
       
        /// <summary>
        /// Stays 0 until the address box holds a parsable number.
        /// </summary>
        private ushort m_addr;
        private bool connectTrigger = true;
        /// <summary>
        /// Set by an address edit, so the next connected tick clears the registers and sends the
        /// new address.
        /// </summary>
        private bool isReloadModbus = false;
        /// <summary>
        /// True after each new reader, so the next readModel builds the field editor again from
        /// that reader's field map.
        /// </summary>
        private bool resetFieldMap = true;
        private InfoBar m_infoBar;
        
		public UserMainForm()
		{
            InitializeComponent();
            
			m_model = new SensorModel();
			m_model.Changed += modelChanged;

            String[] args = Environment.GetCommandLineArgs();
            bool develMode = true;
            foreach (String arg in args)
            {
                if (arg.StartsWith("-devmode=true"))
                {
                    develMode = true;
                }
            }
            if (!develMode)
            {
                tabControl1.TabPages.RemoveAt(2);
            }

            videoRecordingTT.SetToolTip(videoRecordingBtn, "Show Video Recordings");
            connectTT.SetToolTip(connectBtn, "Connect to COM and Live Video");
            disconnectTT.SetToolTip(disconnectBtn, "Disconnect from COM port");

            // The reader gets these shared maps, and readModel checks the reader's fields against
            // UserFields.modbusMap.
            m_FieldMap = UserFields.modbusMap;
            m_logicalMap = UserFields.logicalMap;
            m_sortingMap = UserFields.sortingMap;

            Hashtable userFieldMap = new Hashtable();
            foreach (int key in m_FieldMap.Keys)
            {
                MetaField field = (MetaField)m_FieldMap[key];
                if (field[MetaField.modbusFields.userMetadata] == null || 
                    (int)field[MetaField.modbusFields.userMetadata] == 0 )
                {
                    userFieldMap[key] = m_FieldMap[key];
                }
            }
            
            // The field editor and the info bar both take the same model that the reader fills.
            m_configTab = new FieldsTab(m_model);
            m_configTab.Dock = DockStyle.Fill;
            tabConfig.Controls.Add(m_configTab);
            // Port polling starts at once, so the combo fills before any connect; network polling
            // waits for the first connect.
            comPoller.Start();
           
            m_infoBar = new InfoBar(m_model);
            m_infoBar.Dock = DockStyle.Right;
            upperControlPanel.Controls.Add(m_infoBar);
            m_infoBar.setVersion(System.Windows.Forms.Application.ProductVersion);

            Text = PrivateLabelDetails.instance().getProductName();
        }

		void ConnectClick(object sender, EventArgs e)
		{
            // Without a selected port nothing happens, because the reader needs a port name.
            if (comCombo.SelectedItem != null)
            {

                // The tick runs on this same windows thread, so initConnection below sets m_reader
                // before the first tick can read it.
                if (!networkStatusTimer.Enabled)
                    networkStatusTimer.Start();


                lock (this)
                {
                    // The old reader is closed before a new one takes the port.
                    if (m_reader != null)
                        m_reader.close();
                }
             
                this.m_baudRate = 9600;

                connectTrigger = true;
                // The address is locked while connecting; the timer enables the box again whenever
                // the link is down or out of sync.
                addressTextBox.Enabled = false;
                initConnection();
            }
        }

        /// <summary>
        /// Makes the reader for the selected port at the address the box shows and runs its
        /// blocking connect on a background thread; the Configure tab is built again for it. With
        /// Remote Support checked the reader also serves a support session under a new password.
        /// </summary>
        private void initConnection()
        {
            ushort boxAddr;
            // If the text doesn't parse, the previous m_addr is kept.
            if (UInt16.TryParse(addressTextBox.Text, out boxAddr))
            {
                m_addr = boxAddr;
            }

            lock (this)
            {
                if (remoteControlCB.Checked)
                {
                    // Next's upper bound is exclusive, so the password runs from 100000 to 999999,
                    // always six digits.
                    remotePwdValue = new Random().Next(100000, 1000000);
                    remotePasswordLabel.Text = remotePwdValue.ToString();
                    m_reader = new WebSocketModbusSlave((string)comCombo.SelectedItem, m_baudRate, m_model, m_addr, m_FieldMap, m_logicalMap, m_sortingMap, remotePwdValue);
                }
                else
                {
                    remotePasswordLabel.Text = "";
                    m_reader = new ModbusReader((string)comCombo.SelectedItem, m_baudRate, m_model, m_addr, m_FieldMap, m_logicalMap, m_sortingMap);
                }
                resetFieldMap = true;
            }

            // connect blocks, so it runs on a background thread that won't keep the process alive
            // after the window closes.
            Thread connection = new Thread(m_reader.connect);
            connection.IsBackground = true;
            connection.Start();
        }

        void UserFormLoad(object sender, EventArgs e)
        {
            // The handler is attached at load, while the timer itself only starts on the first
            // connect.
            networkStatusTimer.Tick += networkPingTimer_Tick;
        }

        void networkPingTimer_Tick(object sender, EventArgs e)
        {
            // A ping can block, so each tick pings on its own thread; the result arrives through
            // showPingResult and tcpPingAlive.
            Thread pingThread = new Thread(new ThreadStart(pingTcp));
            pingThread.Start();

            // An address edit takes effect only once the reader is connected, because the flag
            // stays set until then.
            if (m_reader.isConnected() && isReloadModbus)
            {
                isReloadModbus = false;
                m_model.clearRegisters();
                m_reader.setAddress(m_addr);
                
            }
           
            // The port turns green only when the reader is both connected and in sync; any other
            // state turns it red and unlocks the address box.
            if (m_reader.isConnected() && m_reader.isInSync())
            {
                this.portConPanel.BackColor = Color.LawnGreen;
                addressTextBox.Enabled = false;
                m_infoBar.updateInfoBar();

                // Camera support comes from the model metadata the device sends, so the video
                // controls and Monitor tab follow it on every tick.
                if (isVideoEnabled())
                {
                    tcpConnPanel.Show();
                    tcpLabel.Show();
                    videoRecordingBtn.Show();
                    if (!tabControl1.TabPages.Contains(tabMonitor))
                    {
                        // Monitor goes back in as the first tab.
                        tabControl1.TabPages.Insert(0, tabMonitor);
                    }

                }
                else
                {
                    tcpConnPanel.Hide();
                    tcpLabel.Hide();
                    videoRecordingBtn.Hide();
                    if (tabControl1.TabPages.Contains(tabMonitor))
                    {
                        // Mono shows no page when the selected page is removed, so the page that
                        // stays is selected first.
                        tabControl1.SelectedTab = tabConfig;
                        tabControl1.TabPages.Remove(tabMonitor);
                    }

                }
            }
            else 
            {
                this.portConPanel.BackColor = Color.Red;
                addressTextBox.Enabled = true; 
            }

            // Fields are rebuilt and refilled on the windows thread, because modelChanged only
            // sets the flag.
            if (isModelChanged)
            {
                isModelChanged = false;
                readModel();
            }


            // The stream runs only while the model has an IP and the last ping reached it;
            // otherwise any playing stream is stopped.
            if (m_model.ip != null && tcpPingAlive)
            {
                try
                {
                    // A new IP, or a stream that stopped, restarts playback; while the recordings
                    // window is visible, no restart happens.
                    if (!m_model.ip.Equals(this.lastIP) || !this.livePlayer.IsPlaying)
                    {
                        if ((this.videoWin == null || !this.videoWin.Visible))
                        {
                            if (this.livePlayer.IsPlaying)
                            {
                                this.livePlayer.Stop();
                            }


                            livePlayer.VideoUri = new Uri("rtsp://" + Common.view.UserSettingForm.getUserName() + ":" + Common.view.UserSettingForm.getPassword() + "@" + m_model.ip.ToString() + ":8554/unicast");
                            livePlayer.VideoOptions = "rtsp_transport=tcp";
                            livePlayer.Play();

                            lastIP = m_model.ip;
                        }
                    }

                    tcpConnPanel.BackColor = Color.LawnGreen;

                    // An open recordings window stops a stream that is still playing, on every
                    // tick it stays visible.
                    if (videoWin != null && videoWin.Visible && this.livePlayer.IsPlaying)
                    {
                        this.livePlayer.Stop();
                    }
                }
                catch (Exception te)
                {
                    // A failure to start the stream is logged to the console and shows as a red
                    // video indicator.
                    Console.WriteLine(te.Message);
                    Console.WriteLine(te.StackTrace);
                    tcpConnPanel.BackColor = Color.Red;
                }
            }
            else
            {
                if (livePlayer.IsPlaying)
                {
                    livePlayer.Stop();
                }

            }

            // Green only when Remote Support is checked and the session reports a remote
            // connection.
            if (remoteControlCB.Checked && WebSocketModbusSlave.isConnectedToRemote())
            {
                remoteConnectionIndicator.BackColor = Color.LawnGreen;
            }
            else remoteConnectionIndicator.BackColor = Color.Red;
        }

        private bool isVideoEnabled()
        {
            Hashtable metadata = m_model.modelMetadata;

            // A missing metadata table, a missing key and false all count as no camera.
            return metadata != null && 
                   metadata[UserFields.modelMetadataEnum.cameraEnabled] != null &&
                   (Boolean) metadata[UserFields.modelMetadataEnum.cameraEnabled];
        }
        /// <summary>
        /// Runs on a new worker thread each tick. Its result in tcpPingAlive decides on a later
        /// tick whether the live stream may run; the indicator is set on the windows thread.
        /// </summary>
        private void pingTcp()
        {
            try
            {
                if (m_model.ip != null)
                {
                    
                    using (Ping pingSender = new Ping())
                    {
                        if (m_model.ip.ToString().CompareTo("0.0.0.0") != 0)
                        {
                            PingReply reply = pingSender.Send(m_model.ip);

                            // Display the result.
                            if (reply.Status == IPStatus.Success)
                            {
                                showPingResult(Color.LawnGreen);
                                tcpPingAlive = true;
                            }
                            else
                            {
                                showPingResult(Color.Red);
                                tcpPingAlive = false;
                            }
                        }
                        else
                        {
                            showPingResult(Color.Red);
                            tcpPingAlive = false;
                        }
                    }
                }
                else
                {
                    showPingResult(Color.Red);
                    tcpPingAlive = false;
                }
            }
            catch (Exception)
            {
                showPingResult(Color.Red);
                tcpPingAlive = false;
            }
        }

        private void showPingResult(Color color)
        {
            try
            {
                // BeginInvoke queues the color change on the windows thread without waiting, since
                // this runs on the ping worker thread.
                BeginInvoke(new Action(() => tcpConnPanel.BackColor = color));
            }
            catch (InvalidOperationException)
            {
                // The window is not shown or already closed: there is no indicator to set.
            }
        }

		void MainFormFormClosing(object sender, FormClosingEventArgs e)
		{
			// Closing the reader on exit ends its connection, and a recordings window still open
			// is closed and disposed with the main window.
			if (m_reader != null)
			{
				m_reader.close();
			}
            if (videoWin != null)
            {
                videoWin.Close();
                videoWin.Dispose();
            }
		}

		private void modelChanged(object sender, EventArgs<Hashtable> e)
		{
            // This may run on the thread that raises Changed, so it only records what changed; the
            // timer applies it on the windows thread.
            lock (this)
            {
                isModelChanged = true;
                // A null event or value still sets the flag, so the fields are refilled with
                // whatever was collected before.
                if (e != null && e.Value != null)
                {
                    foreach (Object key in e.Value.Keys)
                    {
                        fieldsChanged[key] = e.Value[key];
                    }
                }
            }
		}

		private void readModel()
		{
            // Only Modbus models fill the Configure tab here; for other models the collected
            // changes wait.
            if (m_model.isModbus())
            {
                lock (this)
                {
                    if (resetFieldMap)
                    {
                        Hashtable fieldMap = m_reader.getFieldMap();

                        // If the reader has no field map yet, resetFieldMap and the collected
                        // changes stay as they are, and the next model change tries again.
                        if (fieldMap == null)
                        {
                            return;
                        }

                        Hashtable knownFieldMap = new Hashtable();

                        // Fields the reader reports but that are missing from UserFields.modbusMap
                        // are dropped.
                        foreach (int key in fieldMap.Keys)
                        {
                            if (UserFields.modbusMap[key] != null)
                            {
                                knownFieldMap[key] = fieldMap[key];
                            }
                        }

                        Hashtable userFieldMap = new Hashtable();


                        foreach (int key in knownFieldMap.Keys)
                        {
                            //now only show the "user" fields
                            MetaField field = (MetaField)m_FieldMap[key];
                            // A field is shown when its userMetadata is null or 0; for example, a
                            // field with userMetadata 1 is left out of the editor.
                            if (field[MetaField.modbusFields.userMetadata] == null ||
                                (int)field[MetaField.modbusFields.userMetadata] == 0)
                            {
                                userFieldMap[key] = m_FieldMap[key];
                            }
                        }
                        m_configTab.createModbusFields(userFieldMap);
                        resetFieldMap = false;
                    }

                    // Each call fills only the collected changes and then empties the set, so each
                    // value is applied once.
                    m_configTab.populateModbusFields(this.fieldsChanged, true);
                    fieldsChanged.Clear();


                }
            }
		}

        private void videoButton_Click(object sender, EventArgs e)
        {

            // Any earlier recordings window is disposed, so only one exists at a time.
            if (videoWin != null && !videoWin.IsDisposed)
            {
                videoWin.Hide();
                videoWin.Dispose();
            }


            // Without a device IP no window opens; the recordings window uses the same saved
            // credentials as the live stream.
            if (m_model.ip != null)
            {
                videoWin = new VideoRecordings(m_model.ip.ToString(), UserSettingForm.getUserName(), UserSettingForm.getPassword());
                if (!videoWin.IsDisposed)
                {
                    videoWin.Show();
                }
            }
        }

        private void tableLayoutPanel1_CellPaint(object sender, TableLayoutCellPaintEventArgs e)
        {
            //coloring the table background colors
            if (e.Row % 2 == 0)
            {
                e.Graphics.FillRectangle(Brushes.WhiteSmoke, e.CellBounds);
            }
            else
            {
                e.Graphics.FillRectangle(Brushes.White, e.CellBounds);
            }
        }

        private void tcpConnPanel_Paint(object sender, PaintEventArgs e)
        {

        }

        private void addressTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Text that isn't a number, or is out of range for UInt16, is ignored and leaves
                // the reload flag unset; MaxLength 3 keeps the number at 999 or below.
                m_addr = UInt16.Parse(addressTextBox.Text);
            }
            catch (Exception)
            {
                return;
            }

            isReloadModbus = true;
        }

        private void disconnectBtn_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Only the reader closes; the network timer keeps running and will show the port
                // as red.
                if (m_reader != null)
                    m_reader.close();
            }
        }

        private void modbusUserFields_CellPaint(object sender, TableLayoutCellPaintEventArgs e)
        {
            //coloring the table background colors
            if (e.Row % 2 == 0)
            {
                e.Graphics.FillRectangle(Brushes.WhiteSmoke, e.CellBounds);
            }
            else
            {
                e.Graphics.FillRectangle(Brushes.White, e.CellBounds);
            }
        }

        private void remoteControlCB_CheckedChanged(object sender, EventArgs e)
        {
            // Toggling Remote Support before any connect does nothing; afterwards it rebuilds the
            // reader with or without a remote session at the same port, baud rate and address.
            if (m_reader != null)
            {
                m_reader.close();
                initConnection();
            }
        }

        private void comPoller_Tick(object sender, EventArgs e)
        {
            // Comparing the joined names rebuilds the list only when ports appear, vanish or
            // change order.
            string val = string.Join(",", SerialPort.GetPortNames());
            if (val != comItems)
            {
                comCombo.Items.Clear();
                comCombo.Items.AddRange(SerialPort.GetPortNames());

                // The saved port is restored only on the first fill, so later changes to the port
                // list don't override the user's choice.
                if (comItems == null)
                {

                    string savedCom = Common.UserSettings.Default.lastCom;
                    foreach(string port in comCombo.Items)
                    {
                        if (savedCom != null && port == savedCom)
                        {
                            comCombo.SelectedItem = port;
                        }
                    }
                }
                comItems = val;
            }
        }

        private void comCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Every selection change is saved at once as the port to restore at the next start.
            Common.UserSettings.Default.lastCom = (string)comCombo.SelectedItem;
            Common.UserSettings.Default.Save();
        }
	}
}
