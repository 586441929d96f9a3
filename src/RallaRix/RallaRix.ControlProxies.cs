using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using RallaRix.Properties;

namespace RallaRix
{
    public partial class RallaRix : Form
    {
        internal static object ExportStorageToXml(object e)
        {
            // Every helper here casts its argument. An object of the wrong type throws
            // InvalidCastException, and a null passes the cast but throws on member access.
            return ((global::CarExchangeStorageLib.IExchangeStorage)e).ExportToXML();
        }

        internal static object AppendXmlNode(object e, object o)
        {
            // Returns the appended node, which MSXML may move from its old parent.
            return ((MSXML2.IXMLDOMNode)e).appendChild((MSXML2.IXMLDOMNode)o);
        }

        internal static void SaveXmlDocument(object e, object o)
        {
            ((MSXML2.IXMLDOMDocument)e).save(o);
        }

        internal static bool IsCheckBoxChecked(object e)
        {
            return ((CheckBox)e).Checked;
        }

        internal static void SetFormTopMost(object e, bool o)
        {
            ((Form)e).TopMost = o;
        }

        internal static MouseButtons GetLinkClickButton(object e)
        {
            return ((LinkLabelLinkClickedEventArgs)e).Button;
        }

        internal static void SaveAndOpenServiceLog(object e)
        {
            ((Service)e).SaveAndOpenLogFile();
        }

        internal static int GetDrawItemIndex(object e)
        {
            // This can be -1 when the combo draws its edit area with nothing selected, so it must
            // be checked before indexing Items.
            return ((DrawItemEventArgs)e).Index;
        }

        internal static object GetControlFont(object e)
        {
            return ((Control)e).Font;
        }

        internal static object GetBlackBrush()
        {
            // This is the shared cached brush. Disposing it would break every later draw that uses
            // it.
            return Brushes.Black;
        }

        internal static bool IsItemAvailable(object e)
        {
            return ((ComboBoxItem)e).Available;
        }

        internal static Color GetBlackColor()
        {
            return Color.Black;
        }

        internal static Color GetGrayColor()
        {
            return Color.Gray;
        }

        internal static object GetGrayBrush()
        {
            return Brushes.Gray;
        }

        internal static void DrawItemBackground(object e)
        {
            ((DrawItemEventArgs)e).DrawBackground();
        }

        internal static object GetItemParent(object e)
        {
            return ((ComboBoxItem)e).Parent;
        }

        internal static object GetDrawItemGraphics(object e)
        {
            return ((DrawItemEventArgs)e).Graphics;
        }

        internal static Rectangle GetDrawItemBounds(object e)
        {
            return ((DrawItemEventArgs)e).Bounds;
        }

        internal static void DrawItemText(object e, object o, object @as, object aw, RectangleF ax)
        {
            ((Graphics)e).DrawString((string)o, (Font)@as, (Brush)aw, ax);
        }

        internal static void DrawItemFocusRectangle(object e)
        {
            ((DrawItemEventArgs)e).DrawFocusRectangle();
        }

        internal static object GetEcuFunctions(object e)
        {
            return ((ECUHelper)e).ecuFunctions;
        }

        internal static char GetPressedKeyChar(object e)
        {
            return ((KeyPressEventArgs)e).KeyChar;
        }

        internal static bool TryFocusControl(object e)
        {
            // Returns false when the control cannot take focus, for example while it is hidden or
            // disabled.
            return ((Control)e).Focus();
        }

        internal static bool IsControlVisible(object e)
        {
            return ((Control)e).Visible;
        }

        internal static void SetControlVisible(object e, bool o)
        {
            ((Control)e).Visible = o;
        }

        internal static Rectangle GetVirtualScreenBounds()
        {
            // This covers all monitors, so its origin can be negative when a screen lies left of
            // or above the primary one.
            return SystemInformation.VirtualScreen;
        }

        internal static void SetFormSize(object e, Size o)
        {
            ((Form)e).Size = o;
        }

        internal static object GetExecutablePath()
        {
            return Application.ExecutablePath;
        }

        internal static object GetDirectoryOfPath(object e)
        {
            // Returns null for a root path, and Path.Combine then throws on it.
            return Path.GetDirectoryName((string)e);
        }

        internal static object CombinePaths(object e, object o)
        {
            // If the second part is rooted, the first part is dropped. Null in either part throws.
            return Path.Combine((string)e, (string)o);
        }

        internal static object GetFullFilePath(object e)
        {
            // A relative path is resolved against the process's current directory, which is not
            // necessarily the executable's folder.
            return Path.GetFullPath((string)e);
        }

        internal static object GetItemHelpPath(object e)
        {
            return ((ComboBoxItem)e).HelpPath;
        }

        internal static object GetBrowserUrl(object e)
        {
            return ((WebBrowser)e).Url;
        }

