/*
 * Static helpers that take and return plain object values and forward one member access, call or
 * event subscription to the real WinForms, drawing, path, settings, COM XML or diagnostics type,
 * reached by casting each argument. Each helper first casts its arguments, so a wrongly typed
 * argument throws InvalidCastException, and a null argument usually passes the cast but fails on
 * the member access. Several helpers are meant to be used together: the owner-draw group reads
 * DrawItemEventArgs and paints an item, the enumerator group walks a collection, and the layout
 * group suspends, configures and resumes controls. The nested ComboBoxItem class holds the data
 * for an entry in a combo box list.
 */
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
        internal static object ExportStorageToXml(object storage)
        {
            // Casting a COM object to the interface makes the runtime query it for that interface,
            // so an object without it throws InvalidCastException here rather than in ExportToXML.
            return ((global::CarExchangeStorageLib.IExchangeStorage)storage).ExportToXML();
        }

        internal static object AppendXmlNode(object parentNode, object newChild)
        {
            // Returns the node that appendChild gives back, not the parent, so a caller can keep
            // building beneath the new child.
            return ((MSXML2.IXMLDOMNode)parentNode).appendChild((MSXML2.IXMLDOMNode)newChild);
        }

        /// <summary>
        /// The path stays an object and goes uncast to the COM save call.
        /// </summary>
        internal static void SaveXmlDocument(object document, object path)
        {
            ((MSXML2.IXMLDOMDocument)document).save(path);
        }

        internal static bool IsCheckBoxChecked(object checkBox)
        {
            return ((CheckBox)checkBox).Checked;
        }

        internal static void SetFormTopMost(object form, bool topMost)
        {
            ((Form)form).TopMost = topMost;
        }

        internal static MouseButtons GetLinkClickButton(object linkClickedArgs)
        {
            // Reports which mouse button clicked the link, so a handler can treat left and right
            // clicks differently.
            return ((LinkLabelLinkClickedEventArgs)linkClickedArgs).Button;
        }

        internal static void SaveAndOpenServiceLog(object service)
        {
            ((Service)service).SaveAndOpenLogFile();
        }

        internal static int GetDrawItemIndex(object drawItemArgs)
        {
            // Index is -1 when there is no item to draw, for example the edit part of a combo box
            // with nothing selected, so a caller must check it before indexing the item list.
            return ((DrawItemEventArgs)drawItemArgs).Index;
        }

        internal static object GetControlFont(object control)
        {
            return ((Control)control).Font;
        }

        internal static object GetBlackBrush()
        {
            // Brushes.Black is a shared system brush; callers must not dispose it, since later
            // drawing through it would then fail.
            return Brushes.Black;
        }

        internal static bool IsItemAvailable(object item)
        {
            // Reads the flag straight from ComboBoxItem, so the result is whatever was last
            // assigned, false for a new item.
            return ((ComboBoxItem)item).Available;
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

        /// <summary>
        /// Owner-draw painting order is background first, then text, then the focus rectangle, so
        /// the focus outline ends up on top.
        /// </summary>
        internal static void DrawItemBackground(object drawItemArgs)
        {
            ((DrawItemEventArgs)drawItemArgs).DrawBackground();
        }

        internal static object GetItemParent(object item)
        {
            // Null when the item was never given a parent.
            return ((ComboBoxItem)item).Parent;
        }

        internal static object GetDrawItemGraphics(object drawItemArgs)
        {
            return ((DrawItemEventArgs)drawItemArgs).Graphics;
        }

        internal static Rectangle GetDrawItemBounds(object drawItemArgs)
        {
            // The bounds are in the coordinates of the list being drawn; DrawItemText takes them
            // as a RectangleF layout box.
            return ((DrawItemEventArgs)drawItemArgs).Bounds;
        }

        /// <summary>
        /// The text is clipped and wrapped within layoutRectangle; a null text casts fine and
        /// DrawString then throws ArgumentNullException.
        /// </summary>
        internal static void DrawItemText(object graphics, object text, object font, object brush, RectangleF layoutRectangle)
        {
            ((Graphics)graphics).DrawString((string)text, (Font)font, (Brush)brush, layoutRectangle);
        }

        internal static void DrawItemFocusRectangle(object drawItemArgs)
        {
            ((DrawItemEventArgs)drawItemArgs).DrawFocusRectangle();
        }

        internal static object GetEcuFunctions(object ecuHelper)
        {
            // Returns the ecuFunctions field of the ECUHelper passed in.
            return ((ECUHelper)ecuHelper).ecuFunctions;
        }

        internal static char GetPressedKeyChar(object keyPressArgs)
        {
            return ((KeyPressEventArgs)keyPressArgs).KeyChar;
        }

        internal static bool TryFocusControl(object control)
        {
            // Focus returns false when the control cannot take focus, such as when it is hidden or
            // disabled, and does not throw.
            return ((Control)control).Focus();
        }

        internal static bool IsControlVisible(object control)
        {
            return ((Control)control).Visible;
        }

        internal static void SetControlVisible(object control, bool visible)
        {
            ((Control)control).Visible = visible;
        }

        internal static Rectangle GetVirtualScreenBounds()
        {
            // The virtual screen covers all monitors together, so X or Y is negative when a
            // monitor lies left of or above the primary one.
            return SystemInformation.VirtualScreen;
        }

        internal static void SetFormSize(object form, Size size)
        {
            ((Form)form).Size = size;
        }

        internal static object GetExecutablePath()
        {
            // Full path of the running executable; GetDirectoryOfPath turns it into its folder.
            return Application.ExecutablePath;
        }

        internal static object GetDirectoryOfPath(object path)
        {
            // For a path such as C:\app\x.exe this gives C:\app; for a root such as C:\ it gives
            // null.
            return Path.GetDirectoryName((string)path);
        }

        internal static object CombinePaths(object firstPath, object secondPath)
        {
            // If the second path is rooted, Path.Combine returns it unchanged and drops the first,
            // so "C:\app" with "help\a.htm" gives "C:\app\help\a.htm" but with "D:\a.htm" gives
            // "D:\a.htm".
            return Path.Combine((string)firstPath, (string)secondPath);
        }

        internal static object GetFullFilePath(object path)
        {
            // Relative paths resolve against the process's current working directory, not the
            // executable's folder.
            return Path.GetFullPath((string)path);
        }

        internal static object GetItemHelpPath(object item)
        {
            return ((ComboBoxItem)item).HelpPath;
        }

        internal static object GetBrowserUrl(object browser)
        {
            return ((WebBrowser)browser).Url;
        }

        internal static bool AreUrisEqual(object first, object second)
        {
            // The casts make C# pick Uri's overloaded == rather than object reference equality, so
            // two separate Uri objects for the same address compare equal.
            return (Uri)first == (Uri)second;
        }

        internal static void NavigateBrowser(object browser, object url)
        {
            ((WebBrowser)browser).Navigate((string)url);
        }

        internal static void ProcessPendingMessages()
        {
            // Runs queued window messages on this thread before returning, so other event
            // handlers, timer ticks included, can run inside this call.
            Application.DoEvents();
        }

        internal static WebBrowserReadyState GetBrowserReadyState(object browser)
        {
            // ReadyState changes only as the browser processes messages on the UI thread, so a
            // loop waiting for Complete must also call ProcessPendingMessages.
            return ((WebBrowser)browser).ReadyState;
        }

        internal static object GetBrowserDocument(object browser)
        {
            return ((WebBrowser)browser).Document;
        }

        internal static bool AreHtmlDocumentsEqual(object first, object second)
        {
            // As with the Uri helper, the casts select HtmlDocument's own == operator instead of
            // reference comparison of the boxed objects.
            return (HtmlDocument)first == (HtmlDocument)second;
        }

        internal static object GetHtmlElementById(object htmlDocument, object id)
        {
            // Returns null when no element has that id.
            return ((HtmlDocument)htmlDocument).GetElementById((string)id);
        }

        internal static bool AreHtmlElementsEqual(object first, object second)
        {
            // Uses HtmlElement's == operator, so a lookup that found nothing can be tested by
            // comparing against null.
            return (HtmlElement)first == (HtmlElement)second;
        }

        internal static void SetHtmlElementInnerHtml(object element, object html)
        {
            ((HtmlElement)element).InnerHtml = (string)html;
        }

        internal static object GetAppSettings()
        {
            // Settings.Default is one shared instance, so every caller sees the same values.
            return global::RallaRix.Properties.Settings.Default;
        }

        /// <summary>
        /// The change stays in memory until SaveAppSettings is called on the same settings object.
        /// </summary>
        internal static void SetLastEcuType(object settings, int value)
        {
            ((global::RallaRix.Properties.Settings)settings).LastECUType = value;
        }

        internal static void SaveAppSettings(object settings)
        {
            ((System.Configuration.SettingsBase)settings).Save();
        }

        internal static int GetLastEcuType(object settings)
        {
            return ((global::RallaRix.Properties.Settings)settings).LastECUType;
        }

        /// <summary>
        /// Walk order: get the enumerator, call AdvanceEnumerator, and read GetEnumeratorCurrent
        /// only after it returned true; reading Current before the first advance or after a false
        /// result is not valid.
        /// </summary>
        internal static object GetItemsEnumerator(object items)
        {
            return ((ComboBox.ObjectCollection)items).GetEnumerator();
        }

        internal static object GetEnumeratorCurrent(object enumerator)
        {
            return ((IEnumerator)enumerator).Current;
        }

        internal static void SetComboSelectedItem(object comboBox, object item)
        {
            ((ComboBox)comboBox).SelectedItem = item;
        }

        internal static bool AdvanceEnumerator(object enumerator)
        {
            // Returns false once the items are exhausted, and at once for an empty list.
            return ((IEnumerator)enumerator).MoveNext();
        }

        /// <summary>
        /// Throws InvalidCastException if the object does not implement IDisposable.
        /// </summary>
        internal static void DisposeObject(object disposable)
        {
            ((IDisposable)disposable).Dispose();
        }

        internal static System.TimeSpan GetStopwatchElapsed(object stopwatch)
        {
            // On a running stopwatch each read returns a larger value; once stopped the value
            // stays fixed.
            return ((Stopwatch)stopwatch).Elapsed;
        }

        internal static object FormatText(object format, object first, object second, object third)
        {
            // Only placeholders {0} to {2} have arguments; a format using {3} or above throws
            // FormatException, and a null format throws ArgumentNullException.
            return string.Format((string)format, first, second, third);
        }

        /// <summary>
        /// Calls the form's protected Dispose(bool), which this class can reach; passing true
        /// releases managed resources as well.
        /// </summary>
        internal static void DisposeForm(object form, bool disposing)
        {
            ((RallaRix)form).Dispose(disposing);
        }

        /// <summary>
        /// Suspend calls nest, and layout resumes only when each is matched by a
        /// ResumeControlLayout, so property changes in between don't each trigger a layout pass.
        /// </summary>
        internal static void SuspendControlLayout(object control)
        {
            ((Control)control).SuspendLayout();
        }

        internal static void SetControlLocation(object control, Point location)
        {
            ((Control)control).Location = location;
        }

        internal static void SetControlName(object control, object name)
        {
            ((Control)control).Name = (string)name;
        }

        internal static void SetControlSize(object control, Size size)
        {
            ((Control)control).Size = size;
        }

        internal static void SetControlTabIndex(object control, int tabIndex)
        {
            ((Control)control).TabIndex = tabIndex;
        }

        internal static void SetButtonUseVisualStyleBackColor(object button, bool useVisualStyleBackColor)
        {
            ((ButtonBase)button).UseVisualStyleBackColor = useVisualStyleBackColor;
        }

        /// <summary>
        /// Adding the same handler twice makes it run twice per click; the handler must really be
        /// an EventHandler or the cast throws.
        /// </summary>
        internal static void AddControlClickHandler(object control, object handler)
        {
            ((Control)control).Click += (EventHandler)handler;
        }

        internal static void SetControlAutoSize(object control, bool autoSize)
        {
            ((Control)control).AutoSize = autoSize;
        }

        internal static void SetFileDialogDefaultExt(object fileDialog, object defaultExt)
        {
            ((FileDialog)fileDialog).DefaultExt = (string)defaultExt;
        }

        internal static void SetFileDialogFilter(object fileDialog, object filter)
        {
            ((FileDialog)fileDialog).Filter = (string)filter;
        }

        internal static Color GetWindowBackgroundColor()
        {
            return SystemColors.Window;
        }

        internal static void SetControlBackColor(object control, Color backColor)
        {
            ((Control)control).BackColor = backColor;
        }

        /// <summary>
        /// In an owner-draw mode the combo box raises DrawItem for each item instead of drawing the
        /// text itself, which the DrawItem helpers above take care of.
        /// </summary>
        internal static void SetComboDrawMode(object comboBox, DrawMode drawMode)
        {
            ((ComboBox)comboBox).DrawMode = drawMode;
        }

        internal static Color GetWindowTextColor()
        {
            return SystemColors.WindowText;
        }

        internal static void SetControlForeColor(object control, Color foreColor)
        {
            ((Control)control).ForeColor = foreColor;
        }

        internal static void SetListFormattingEnabled(object listControl, bool formattingEnabled)
        {
            ((ListControl)listControl).FormattingEnabled = formattingEnabled;
        }

        internal static void SetComboItemHeight(object comboBox, int itemHeight)
        {
            ((ComboBox)comboBox).ItemHeight = itemHeight;
        }

        /// <summary>
        /// Array covariance lets a ComboBoxItem[] pass the object[] cast; a non-array argument
        /// throws InvalidCastException.
        /// </summary>
        internal static void AddComboItems(object items, object newItems)
        {
            ((ComboBox.ObjectCollection)items).AddRange((object[])newItems);
        }

        internal static void AddComboDrawItemHandler(object comboBox, object handler)
        {
            ((ComboBox)comboBox).DrawItem += (DrawItemEventHandler)handler;
        }

        internal static void AddComboSelectedIndexChangedHandler(object comboBox, object handler)
        {
            ((ComboBox)comboBox).SelectedIndexChanged += (EventHandler)handler;
        }

        internal static void AddControlKeyPressHandler(object control, object handler)
        {
            ((Control)control).KeyPress += (KeyPressEventHandler)handler;
        }

        internal static void AddComboDropDownClosedHandler(object comboBox, object handler)
        {
            ((ComboBox)comboBox).DropDownClosed += (EventHandler)handler;
        }

        internal static void AddCheckBoxCheckedChangedHandler(object checkBox, object handler)
        {
            ((CheckBox)checkBox).CheckedChanged += (EventHandler)handler;
        }

        internal static void SetLabelTabStop(object label, bool tabStop)
        {
            ((Label)label).TabStop = tabStop;
        }

        internal static void AddLinkLabelLinkClickedHandler(object linkLabel, object handler)
        {
            ((LinkLabel)linkLabel).LinkClicked += (LinkLabelLinkClickedEventHandler)handler;
        }

        internal static void SetControlAnchor(object control, AnchorStyles anchor)
        {
            ((Control)control).Anchor = anchor;
        }

        internal static void SetControlMinimumSize(object control, Size minimumSize)
        {
            ((Control)control).MinimumSize = minimumSize;
        }

        /// <summary>
        /// Interval is in milliseconds; zero or a negative value makes the setter throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static void SetTimerInterval(object timer, int interval)
        {
            ((Timer)timer).Interval = interval;
        }

        /// <summary>
        /// Tick runs on the UI thread through the message loop, so ProcessPendingMessages can fire
        /// it.
        /// </summary>
        internal static void AddTimerTickHandler(object timer, object handler)
        {
            ((Timer)timer).Tick += (EventHandler)handler;
        }

        internal static void SetContainerAutoScaleDimensions(object container, SizeF autoScaleDimensions)
        {
            ((ContainerControl)container).AutoScaleDimensions = autoScaleDimensions;
        }

        /// <summary>
        /// Scaling compares the stored AutoScaleDimensions with the current font or DPI, so both
        /// values have to be set for the form to scale as intended.
        /// </summary>
        internal static void SetContainerAutoScaleMode(object container, AutoScaleMode autoScaleMode)
        {
            ((ContainerControl)container).AutoScaleMode = autoScaleMode;
        }

        /// <summary>
        /// ClientSize leaves out the border and title bar, unlike SetFormSize, which sets the outer
        /// size.
        /// </summary>
        internal static void SetFormClientSize(object form, Size clientSize)
        {
            ((Form)form).ClientSize = clientSize;
        }

        internal static object GetChildControls(object control)
        {
            return ((Control)control).Controls;
        }

        /// <summary>
        /// Adding a control that already has a parent moves it out of the old parent's collection.
        /// </summary>
        internal static void AddChildControl(object controls, object control)
        {
            ((Control.ControlCollection)controls).Add((Control)control);
        }

        internal static void SetFormBorderStyle(object form, FormBorderStyle borderStyle)
        {
            ((Form)form).FormBorderStyle = borderStyle;
        }

        internal static void SetFormMaximizeBox(object form, bool maximizeBox)
        {
            ((Form)form).MaximizeBox = maximizeBox;
        }

        internal static void SetFormMinimizeBox(object form, bool minimizeBox)
        {
            ((Form)form).MinimizeBox = minimizeBox;
        }

        internal static void SetControlIdentifier(object control, object name)
        {
            ((Control)control).Name = (string)name;
        }

        /// <summary>
        /// Passing true runs any pending layout at once; false leaves it for a later
        /// PerformControlLayout.
        /// </summary>
        internal static void ResumeControlLayout(object control, bool performLayout)
        {
            ((Control)control).ResumeLayout(performLayout);
        }

        internal static void PerformControlLayout(object control)
        {
            ((Control)control).PerformLayout();
        }

        public partial class ComboBoxItem
        {
            /// <summary>
            /// Backing fields for the properties below; groupItem has no property here.
            /// </summary>
            string textValue;
            object itemValue;
            string helpPathValue;
            /// <summary>
            /// An unsigned 16-bit value, so 0 to 65535.
            /// </summary>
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

            /// <summary>
            /// Links an item to another ComboBoxItem; GetItemParent reads this link.
            /// </summary>
            public ComboBoxItem Parent { get => parentItem; set => parentItem = value; }
        }
    }
}
