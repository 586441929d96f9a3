using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using CarExchangeStorageLib;

namespace RallaRix
{
    public partial class RallaRix : Form
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnReadClick(object sender, EventArgs e)
        {
            // Both read and write need a helper for the chosen unit type; without one there is
            // nothing to build a sequence from.
            if (this.ecuHelper == null)
            {
                MessageBox.Show("No storage selected.", "ML 2 Mini");
                return;
            }
            // Default file name is the device text plus a timestamp.
            this.saveFileDialog.FileName = string.Concat(this.deviceComboBox.Text, "_", DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
            if (DialogResult.OK != this.saveFileDialog.ShowDialog())
            {
                return;
            }
            // The helper fills this list by reference. Only a successful build replaces the
            // pending sequence below, so a failed build leaves the previous one untouched.
            List<IExchangeStorage> data = new List<IExchangeStorage>();
            if (!this.ecuHelper.GenerateReadSequence(ref data, this.saveFileDialog.FileName))
            {
                MessageBox.Show("Select a valid ECU type");
                return;
            }
            // Resetting the storage index and busy flag before handing over the list lets the
            // sequence start from a clean state.
            this.storageIndex = 0;
            this.isBusy = false;
            this.exchangeStorages = data;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnWriteClick(object sender, EventArgs e)
        {
            if (this.ecuHelper == null)
            {
                MessageBox.Show("No storage selected.", "ML 2 Mini");
                return;
            }
            if (DialogResult.OK != this.openFileDialog.ShowDialog())
            {
                return;
            }
            // The whole file is read into memory at once; the cast to int limits it to files under
            // 2 GB. The reader is closed once the bytes are read.
            BinaryReader br = new BinaryReader(File.OpenRead(this.openFileDialog.FileName), Encoding.Default);
            byte[] buffer = br.ReadBytes((int)br.BaseStream.Length);
            br.Close();
            List<IExchangeStorage> data = new List<IExchangeStorage>();
            // An exception while building the write sequence is logged together with the file name
            // and its raw bytes, and then ends the click as a failed build does.
            try
            {
                if (!this.ecuHelper.GenerateWriteSequence(ref data, buffer, this.openFileDialog.FileName))
                {
                    MessageBox.Show("Select a valid ECU type");
                    return;
                }
            }
            catch (Exception ex)
            {
                ServiceAPILib.CoLogHelper logHelper = new ServiceAPILib.CoLogHelperClass();
                logHelper.PostString(ServiceAPILib.LogStringType.LOGSTR_ERROR, ConcatStrings("Problem in writing sequence. ", ex.ToString()));
                logHelper.PostData(this.openFileDialog.FileName, buffer);
                MessageBox.Show("Select a valid ECU type");
                return;
            }
            this.storageIndex = 0;
            this.isBusy = false;
            this.exchangeStorages = data;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void SaveStorageToXml(ref List<IExchangeStorage> storages, string path)
        {
            MSXML2.IXMLDOMDocument xml = new MSXML2.DOMDocumentClass();
            // Loading the fixed root can only fail if the XML parser itself is unusable; in that
            // case nothing is saved.
            if (!xml.loadXML("<Main/>"))
            {
                return;
            }
            MSXML2.IXMLDOMNode main = (MSXML2.IXMLDOMNode)xml.documentElement;
            foreach (IExchangeStorage storage in storages)
            {
                CarExchangeStorageLib.IXMLDOMNode node = (CarExchangeStorageLib.IXMLDOMNode)storage.ExportToXML();
                // The node comes from the storage library's own DOM interface and is recast to
                // MSXML so it can be appended to this document.
                main.appendChild((MSXML2.IXMLDOMNode)node);
            }
            xml.save(path);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnCheckBoxChanged(object sender, EventArgs e)
        {
            this.TopMost = ((CheckBox)sender).Checked;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Service service;
            // A right click always opens the service dialog in opened-device mode, whether or not
            // a device is open, and skips the refresh below.
            if (e.Button == MouseButtons.Right)
            {
                service = new Service(true, connectionControl);
                service.ShowDialog();
                return;
            }
            bool deviceOpened = carApiUtilities.DeviceOpened();
            service = new Service(deviceOpened, connectionControl);
            service.ShowDialog();
            // After a session with no device open the unit list and data are reloaded, since the
            // service dialog may have changed them.
            if (deviceOpened)
            {
                return;
            }
            PopulateEcuTypes();
            ReadEcuData();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnDrawItem(object sender, DrawItemEventArgs e)
        {
            // Index is -1 when the combo box draws an empty entry.
            if (e.Index < 0)
            {
                return;
            }
            // Supported items use the normal style, unsupported groups are bold, and other
            // unsupported items are gray.
            ComboBoxItem item = (ComboBoxItem)((ComboBox)sender).Items[e.Index];
            Font baseFont = ((ComboBox)sender).Font;
            Font font;
            Brush brush;
            if (item.Available)
            {
                brush = Brushes.Black;
                // A new Font is created on every draw and disposed after the text is drawn.
                font = new Font(baseFont, FontStyle.Regular);
            }
            else if (item.GroupItem)
            {
                brush = Brushes.Black;
                font = new Font(baseFont, FontStyle.Bold);
            }
            else
            {
                brush = Brushes.Gray;
                font = new Font(baseFont, FontStyle.Regular);
            }
            e.DrawBackground();
            float indent = 0f;
            // Each ancestor adds 15 pixels of indent, so an item two levels deep starts 30 pixels
            // to the right.
            for (ComboBoxItem parent = item.Parent; parent != null; parent = parent.Parent)
            {
                indent += 15f;
            }
            e.Graphics.DrawString(item.ToString(), font, brush, new RectangleF(e.Bounds.X + indent, e.Bounds.Y, e.Bounds.Width - indent, e.Bounds.Height));
            font.Dispose();
            e.DrawFocusRectangle();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateButtonStates(object sender, EventArgs e)
        {
            ComboBoxItem item = (ComboBoxItem)((ComboBox)sender).SelectedItem;
            if (item == null || !item.Available)
            {
                this.StartButton.Enabled = false;
                this.WriteButton.Enabled = false;
                this.ReadButton.Enabled = false;
            }
            else
            {
                this.StartButton.Enabled = true;
                // The buttons follow the functions of the selected type. Read enables ReadButton
                // and Write enables WriteButton. If no helper can be created, both keep their
                // current state.
                ECUHelper helper = CreateEcuHelper((ECUHelper.ECUType)item.Value);
                if (helper != null)
                {
                    this.WriteButton.Enabled = false;
                    this.ReadButton.Enabled = false;
                    ECUHelper.ECUFunctions[] functions = helper.ecuFunctions;
                    for (int i = 0; i < functions.Length; i++)
                    {
                        ECUHelper.ECUFunctions function = functions[i];
                        switch (function)
                        {
                            case ECUHelper.ECUFunctions.Read:
                                this.ReadButton.Enabled = true;
                                break;
                            case ECUHelper.ECUFunctions.Write:
                                this.WriteButton.Enabled = true;
                                break;
                        }
                    }
                }
            }
            // Runs even when item is null, so the manual page and info area are updated for an
            // empty selection too.
            SelectManualPage(item);
            UpdateItemInfo(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void InvokeOnUiThread(object sender, EventArgs e)
        {
            ComboBoxSelectionHandler handler = new ComboBoxSelectionHandler();
            handler.Owner = this;
            handler.sender = sender;
            // Invoke blocks until the selection is applied on the UI thread.
            Invoke(new Action(handler.ApplySelection));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            if (this.deviceComboBox.SelectedItem == null)
            {
                return;
            }
            char key = e.KeyChar;
            switch (key)
            {
                // Enter connects only when no device is open, Escape disconnects only when one is,
                // and both then move focus to the start button.
                case '\r':
                    {
                        if (!carApiUtilities.DeviceOpened())
                        {
                            ConnectEcu((ECUHelper.ECUType)((ComboBoxItem)this.deviceComboBox.SelectedItem).Value);
                        }
                        this.StartButton.Focus();
                        break;
                    }
                case (char)27:
                    {
                        if (carApiUtilities.DeviceOpened())
                        {
                            DisconnectDevice();
                        }
                        this.StartButton.Focus();
                        break;
                    }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnManualLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ResizeForBrowser(!this.helpBrowser.Visible);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ResizeForBrowser(bool show)
        {
            int height;
            ComboBoxItem item;
            Rectangle workingArea;
            if (!show)
            {
                this.helpBrowser.Visible = false;
                this.Size = new Size(300, 165);
                this.siteLink.Text = "Show online manual";
                return;
            }
            this.helpBrowser.Visible = true;
            workingArea = SystemInformation.WorkingArea;
            height = workingArea.Height - 50;
            // The height is capped at 800 pixels or the working area minus 50, whichever is
            // smaller. On a 768-pixel working area that gives 718.
            this.Size = new Size(700, 800 < height ? 800 : height);
            if (this.deviceComboBox.SelectedItem != null)
            {
                item = (ComboBoxItem)this.deviceComboBox.SelectedItem;
                SelectManualPage(item);
            }
            NavigateManual();
            this.siteLink.Text = "Hide online manual";
        }
    }
}