        internal static bool AreUrisEqual(object e, object o)
        {
            // Uri's == operator compares values and accepts null, so two nulls are equal and one
            // null is not. Url is null before any page has loaded.
            return (Uri)e == (Uri)o;
        }

        /// <summary>
        /// Navigate only starts loading and returns at once; the page is not ready until ReadyState
        /// reaches Complete, and Document and Url may still refer to the previous page.
        /// </summary>
        internal static void NavigateBrowser(object e, object o)
        {
            ((WebBrowser)e).Navigate((string)o);
        }

        /// <summary>
        /// Runs every queued window message before returning, so click, timer and DrawItem handlers
        /// can run inside this call and change form state the caller was relying on.
        /// </summary>
        internal static void ProcessPendingMessages()
        {
            Application.DoEvents();
        }

        internal static WebBrowserReadyState GetBrowserReadyState(object e)
        {
            return ((WebBrowser)e).ReadyState;
        }

        internal static object GetBrowserDocument(object e)
        {
            return ((WebBrowser)e).Document;
        }

        internal static bool AreHtmlDocumentsEqual(object e, object o)
        {
            // Uses the == operator that HtmlDocument defines, not a raw reference check, because
            // each call to Document may return a new wrapper object.
            return (HtmlDocument)e == (HtmlDocument)o;
        }

        internal static object GetHtmlElementById(object e, object o)
        {
            // Returns null when the page has no element with that id, so callers must check before
            // setting InnerHtml.
            return ((HtmlDocument)e).GetElementById((string)o);
        }

        internal static bool AreHtmlElementsEqual(object e, object o)
        {
            return (HtmlElement)e == (HtmlElement)o;
        }

        internal static void SetHtmlElementInnerHtml(object e, object o)
        {
            ((HtmlElement)e).InnerHtml = (string)o;
        }

        internal static object GetAppSettings()
        {
            return global::RallaRix.Properties.Settings.Default;
        }

        internal static void SetLastEcuType(object e, int value)
        {
            ((global::RallaRix.Properties.Settings)e).LastECUType = value;
        }

        internal static void SaveAppSettings(object e)
        {
            ((System.Configuration.SettingsBase)e).Save();
        }

        internal static int GetLastEcuType(object e)
        {
            return ((global::RallaRix.Properties.Settings)e).LastECUType;
        }

        internal static object GetItemsEnumerator(object e)
        {
            return ((ComboBox.ObjectCollection)e).GetEnumerator();
        }

        internal static object GetEnumeratorCurrent(object e)
        {
            // Only valid after AdvanceEnumerator has returned true.
            return ((IEnumerator)e).Current;
        }

        internal static void SetComboSelectedItem(object e, object o)
        {
            ((ComboBox)e).SelectedItem = o;
        }

        internal static bool AdvanceEnumerator(object e)
        {
            // The collection must not change while it is being enumerated, or the next MoveNext
            // throws.
            return ((IEnumerator)e).MoveNext();
        }

        internal static void DisposeObject(object e)
        {
            ((IDisposable)e).Dispose();
        }

        internal static System.TimeSpan GetStopwatchElapsed(object e)
        {
            return ((Stopwatch)e).Elapsed;
        }

        /// <summary>
        /// The format may only use {0} to {2}. A higher index throws FormatException.
        /// </summary>
        internal static object FormatText(object e, object o, object @as, object aw)
        {
            return string.Format((string)e, o, @as, aw);
        }

        internal static void DisposeForm(object e, bool o)
        {
            ((RallaRix)e).Dispose(o);
        }

        internal static void SuspendControlLayout(object e)
        {
            ((Control)e).SuspendLayout();
        }

        internal static void SetControlLocation(object e, Point o)
        {
            ((Control)e).Location = o;
        }

        internal static void SetControlName(object e, object o)
        {
            ((Control)e).Name = (string)o;
        }

        internal static void SetControlSize(object e, Size o)
        {
            ((Control)e).Size = o;
        }

        internal static void SetControlTabIndex(object e, int o)
        {
            ((Control)e).TabIndex = o;
        }

        internal static void SetButtonUseVisualStyleBackColor(object e, bool o)
        {
            ((ButtonBase)e).UseVisualStyleBackColor = o;
        }

        internal static void AddControlClickHandler(object e, object o)
        {
            ((Control)e).Click += (EventHandler)o;
        }

        internal static void SetControlAutoSize(object e, bool o)
        {
            ((Control)e).AutoSize = o;
        }

        internal static void SetFileDialogDefaultExt(object e, object o)
        {
            ((FileDialog)e).DefaultExt = (string)o;
        }

        internal static void SetFileDialogFilter(object e, object o)
        {
            ((FileDialog)e).Filter = (string)o;
        }

        internal static Color GetWindowBackgroundColor()
        {
            return SystemColors.Window;
        }

