/*
 * Lets the user pick a MIDI device and send SysEx packets read from a .syx file through a
 * ProtocolTxManager. On load, the device list is filled, the saved device is restored, and the
 * manager gets the TX/RX LEDs and two event handlers. Start either opens the file dialog or
 * resends packets already in Manager.TxMsgs; the dialog's FileOk handler filters the file's
 * packets into that list. Either way, ActionInitiateTx sizes the progress bar and opens the
 * device. Each Txed event advances the bar, and TxComplete shows the final status.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using MidiUtilities;
using MidiUtilities.Classes;
using MidiUtilities.Controls;
using DKJControls;
using Utilities;
using P3.Pkts;
using P3Tools2.Protocols;

namespace P3Tools2.Forms
{
    public class frmDataTx : Form
    {
        /// <summary>
        /// Created once per form; its TxMsgs list keeps queued packets between Start presses, so a
        /// later Start resends them instead of asking for a file.
        /// </summary>
        private ProtocolTxManager _Manager = new ProtocolTxManager();
        /// <summary>
        /// When set, the title changes on load and packets that fail validation are still queued.
        /// </summary>
        private bool _FirmwareMode;

        private IContainer components;
        private Button btnCancel;
        private DeviceSelectorCombo deviceSelectorCombo1;
        private Label lblMessage;
        private Button btnStart;
        private SustainLed ledTX;
        private Label label1;
        private Label label2;
        private SustainLed ledRX;
        private Label label3;
        private Button btnStop;
        private OpenFileDialog openFileDialog1;
        private ProgressBar progressBar1;

        public frmDataTx()
        {
            InitializeComponent();
        }

        public ProtocolTxManager Manager { get { return _Manager; } }
        public bool FirmwareMode { get { return _FirmwareMode; } set { _FirmwareMode = value; } }

        /// <summary>
        /// Recomputed after every action: Start needs a selected device and an idle manager, Stop
        /// is enabled only while the manager runs, and the device list is locked while running.
        /// </summary>
        protected virtual void SetEnables()
        {
            // Transmit
            bool bTX = true;

            bool bStop = true;

            bool bDeviceList = true;

            // No Device
            if (deviceSelectorCombo1.GetSelectedDevice() == null)
            {
                bTX = false;
            }

            // Running
            if (Manager.IsRunning)
            {
                bTX = false;
                bDeviceList = false;
            }
            else
            {
                bStop = false;
            }
            btnStop.Enabled = bStop;
            btnStart.Enabled = bTX;
            deviceSelectorCombo1.Enabled = bDeviceList;
        }

        private void ActionFormLoad()
        {
            if (_FirmwareMode)
            {
                this.Text = "Transmit Firmware";
            }
            // The designer leaves the bar at 100, so it is cleared before any transfer.
            progressBar1.Value = 0;
            deviceSelectorCombo1.Populate();
            // Restores the device name that ActionDeviceChanged stored in DeviceConfig.
            deviceSelectorCombo1.SetSelectedDevice(Singleton<DeviceConfigInst>.Instance.DeviceConfig.SelectedDevice);
            Manager.TxLed = ledTX;
            Manager.RxLed = ledRX;
            Manager.TxComplete += new ProtocolTxManager.TxCompleteEventHandler(Manager_TxComplete);
            Manager.Txed += new ProtocolTxManager.SysExTxedEventHandler(Manager_SysExTxed);
            SetEnables();
        }

        private void ActionDeviceChanged()
        {
            Manager.Device = deviceSelectorCombo1.GetSelectedDevice();
            // Persists the choice by name so the next load can reselect it.
            Singleton<DeviceConfigInst>.Instance.DeviceConfig.SelectedDevice = deviceSelectorCombo1.GetSelectedDeviceName();
            SetEnables();
        }

        protected virtual void ActionStart()
        {
            lblMessage.Text = "";
            progressBar1.Value = 0;
            // An empty queue means nothing has been loaded yet; the file is then read in
            // openFileDialog1_FileOk, which fires before ShowDialog returns, so SetEnables below
            // runs after the file is handled.
            if (Manager.TxMsgs.Count == 0)
            {
                openFileDialog1.FileName = "";
                openFileDialog1.InitialDirectory = Singleton<Classes.BasicConfigInst>.Instance.BasicConfig.SyxFolder;
                openFileDialog1.Filter = "syx files (*.syx)|*.syx|All files (*.*)|*.*";
                openFileDialog1.ShowDialog();
            }
            else
            {
                // Already have data - Restart
                ActionInitiateTx();
            }
            SetEnables();
        }

        protected virtual void ActionStop()
        {
            Manager.CloseDevice();
            SetEnables();
        }

        protected virtual void ActionCancel()
        {
            DialogResult = DialogResult.Cancel;
            // Close also raises FormClosed, which calls CloseDevice again through
            // ActionFormClosed.
            Manager.CloseDevice();
            Close();
        }

        protected virtual void ActionFormClosed()
        {
            // Closes the device however the form is closed, not only through Cancel.
            Manager.CloseDevice();
        }

        protected virtual void ActionFormLoadFile()
        {
            // File Selected
            Singleton<Classes.BasicConfigInst>.Instance.BasicConfig.SyxFolder = System.IO.Path.GetDirectoryName(openFileDialog1.FileName);
            // Saves the folder first, so the next dialog opens there even if the file holds no
            // usable packets.
            Classes.ConfigUtils.WriteBasicConfig();

            // Get Bytes
            byte[] b = FileAccessUtils.GetFileAsByteArray(openFileDialog1.FileName);
            // An empty file queues nothing and starts nothing.
            if (b.Length > 0)
            {
                List<Pkt> rxPkts = SysExUtils.SplitBytesIntoPkts(b);
                foreach (Pkt p in rxPkts)
                {
                    if (p.ValidationState == ValidationState.OK)
                    {
                        // Valid packets are kept only for these five types, and any other type is
                        // dropped. Example: three valid FirmwareBulkDump packets plus one invalid
                        // packet queue three, or four in firmware mode, and the bar maximum
                        // follows.
                        switch (p.PacketType)
                        {
                            case PacketType.FirmwareBulkDumpRequest:
                            case PacketType.FirmwareBulkDump:
                            case PacketType.SD_DataFileDump:
                            case PacketType.EnableOSMode_Request:
                            case PacketType.EnableOSMode:
                                Manager.TxMsgs.Add(p);
                                break;
                            default:
                                // Not Allowed
                                break;
                        }
                    }
                    else
                    {
                        // Invalid Packet
                        if (_FirmwareMode)
                        {
                            Manager.TxMsgs.Add(p);
                        }
                    }
                }
                ActionInitiateTx();
            }

            SetEnables();
        }

        private void ActionInitiateTx()
        {
            // With an empty queue the device is not opened, so nothing is sent.
            if (Manager.TxMsgs.Count > 0)
            {
                // One bar step per queued packet, matched by one ActionTxSysEx call per Txed
                // event.
                progressBar1.Maximum = Manager.TxMsgs.Count;
                Manager.OpenDevice();
            }
        }

        protected virtual void ActionTxComplete(TxCompleteStatus status)
        {
            // The status enum is turned into display text by AltString.
            lblMessage.Text = Utilities.AltString.GetAltString(status);
            SetEnables();
        }

        protected virtual void ActionTxSysEx()
        {
            progressBar1.Value = progressBar1.Value + 1;
        }

        private void frmDataTx_Load(object sender, EventArgs e)
        {
            ActionFormLoad();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            ActionCancel();
        }

        private void frmDataTx_FormClosed(object sender, FormClosedEventArgs e)
        {
            ActionFormClosed();
        }

        private void deviceSelectorCombo1_SelectedIndexChanged(object sender, EventArgs e)
        {
            ActionDeviceChanged();
        }

        private void btnStart_Click(object sender, EventArgs e)
        {
            ActionStart();
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            ActionStop();
        }

        private void Manager_TxComplete(object sender, TxCompleteEventArgs e)
        {
            ActionTxComplete(e.Status);
        }

        private void Manager_SysExTxed(object sender, EventArgs e)
        {
            ActionTxSysEx();
        }

        private void openFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ActionFormLoadFile();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; btnCancel also carries DialogResult.Cancel, and FileOk is wired to load
        /// the chosen file.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new Button();
            this.lblMessage = new Label();
            this.btnStart = new Button();
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.btnStop = new Button();
            this.openFileDialog1 = new OpenFileDialog();
            this.ledRX = new SustainLed();
            this.ledTX = new SustainLed();
            this.deviceSelectorCombo1 = new DeviceSelectorCombo();
            this.progressBar1 = new ProgressBar();
            this.SuspendLayout();
            //
            // btnCancel
            //
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(347, 84);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            //
            // lblMessage
            //
            this.lblMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblMessage.Location = new Point(162, 53);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new Size(254, 23);
            this.lblMessage.TabIndex = 21;
            this.lblMessage.Text = "Idle";
            this.lblMessage.TextAlign = ContentAlignment.MiddleCenter;
            //
            // btnStart
            //
            this.btnStart.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnStart.Location = new Point(164, 84);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new Size(75, 23);
            this.btnStart.TabIndex = 22;
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new EventHandler(this.btnStart_Click);
            //
            // label1
            //
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(21, 13);
            this.label1.TabIndex = 25;
            this.label1.Text = "TX";
            //
            // label2
            //
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 34);
            this.label2.Name = "label2";
            this.label2.Size = new Size(22, 13);
            this.label2.TabIndex = 27;
            this.label2.Text = "RX";
            //
            // label3
            //
            this.label3.AutoSize = true;
            this.label3.Location = new Point(108, 9);
            this.label3.Name = "label3";
            this.label3.Size = new Size(41, 13);
            this.label3.TabIndex = 28;
            this.label3.Text = "Device";
            //
            // btnStop
            //
            this.btnStop.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnStop.Location = new Point(255, 84);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new Size(75, 23);
            this.btnStop.TabIndex = 29;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new EventHandler(this.btnStop_Click);
            //
            // openFileDialog1
            //
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.FileOk += new CancelEventHandler(this.openFileDialog1_FileOk);
            //
            // ledRX
            //
            this.ledRX.BackColor = Color.Transparent;
            this.ledRX.ColorOff = Color.DarkGreen;
            this.ledRX.ColorOn = Color.Lime;
            this.ledRX.Location = new Point(39, 32);
            this.ledRX.Name = "ledRX";
            this.ledRX.Size = new Size(17, 17);
            this.ledRX.TabIndex = 26;
            this.ledRX.Text = "sustainLed2";
            //
            // ledTX
            //
            this.ledTX.BackColor = Color.Transparent;
            this.ledTX.ColorOff = Color.Maroon;
            this.ledTX.ColorOn = Color.Red;
            this.ledTX.Location = new Point(39, 9);
            this.ledTX.Name = "ledTX";
            this.ledTX.Size = new Size(17, 17);
            this.ledTX.TabIndex = 24;
            this.ledTX.Text = "sustainLed1";
            //
            // deviceSelectorCombo1
            //
            this.deviceSelectorCombo1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.deviceSelectorCombo1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.deviceSelectorCombo1.FormattingEnabled = true;
            this.deviceSelectorCombo1.Location = new Point(164, 9);
            this.deviceSelectorCombo1.Name = "deviceSelectorCombo1";
            this.deviceSelectorCombo1.Size = new Size(258, 21);
            this.deviceSelectorCombo1.TabIndex = 20;
            this.deviceSelectorCombo1.SelectedIndexChanged += new EventHandler(this.deviceSelectorCombo1_SelectedIndexChanged);
            //
            // progressBar1
            //
            this.progressBar1.Location = new Point(165, 40);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(256, 10);
            this.progressBar1.Style = ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 33;
            this.progressBar1.Value = 100;
            //
            // frmDataTx
            //
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(434, 117);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ledRX);
            this.Controls.Add(this.ledTX);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.deviceSelectorCombo1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "frmDataTx";
            this.Text = "Transmit Data";
            this.FormClosed += new FormClosedEventHandler(this.frmDataTx_FormClosed);
            this.Load += new EventHandler(this.frmDataTx_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
