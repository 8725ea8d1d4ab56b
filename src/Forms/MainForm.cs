/*
 * Builds the window and its two units, after reading the stored configs that the device list's
 * saved selection comes from. Each Device menu item makes a MidiManager subclass for the selected
 * device and starts it through StartManager. StartManager always stops the running job first, so
 * only one job holds the device. StopManager ends a job according to its kind: a protocol receive
 * restores the cursor, and a raw SysEx or firmware receive saves what it collected. A completed
 * protocol receive is merged into the selected unit. Closing the form closes the device and writes
 * both configs back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using MidiUtilities.Classes;
using MidiUtilities.Controls;
using P3.Pkts;
using P3Tools2.Classes;
using P3Tools2.Controls;
using P3Tools2.Protocols;
using Utilities;

namespace P3Tools2.Forms
{
    /// <summary>
    /// The main window: two units, each with a button and a tab control of its Config and 16
    /// banks, the device list, a status line, and the File and Device menus.
    /// </summary>
    public class MainForm : Form
    {
        private const int UnitCount = 2;

        /// <summary>
        /// Holds each unit's button, tab control and P3 data; its indexer gives a unit's P3.
        /// </summary>
        private VisualP3Manager _VisualP3Manager = new VisualP3Manager();
        private CursorManager _CursorManager;
        private MidiManager _Manager;
        /// <summary>
        /// The value SetCursor returned when the wait cursor was set, needed to restore the cursor.
        /// </summary>
        private int _ReceiveCursor;

        private MenuStrip menuStrip1;
        private ToolStripMenuItem mnuFile;
        internal ToolStripMenuItem mnuSave;
        private ToolStripMenuItem mnuExit;
        private ToolStripMenuItem mnuDevice;
        internal ToolStripMenuItem mnuReceive;
        private ToolStripMenuItem mnuTransmitData;
        private ToolStripMenuItem mnuTransmitFirmware;
        internal ToolStripMenuItem mnuSysExReceive;
        internal ToolStripMenuItem mnuSysExSend;
        internal ToolStripMenuItem mnuFirmwareReceiveTest;
        internal ToolStripMenuItem mnuStop;
        private FlowLayoutPanel pnlTop;
        private Label lblDevice;
        internal DeviceSelectorCombo deviceSelectorCombo1;
        internal BankStatus bankStatus1;
        private Panel pnlUnits;
        private StatusStrip statusStrip1;
        internal ToolStripStatusLabel lblStatus;

        public MainForm()
        {
            // Read before the controls are built, because the device selection below comes from
            // the device config.
            ConfigUtils.ReadBasicConfig();
            ConfigUtils.ReadDeviceConfig();
            InitializeComponent();
            _CursorManager = new CursorManager(this);

            // Assigned before the units are added.
            _VisualP3Manager.BankStatus = bankStatus1;
            for (int unit = 0; unit < UnitCount; unit++)
            {
                AddUnit(unit);
            }
            _VisualP3Manager.SelectedIndex = 0;

            deviceSelectorCombo1.Populate();
            // Setting the selection raises SelectedIndexChanged, which writes the same name back
            // into the device config.
            deviceSelectorCombo1.SetSelectedDevice(Singleton<DeviceConfigInst>.Instance.DeviceConfig.SelectedDevice);
        }

        internal VisualP3Manager VisualP3Manager { get { return _VisualP3Manager; } }

        private void AddUnit(int unit)
        {
            Button button = new Button();
            button.Text = string.Format("P3 {0}", unit + 1);
            // unit is a parameter, so each button's handler keeps its own index.
            button.Click += delegate { _VisualP3Manager.SelectedIndex = unit; };
            pnlTop.Controls.Add(button);
            // Moves the button ahead of the label, combo and bank status, so the row reads P3 1,
            // P3 2, then Device.
            pnlTop.Controls.SetChildIndex(button, unit);

            TabControl tab = new TabControl();
            tab.Dock = DockStyle.Fill;
            // The Config tab comes first, so bank n sits at tab index n + 1.
            tab.TabPages.Add(new ConfigTabPage());
            for (int bank = 0; bank < 16; bank++)
            {
                tab.TabPages.Add(new BankTabPage());
            }
            pnlUnits.Controls.Add(tab);

            _VisualP3Manager.Add(button, tab);
        }

        private P3.V4.P3 SelectedP3
        {
            // The P3 data of the unit that was last selected.
            get { return _VisualP3Manager[_VisualP3Manager.SelectedIndex]; }
        }

        /// <summary>
        /// Stops the running device job, then opens the new one on the selected device.
        /// </summary>
        private bool StartManager(MidiManager manager, string status)
        {
            // Stopping before replacing _Manager lets the old job restore the cursor or save
            // before it is dropped.
            StopManager();
            _Manager = manager;
            // Without a device OpenDevice does nothing, so this returns false and the status says
            // why.
            lblStatus.Text = manager.Device == null ? "No device selected" : status;
            manager.OpenDevice();
            return manager.IsRunning;
        }

        private void StopManager()
        {
            // A job that has already stopped is skipped, so its data is saved only once.
            if (_Manager != null && _Manager.IsRunning)
            {
                _Manager.CloseDevice();
                lblStatus.Text = "Stopped";
                if (_Manager is ProtocolRxManager)
                {
                    _CursorManager.RestoreCursor(_ReceiveCursor);
                }
                else if (_Manager is BasicSyxRxManager)
                {
                    PktSeqFileUtils.SavePktSeqToFile(((BasicSyxRxManager)_Manager).RxMsgs, _CursorManager);
                }
                else if (_Manager is FwSyxRxManager)
                {
                    PktSeqFileUtils.SavePktSeqToFile(((FwSyxRxManager)_Manager).RxMsgs, _CursorManager);
                }
            }
        }

        #region File menu
        private void mnuSave_Click(object sender, EventArgs e)
        {
            // Saves the selected unit as its Config followed by every bank's packets.
            PktSeqFileUtils.SavePktSeqToFile(SelectedP3.PacketSequence, _CursorManager);
        }

        private void mnuExit_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        #region Device menu
        private void mnuReceive_Click(object sender, EventArgs e)
        {
            ProtocolRxManager manager = new ProtocolRxManager(deviceSelectorCombo1.GetSelectedDevice());
            manager.RxComplete += new ProtocolRxManager.RxCompleteEventHandler(RxManager_RxComplete);
            // The wait cursor is set only if the device actually opened.
            if (StartManager(manager, "Receiving..."))
            {
                _ReceiveCursor = _CursorManager.SetCursor(Cursors.WaitCursor);
            }
        }

        /// <summary>
        /// Older-format data is upgraded first; the packets are merged into the selected unit.
        /// </summary>
        private void RxManager_RxComplete(object sender, RxCompleteEventArgs e)
        {
            _CursorManager.RestoreCursor(_ReceiveCursor);
            lblStatus.Text = AltString.GetAltString(e.Status);
            if (e.Status == RxCompleteStatus.OK)
            {
                // The sender is the receive manager, so its collected packets are read from it.
                List<Pkt> packets = ((ProtocolRxManager)sender).RxMsgs;
                V3ToV4 v3ToV4 = new V3ToV4(packets);
                if (v3ToV4.IsV3)
                {
                    if (!v3ToV4.IsConvertable)
                    {
                        MessageBox.Show(this, "The older-format data can not be converted.", Text);
                        // The selected unit is left unchanged when the data can't be converted.
                        return;
                    }
                    packets = v3ToV4.PacketSequence;
                }
                int selected = _VisualP3Manager.SelectedIndex;
                // Process is given the unit's current P3, and what it returns replaces that P3.
                _VisualP3Manager[selected] = new V4PktProcessor().Process(packets, _VisualP3Manager[selected]);
            }
        }

        private void mnuTransmitData_Click(object sender, EventArgs e)
        {
            // Both transmit items share this handler, and the sender tells them apart.
            ShowDataTx(sender == mnuTransmitFirmware);
        }

        private void ShowDataTx(bool firmwareMode)
        {
            // Any running job is stopped before the modal dialog opens.
            StopManager();
            using (frmDataTx frm = new frmDataTx())
            {
                frm.FirmwareMode = firmwareMode;
                frm.ShowDialog(this);
            }
        }

        private void mnuSysExReceive_Click(object sender, EventArgs e)
        {
            StartManager(new BasicSyxRxManager(deviceSelectorCombo1.GetSelectedDevice()), "SysEx receiving...");
        }

        private void mnuSysExSend_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.InitialDirectory = Singleton<BasicConfigInst>.Instance.BasicConfig.SyxFolder;
            dlg.Filter = "syx files (*.syx)|*.syx|sp3 files (*.sp3)|*.sp3|All files (*.*)|*.*";
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                BasicSyxTxManager manager = new BasicSyxTxManager(deviceSelectorCombo1.GetSelectedDevice());
                // The extension is lowercased, so ".SP3" also loads as sp3; every other extension
                // loads as syx.
                manager.TxMsgs = Path.GetExtension(dlg.FileName).ToLower() == ".sp3"
                    ? PktSeqFileUtils.LoadSP3File(dlg.FileName)
                    : PktSeqFileUtils.LoadSyxFile(dlg.FileName);
                manager.TxInterval = Singleton<BasicConfigInst>.Instance.BasicConfig.BasicSyxDelay;
                // Only the status changes on completion; the job is stopped through StopManager.
                manager.TxComplete += delegate(object s, TxCompleteEventArgs args) { lblStatus.Text = AltString.GetAltString(args.Status); };
                StartManager(manager, "SysEx sending...");
            }
        }

        private void mnuFirmwareReceiveTest_Click(object sender, EventArgs e)
        {
            FwSyxRxManager manager = new FwSyxRxManager(deviceSelectorCombo1.GetSelectedDevice());
            // On completion the received packets are saved.
            manager.RxComplete += delegate(object s, RxCompleteEventArgs args)
            {
                lblStatus.Text = AltString.GetAltString(args.Status);
                PktSeqFileUtils.SavePktSeqToFile(manager.RxMsgs, _CursorManager);
            };
            StartManager(manager, "Firmware receive test...");
        }

        private void mnuStop_Click(object sender, EventArgs e)
        {
            StopManager();
        }
        #endregion

        private void deviceSelectorCombo1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Saved on every change; this is null when nothing is selected.
            Singleton<DeviceConfigInst>.Instance.DeviceConfig.SelectedDevice = deviceSelectorCombo1.GetSelectedDeviceName();
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (_Manager != null)
            {
                // CloseDevice does nothing on a job that is not running. Unlike StopManager, this
                // does not save or restore the cursor.
                _Manager.CloseDevice();
            }
            ConfigUtils.WriteBasicConfig();
            ConfigUtils.WriteDeviceConfig();
        }

        private static ToolStripMenuItem MenuItem(string text, EventHandler click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            item.Click += click;
            return item;
        }

        /// <summary>
        /// pnlUnits is added first so that, as the Fill control, it takes the space the top panel,
        /// status strip and menu leave. Transmit Firmware reuses the Transmit Data handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.mnuSave = MenuItem("&Save...", this.mnuSave_Click);
            this.mnuExit = MenuItem("E&xit", this.mnuExit_Click);
            this.mnuFile = new ToolStripMenuItem("&File", null, this.mnuSave, this.mnuExit);
            this.mnuReceive = MenuItem("&Receive", this.mnuReceive_Click);
            this.mnuTransmitData = MenuItem("Transmit &Data...", this.mnuTransmitData_Click);
            this.mnuTransmitFirmware = MenuItem("Transmit &Firmware...", this.mnuTransmitData_Click);
            this.mnuSysExReceive = MenuItem("SysEx R&eceive", this.mnuSysExReceive_Click);
            this.mnuSysExSend = MenuItem("SysEx Se&nd...", this.mnuSysExSend_Click);
            this.mnuFirmwareReceiveTest = MenuItem("Firmware Receive &Test", this.mnuFirmwareReceiveTest_Click);
            this.mnuStop = MenuItem("&Stop", this.mnuStop_Click);
            this.mnuDevice = new ToolStripMenuItem("&Device", null, this.mnuReceive, this.mnuTransmitData,
                this.mnuTransmitFirmware, this.mnuSysExReceive, this.mnuSysExSend, this.mnuFirmwareReceiveTest, this.mnuStop);
            this.menuStrip1 = new MenuStrip();
            this.pnlTop = new FlowLayoutPanel();
            this.lblDevice = new Label();
            this.deviceSelectorCombo1 = new DeviceSelectorCombo();
            this.bankStatus1 = new BankStatus();
            this.pnlUnits = new Panel();
            this.statusStrip1 = new StatusStrip();
            this.lblStatus = new ToolStripStatusLabel();
            this.SuspendLayout();
            //
            // menuStrip1
            //
            this.menuStrip1.Items.AddRange(new ToolStripItem[] { this.mnuFile, this.mnuDevice });
            this.menuStrip1.Name = "menuStrip1";
            //
            // lblDevice
            //
            this.lblDevice.AutoSize = true;
            this.lblDevice.Margin = new Padding(12, 8, 3, 0);
            this.lblDevice.Text = "Device";
            //
            // deviceSelectorCombo1
            //
            this.deviceSelectorCombo1.DropDownStyle = ComboBoxStyle.DropDownList;
            this.deviceSelectorCombo1.Name = "deviceSelectorCombo1";
            this.deviceSelectorCombo1.Size = new Size(200, 21);
            this.deviceSelectorCombo1.SelectedIndexChanged += new EventHandler(this.deviceSelectorCombo1_SelectedIndexChanged);
            //
            // bankStatus1
            //
            this.bankStatus1.AutoSize = true;
            this.bankStatus1.Margin = new Padding(12, 6, 3, 0);
            this.bankStatus1.Name = "bankStatus1";
            //
            // pnlTop
            //
            this.pnlTop.AutoSize = true;
            this.pnlTop.Dock = DockStyle.Top;
            this.pnlTop.Controls.AddRange(new Control[] { this.lblDevice, this.deviceSelectorCombo1, this.bankStatus1 });
            //
            // pnlUnits
            //
            this.pnlUnits.Dock = DockStyle.Fill;
            //
            // statusStrip1
            //
            this.statusStrip1.Items.Add(this.lblStatus);
            this.lblStatus.Text = "Ready";
            //
            // MainForm
            //
            this.ClientSize = new Size(1100, 760);
            this.Controls.Add(this.pnlUnits);
            this.Controls.Add(this.pnlTop);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainForm";
            this.Text = "P3Tools2";
            this.FormClosed += new FormClosedEventHandler(this.MainForm_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