        internal static void SetControlBackColor(object e, Color o)
        {
            ((Control)e).BackColor = o;
        }

        /// <summary>
        /// DrawItem is raised only in the owner-draw modes. In Normal mode the handler added below
        /// never runs, and ItemHeight has no effect.
        /// </summary>
        internal static void SetComboDrawMode(object e, DrawMode o)
        {
            ((ComboBox)e).DrawMode = o;
        }

        internal static Color GetWindowTextColor()
        {
            return SystemColors.WindowText;
        }

        internal static void SetControlForeColor(object e, Color o)
        {
            ((Control)e).ForeColor = o;
        }

        internal static void SetListFormattingEnabled(object e, bool o)
        {
            ((ListControl)e).FormattingEnabled = o;
        }

        internal static void SetComboItemHeight(object e, int o)
        {
            ((ComboBox)e).ItemHeight = o;
        }

        internal static void AddComboItems(object e, object o)
        {
            ((ComboBox.ObjectCollection)e).AddRange((object[])o);
        }

        internal static void AddComboDrawItemHandler(object e, object o)
        {
            ((ComboBox)e).DrawItem += (DrawItemEventHandler)o;
        }

        internal static void AddComboSelectedIndexChangedHandler(object e, object o)
        {
            ((ComboBox)e).SelectedIndexChanged += (EventHandler)o;
        }

        internal static void AddControlKeyPressHandler(object e, object o)
        {
            ((Control)e).KeyPress += (KeyPressEventHandler)o;
        }

        internal static void AddComboDropDownClosedHandler(object e, object o)
        {
            ((ComboBox)e).DropDownClosed += (EventHandler)o;
        }

        internal static void AddCheckBoxCheckedChangedHandler(object e, object o)
        {
            ((CheckBox)e).CheckedChanged += (EventHandler)o;
        }

        internal static void SetLabelTabStop(object e, bool o)
        {
            ((Label)e).TabStop = o;
        }

        internal static void AddLinkLabelLinkClickedHandler(object e, object o)
        {
            ((LinkLabel)e).LinkClicked += (LinkLabelLinkClickedEventHandler)o;
        }

        internal static void SetControlAnchor(object e, AnchorStyles o)
        {
            ((Control)e).Anchor = o;
        }

        internal static void SetControlMinimumSize(object e, Size o)
        {
            ((Control)e).MinimumSize = o;
        }

        internal static void SetTimerInterval(object e, int o)
        {
            ((Timer)e).Interval = o;
        }

        internal static void AddTimerTickHandler(object e, object o)
        {
            ((Timer)e).Tick += (EventHandler)o;
        }

        internal static void SetContainerAutoScaleDimensions(object e, SizeF o)
        {
            ((ContainerControl)e).AutoScaleDimensions = o;
        }

        internal static void SetContainerAutoScaleMode(object e, AutoScaleMode o)
        {
            ((ContainerControl)e).AutoScaleMode = o;
        }

        internal static void SetFormClientSize(object e, Size o)
        {
            ((Form)e).ClientSize = o;
        }

        internal static object GetChildControls(object e)
        {
            return ((Control)e).Controls;
        }

        internal static void AddChildControl(object e, object o)
        {
            ((Control.ControlCollection)e).Add((Control)o);
        }

        internal static void SetFormBorderStyle(object e, FormBorderStyle o)
        {
            ((Form)e).FormBorderStyle = o;
        }

        internal static void SetFormMaximizeBox(object e, bool o)
        {
            ((Form)e).MaximizeBox = o;
        }

        internal static void SetFormMinimizeBox(object e, bool o)
        {
            ((Form)e).MinimizeBox = o;
        }

        internal static void SetControlIdentifier(object e, object o)
        {
            ((Control)e).Name = (string)o;
        }

        internal static void ResumeControlLayout(object e, bool o)
        {
            ((Control)e).ResumeLayout(o);
        }

        internal static void PerformControlLayout(object e)
        {
            ((Control)e).PerformLayout();
        }

        public partial class ComboBoxItem
        {
            string textValue;
            object itemValue;
            string helpPathValue;
            ushort licenseIndexValue;
            bool availableFlag;
            bool permanentlyAvailableFlag;
            ComboBoxItem parentItem;
            bool groupItem;

            public string Text { get => textValue; set => textValue = value; }

            public object Value { get => itemValue; set => itemValue = value; }

            public string HelpPath { get => helpPathValue; set => helpPathValue = value; }

            public ushort LicenseIndex { get => licenseIndexValue; set => licenseIndexValue = value; }

            public bool Available { get => availableFlag; set => availableFlag = value; }

            public bool PermanentlyAvailable { get => permanentlyAvailableFlag; set => permanentlyAvailableFlag = value; }

            public ComboBoxItem Parent { get => parentItem; set => parentItem = value; }
        }
    }
}
