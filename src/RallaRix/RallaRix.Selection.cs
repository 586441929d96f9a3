using System;
using System.IO;
using System.Windows.Forms;

namespace RallaRix
{
    /// <summary>
    /// Main form for the RallaRix application.
    /// </summary>
    public partial class RallaRix : System.Windows.Forms.Form
    {
        #region Event Handlers

        private void LoadSelectedItem(ComboBoxItem item)
        {
            if (!helpBrowser.Visible) { return; }
            // The folder resolves against the executable's directory, not the working directory.
            string url = StringResources.StringLookup.GetString(15324)
                + Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), StringResources.StringLookup.GetString(15356)))
                + item.HelpPath;

            // Skipping an identical URL keeps a reselected device from reloading the page.
            if (helpBrowser.Url == null || helpBrowser.Url.ToString() != url)
            {
                helpBrowser.Navigate(url);
                // Navigate returns before the page loads, so this loop pumps messages until
                // ReadyState reaches Complete. Without DoEvents it would never finish, and other
                // UI events can run inside it.
                while (helpBrowser.ReadyState != WebBrowserReadyState.Complete)
                {
                    Application.DoEvents();
                }
            }
        }

        private void SetElementValue(string text)
        {
            if (helpBrowser.Document == null) { return; }
            HtmlElement element = helpBrowser.Document.GetElementById("txtVIN");
            if (element == null) { return; }
            element.InnerHtml = text;
        }
        /// <summary>
        /// Stores the selected item's value as the last used ECU type.
        /// </summary>
        /// <param name="item">The selected combo box item.</param>
        private void OnItemSelected(object item)
        {
            // Value must hold a boxed int or the cast throws. Saving here lets FillItems restore it
            // next start.
            Properties.Settings.Default.LastECUType = (int)((ComboBoxItem)item).Value;
            Properties.Settings.Default.Save();
        }
        /// <summary>
        /// Selects the item that matches the last used ECU type.
        /// </summary>
        private void FillItems()
        {
            int lastEcuType = Properties.Settings.Default.LastECUType;
            foreach (object item in deviceComboBox.Items)
            {
                // The first match wins. With none, the selection stays as it was.
                if ((int)((ComboBoxItem)item).Value == lastEcuType)
                {
                    deviceComboBox.SelectedItem = item;
                    break;
                }
            }
        }
        /// <summary>
        /// Updates the elapsed time label.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnTimerTick(object sender, EventArgs e)
        {
            TimeSpan elapsed = stepStopwatch.Elapsed;
            // Hours excludes whole days, so 25 hours shows as 01:00:00.
            footerLabel.Text = string.Format("Command Execution Time (HH:MM:SS): {0:00}:{1:00}:{2:00}",
                elapsed.Hours, elapsed.Minutes, elapsed.Seconds);
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
