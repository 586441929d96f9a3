/*
 * A Windows Forms dialog that reads the license state and serial of an attached device, copies
 * that serial to the clipboard, uploads license update files, and writes a log file. On load, the
 * opened-device flag decides between disabling the device panel and showing the connection tab, or
 * reading device info and showing the device tab. Both device reading and uploading open the
 * device exclusively only to fetch its GUID. They then release it and open the utility object with
 * that GUID as the serial. The serial label's text is shared state that the clipboard action
 * checks. Log saving draws on the connection control given to the constructor, when there is one.
 */
namespace RallaRix
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Text;
    using System.Windows.Forms;
    using System.IO;
    using MSXML2;
    using ServiceAPILib;
    using DiscoAPILib;
    using CarAPILib;

    public class Service : Form
    {
        // Required designer variable.
        private System.ComponentModel.IContainer components = null;
        private OpenFileDialog ofOpenUploadFileDialog;
        private SaveFileDialog sfSaveLogFileDialog;
        private TabControl tabControl;
        private TabPage tabPageDevice;
        private TabPage tabPageConnection;
        private LinkLabel llGetLogFile;
        private Panel PanelDevice;
        private Label labelSerial;
        private LinkLabel llUploadDeviceUpdate;
        private Label labelFirmwareVersionShow;
        private LinkLabel llAccesDevice;
        private Label labelFirmwareVersion;
        private Label labelDevice;
        private StatusStrip statusStrip;
        /// <summary>
        /// When true, Service_Load leaves the device unread and the device panel disabled.
        /// </summary>
        private bool openedDeviceMode_;
        /// <summary>
        /// May be null; SaveLogFile then writes a log that holds no exchange export.
        /// </summary>
        private CarAPILib.IConnectionControl connectionControl_;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if ((disposing) && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.ofOpenUploadFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.sfSaveLogFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageDevice = new System.Windows.Forms.TabPage();
            this.PanelDevice = new System.Windows.Forms.Panel();
            this.labelSerial = new System.Windows.Forms.Label();
            this.llUploadDeviceUpdate = new System.Windows.Forms.LinkLabel();
            this.labelFirmwareVersionShow = new System.Windows.Forms.Label();
            this.llAccesDevice = new System.Windows.Forms.LinkLabel();
            this.labelFirmwareVersion = new System.Windows.Forms.Label();
            this.labelDevice = new System.Windows.Forms.Label();
            this.tabPageConnection = new System.Windows.Forms.TabPage();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.llGetLogFile = new System.Windows.Forms.LinkLabel();
            this.tabControl.SuspendLayout();
            this.tabPageDevice.SuspendLayout();
            this.PanelDevice.SuspendLayout();
            this.tabPageConnection.SuspendLayout();
            this.SuspendLayout();
            // 
            // ofOpenUploadFileDialog
            // 
            this.ofOpenUploadFileDialog.FileName = "supdfile.*";
            this.ofOpenUploadFileDialog.Filter = "Firmware update file (*.supd)|*.supd";
            // 
            // sfSaveLogFileDialog
            // 
            this.sfSaveLogFileDialog.DefaultExt = "xml";
            this.sfSaveLogFileDialog.Filter = "CoSenselock log file (*.xml)|*.xml";
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageDevice);
            this.tabControl.Controls.Add(this.tabPageConnection);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(486, 126);
            this.tabControl.TabIndex = 7;
            // 
            // tabPageDevice
            // 
            this.tabPageDevice.Controls.Add(this.PanelDevice);
            this.tabPageDevice.Location = new System.Drawing.Point(4, 22);
            this.tabPageDevice.Name = "tabPageDevice";
            this.tabPageDevice.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageDevice.Size = new System.Drawing.Size(478, 100);
            this.tabPageDevice.TabIndex = 0;
            this.tabPageDevice.Text = "Device";
            this.tabPageDevice.UseVisualStyleBackColor = true;
            // 
            // PanelDevice
            // 
            this.PanelDevice.Controls.Add(this.labelSerial);
            this.PanelDevice.Controls.Add(this.llUploadDeviceUpdate);
            this.PanelDevice.Controls.Add(this.labelFirmwareVersionShow);
            this.PanelDevice.Controls.Add(this.llAccesDevice);
            this.PanelDevice.Controls.Add(this.labelFirmwareVersion);
            this.PanelDevice.Controls.Add(this.labelDevice);
            this.PanelDevice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelDevice.Location = new System.Drawing.Point(3, 3);
            this.PanelDevice.Name = "PanelDevice";
            this.PanelDevice.Size = new System.Drawing.Size(472, 94);
            this.PanelDevice.TabIndex = 0;
            // 
            // labelSerial
            // 
            this.labelSerial.AutoSize = true;
            this.labelSerial.Location = new System.Drawing.Point(5, 9);
            this.labelSerial.Name = "labelSerial";
            this.labelSerial.Size = new System.Drawing.Size(150, 13);
            this.labelSerial.TabIndex = 8;
            this.labelSerial.Text = "Serial";
            // 
            // llUploadDeviceUpdate
            // 
            this.llUploadDeviceUpdate.AutoSize = true;
            this.llUploadDeviceUpdate.Location = new System.Drawing.Point(166, 55);
            this.llUploadDeviceUpdate.Name = "llUploadDeviceUpdate";
            this.llUploadDeviceUpdate.Size = new System.Drawing.Size(147, 13);
            this.llUploadDeviceUpdate.TabIndex = 11;
            this.llUploadDeviceUpdate.TabStop = true;
            this.llUploadDeviceUpdate.Text = "Upload license update file";
            this.llUploadDeviceUpdate.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llUploadDeviceUpdate_LinkClicked);
            // 
            // labelFirmwareVersionShow
            // 
            this.labelFirmwareVersionShow.AutoSize = true;
            this.labelFirmwareVersionShow.Location = new System.Drawing.Point(5, 31);
            this.labelFirmwareVersionShow.Name = "labelFirmwareVersionShow";
            this.labelFirmwareVersionShow.Size = new System.Drawing.Size(150, 13);
            this.labelFirmwareVersionShow.TabIndex = 6;
            this.labelFirmwareVersionShow.Text = "Current Firmware version :";
            // 
            // llAccesDevice
            // 
            this.llAccesDevice.AutoSize = true;
            this.llAccesDevice.Location = new System.Drawing.Point(5, 55);
            this.llAccesDevice.Name = "llAccesDevice";
            this.llAccesDevice.Size = new System.Drawing.Size(148, 13);
            this.llAccesDevice.TabIndex = 10;
            this.llAccesDevice.TabStop = true;
            this.llAccesDevice.Text = "Check for Starter-Device :";
            this.llAccesDevice.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llAccesDevice_LinkClicked);
            // 
            // labelFirmwareVersion
            // 
            this.labelFirmwareVersion.AutoSize = true;
            this.labelFirmwareVersion.Location = new System.Drawing.Point(161, 31);
            this.labelFirmwareVersion.Name = "labelFirmwareVersion";
            this.labelFirmwareVersion.Size = new System.Drawing.Size(10, 13);
            this.labelFirmwareVersion.TabIndex = 7;
            this.labelFirmwareVersion.Text = "-";
            // 
            // labelDevice
            // 
            this.labelDevice.AutoSize = true;
            this.labelDevice.Location = new System.Drawing.Point(161, 9);
            this.labelDevice.Name = "labelDevice";
            this.labelDevice.Size = new System.Drawing.Size(10, 13);
            this.labelDevice.TabIndex = 9;
            this.labelDevice.Text = "-";
            // 
            // tabPageConnection
            // 
            this.tabPageConnection.Controls.Add(this.statusStrip);
            this.tabPageConnection.Controls.Add(this.llGetLogFile);
            this.tabPageConnection.Location = new System.Drawing.Point(4, 22);
            this.tabPageConnection.Name = "tabPageConnection";
            this.tabPageConnection.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageConnection.Size = new System.Drawing.Size(478, 100);
            this.tabPageConnection.TabIndex = 1;
            this.tabPageConnection.Text = "Connection";
            this.tabPageConnection.UseVisualStyleBackColor = true;
            // 
            // statusStrip
            // 
            this.statusStrip.Location = new System.Drawing.Point(3, 75);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(472, 22);
            this.statusStrip.TabIndex = 8;
            this.statusStrip.Text = "statusStrip";
            // 
            // llGetLogFile
            // 
            this.llGetLogFile.AutoSize = true;
            this.llGetLogFile.Location = new System.Drawing.Point(170, 35);
            this.llGetLogFile.Name = "llGetLogFile";
            this.llGetLogFile.Size = new System.Drawing.Size(120, 13);
            this.llGetLogFile.TabIndex = 7;
            this.llGetLogFile.TabStop = true;
            this.llGetLogFile.Text = "Get service log file";
            this.llGetLogFile.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llGetLogFile_LinkClicked);
            // 
            // Service
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(486, 126);
            this.Controls.Add(this.tabControl);
            this.Name = "Service";
            this.Text = "Service";
            this.Load += new System.EventHandler(this.Service_Load);
            this.tabControl.ResumeLayout(false);
            this.tabPageDevice.ResumeLayout(false);
            this.PanelDevice.ResumeLayout(false);
            this.PanelDevice.PerformLayout();
            this.tabPageConnection.ResumeLayout(false);
            this.tabPageConnection.PerformLayout();
            this.ResumeLayout(false);

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Service(bool openedDeviceMode, CarAPILib.IConnectionControl connectionControl)
        {
            //
            // Required for Windows Form Designer support
            //
            openedDeviceMode_ = openedDeviceMode;
            connectionControl_ = connectionControl;
            // Both fields are set before the form exists, and they are only read later, from Load
            // and click handlers.
            InitializeComponent();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void Service_Load(object sender, EventArgs e)
        {
            // This also runs after a successful upload, called with null arguments, so the labels
            // are refreshed from the device.
            if (openedDeviceMode_)
            {
                PanelDevice.Enabled = false;
                tabControl.SelectedTab = tabControl.TabPages["tabPageConnection"];
            }
            else
            {
                ReadDeviceInfo();
                PanelDevice.Enabled = true;
                tabControl.SelectedTab = tabControl.TabPages["tabPageDevice"];
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ReadDeviceInfo()
        {
            IDevice device;
            string sGUID;
            string sMsg;
            byte[] serial;
            CoSenselockUtilityClass senselockUtility;
            string updateText;
            bool bolShowSerial;
            LicenseFileStateInfo licenseFileInfo;

            device = new CoDiscoAPIClass();
            sGUID = "";
            sMsg = "";
            // On failure sGUID holds whatever InitEx wrote back, which may still be the empty
            // string.
            if (!device.InitEx(ref sGUID, ref sMsg, DeviceOpenMode.opExclusive, DeviceUpdateMode.upWantMessages))
            {
                System.Windows.Forms.MessageBox.Show("Device " + sGUID + " can not be open", "warning", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // The GUID is read while the device is open. Uninit then releases the exclusive handle
            // before the utility opens the device by that serial.
            serial = (byte[])device.GUID;
            device.Uninit();

            senselockUtility = new CoSenselockUtilityClass();
            // A false return and a thrown exception are reported with different messages. Both
            // leave the labels as they were, which is "-" on a first load.
            try
            {
                if (!senselockUtility.Open(serial))
                {
                    System.Windows.Forms.MessageBox.Show("couldn't open senselock container");
                    return;
                }
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("couldn't initialize senselock service configurator device");
                return;
            }

            updateText = "";
            bolShowSerial = false;
            licenseFileInfo = senselockUtility.LicenseFileState;
            // Pending, refused, expired and OK all show the serial. Only OK appends the update
            // index. Any other state shows the not-transferred text and resets the serial label to
            // "-".
            switch (licenseFileInfo)
            {
                case LicenseFileStateInfo.licensePending:
                    labelFirmwareVersion.Text = "license pending";
                    bolShowSerial = true;
                    break;
                case LicenseFileStateInfo.licenseRefused:
                    labelFirmwareVersion.Text = "license refused";
                    bolShowSerial = true;
                    break;
                case LicenseFileStateInfo.licenseExpired:
                    labelFirmwareVersion.Text = "license expired";
                    bolShowSerial = true;
                    break;
                case LicenseFileStateInfo.licenseOK:
                    labelFirmwareVersion.Text = "license valid";
                    // A leading space separates the index from the hex serial. For example, index
                    // 3 gives " 3".
                    updateText = " " + senselockUtility.LicenseFileUpdateIndex;
                    bolShowSerial = true;
                    break;
                default:
                    labelFirmwareVersion.Text = "license not transfered on this device";
                    bolShowSerial = false;
                    break;
            }

            // Each serial byte becomes two uppercase hex digits, with no separator. For example,
            // bytes {0x0A, 0xFF} with index 3 display as "0AFF 3".
            if (bolShowSerial)
                labelDevice.Text = String.Join(String.Empty, Array.ConvertAll((byte[])senselockUtility.deviceSerial, b => b.ToString("X2"))) + updateText;
            else
                labelDevice.Text = "-";
            senselockUtility.Close();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void llAccesDevice_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string serialText;

            // "-" is the sentinel for no serial. It comes from the designer default and from
            // ReadDeviceInfo's default branch.
            if ("-" == labelDevice.Text)
            {
                System.Windows.Forms.MessageBox.Show("No device serial available");
                return;
            }
            // With the example above, this produces "S/N : [0AFF 3]".
            serialText = "S/N : [" + labelDevice.Text + "]";
            Clipboard.SetText(serialText);
            MessageBox.Show("Copied to clipboard : " + serialText);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void llGetLogFile_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string sFileName;

            // When the event reports the right button, the save dialog is skipped. The log goes to
            // a fixed per-user path and is opened at once.
            if (e.Button == MouseButtons.Right)
            {
                SaveAndOpenLogFile();
                return;
            }
            // Cancelling the dialog writes nothing and shows no message.
            if (DialogResult.OK == sfSaveLogFileDialog.ShowDialog())
            {
                sFileName = sfSaveLogFileDialog.FileName;
                SaveLogFile(sFileName);
                MessageBox.Show("Log file written : " + sFileName, "Log File");
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void llUploadDeviceUpdate_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string sGUID;
            string sMsg;
            DialogResult result;
            CoSenselockUtilityClass senselockUtility;
            MSXML2.IXMLDOMDocument oDominput;
            IDevice device;
            byte[] resultSerial;
            LicenseFileStateInfo serviceFileInfo;

            // The chosen file path stays in the dialog and is read again below when loading the
            // XML.
            result = ofOpenUploadFileDialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                device = new CoDiscoAPIClass();
                sGUID = "";
                sMsg = "";

                // The same exclusive open, GUID read and release sequence as ReadDeviceInfo. Here
                // the failure message comes after the else.
                if (device.InitEx(ref sGUID, ref sMsg, DeviceOpenMode.opExclusive, DeviceUpdateMode.upWantMessages))
                {
                    resultSerial = (byte[])device.GUID;
                    device.Uninit();
                    senselockUtility = new CoSenselockUtilityClass();
                    try
                    {
                        if (!senselockUtility.Open(resultSerial))
                        {
                            System.Windows.Forms.MessageBox.Show("couldn't open senselock container");
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        System.Windows.Forms.MessageBox.Show("couldn't initialize senselock service configurator device");
                        return;
                    }

                    oDominput = new MSXML2.DOMDocumentClass();
                    try
                    {
                        // External references in the update file are not resolved while it loads.
                        oDominput.resolveExternals = false;
                        oDominput.load(ofOpenUploadFileDialog.FileName);
                    }
                    catch (Exception)
                    {
                        System.Windows.Forms.MessageBox.Show("Unable to load update file");
                        senselockUtility.Close();
                        return;
                    }
                    // The document's first child node is handed to the utility for checking. Only
                    // a licenseOK verdict leads to the same node being uploaded. Every other
                    // verdict just shows a message.
                    serviceFileInfo = senselockUtility.CheckUpdateFile((ServiceAPILib.IXMLDOMNode)oDominput.firstChild);
                    switch(serviceFileInfo)
                    {
                        case LicenseFileStateInfo.licenseOK:
                            senselockUtility.UploadUpdate((ServiceAPILib.IXMLDOMNode)oDominput.firstChild);
                            break;
                        case LicenseFileStateInfo.licenseExpired:
                            System.Windows.Forms.MessageBox.Show("license updates expired...");
                            break;
                        case LicenseFileStateInfo.licenseNotTrusted:
                            System.Windows.Forms.MessageBox.Show("license update not trusted...");
                            break;
                        case LicenseFileStateInfo.licensePending:
                            System.Windows.Forms.MessageBox.Show("license update pending...");
                            break;
                        // Covers refused and any other state not listed above.
                        default:
                            System.Windows.Forms.MessageBox.Show("license updates allow...");
                            break;
                    }
                    // Close runs for every verdict. It also runs before Service_Load, which opens
                    // the device and the utility again through ReadDeviceInfo.
                    senselockUtility.Close();
                    if (serviceFileInfo == LicenseFileStateInfo.licenseOK)
                    {
                        // Refreshes the license and serial labels so they show the state after the
                        // upload, then confirms.
                        Service_Load(null, null);
                        System.Windows.Forms.MessageBox.Show("license update done");
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Device " + sGUID + " can not be open", "warning", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SaveAndOpenLogFile()
        {
            string sFileName;

            // The file name is fixed, so each right-click save overwrites the previous file in the
            // local application data folder.
            sFileName = System.Environment.GetEnvironmentVariable("LOCALAPPDATA") + "\\cosenselog.xml";
            SaveLogFile(sFileName);
            // The freshly written path is handed to Process.Start, so the file is opened by
            // whatever the system associates with it.
            System.Diagnostics.Process.Start(sFileName);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SaveLogFile(string sFileName)
        {
            ILogHelper logHelper;
            CarAPILib.IExchange carExchange;
            CarExchangeStorageLib.IExchangeStorage storage;
            CarExchangeStorageLib.IXMLDOMNode exportNode;
            UTF8Encoding enc;

            // A new helper is created on each save. Data posted to it goes into the file written
            // below.
            logHelper = new ServiceAPILib.CoLogHelperClass();
            if (connectionControl_ != null)
            {
                // The exchange object and its storage are reached through casts on COM properties,
                // so an unexpected type throws here.
                carExchange = (CarAPILib.IExchange)connectionControl_.Exchange;
                storage = (CarExchangeStorageLib.IExchangeStorage)carExchange.exchangeStorage;
                exportNode = (CarExchangeStorageLib.IXMLDOMNode)storage.ExportToXML();
                // Passing true only affects GetPreamble. GetBytes never emits a byte order mark,
                // so the posted bytes start with the XML declaration.
                enc = new UTF8Encoding(true);
                // The declaration is prefixed to the exported node's XML text, and the result is
                // posted under the "CoLog" key.
                logHelper.PostData("CoLog", enc.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>" + exportNode.xml));
            }
            // This runs even when there is no connection control, so a file is written either way.
            logHelper.ExportToFile(sFileName);
        }
    }
}
