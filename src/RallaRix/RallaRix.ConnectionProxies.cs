/*
 * Static pass-through helpers on the main form: most take their arguments as object, cast them to
 * a concrete WinForms, System.Xml, MSXML, car-interface or base-library type, and forward a single
 * call, property read or event subscription. None of them keeps state, and each returns whatever
 * the underlying member returns. A wrong argument type fails as InvalidCastException at the cast,
 * and a null reference argument usually fails as NullReferenceException at the member access.
 * Related helpers form chains, such as protocol manager to priority sender to connection control
 * to exchange to sequence executor. The Add and Remove handler helpers work in pairs that must
 * receive the same delegate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

using System.Windows.Forms;

using System.Security.Cryptography.X509Certificates;
using System.Text;

using System.Linq;

using System.Xml;
using System.Xml.XPath;

using ECUConfiguratorLib;
using CarExchangeStorageLib;
using CarAPILib;
using CarAPIUtilities;
using DiscoAPILib;
using MSXML2;
using ServiceAPILib;
using RallaRix.Properties;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;


namespace RallaRix
{
    public partial class RallaRix : Form
    {
        /// <summary>
        /// SelectSingleNode evaluates the XPath relative to the given node and returns the first
        /// match in document order, or null when nothing matches; a malformed expression throws
        /// XPathException. The node must be a System.Xml.XmlNode, so an MSXML node from
        /// GetXmlFirstChild fails this cast.
        /// </summary>
        internal static object XmlSelectNode(object node, object xpath)
        {
            return ((XmlNode)node).SelectSingleNode((string)xpath);
        }

        /// <summary>
        /// Value is null for element and document nodes and holds text only for text, attribute and
        /// similar nodes. For &lt;a&gt;5&lt;/a&gt;, the element's Value is null and its text
        /// child's Value is "5".
        /// </summary>
        internal static object GetXmlNodeValue(object node)
        {
            return ((XmlNode)node).Value;
        }

        internal static void PostLogString(object logHelper, LogStringType type, object text)
        {
            ((ILogHelper)logHelper).PostString(type, (string)text);
        }

        internal static void SetControlText(object control, object text)
        {
            ((Control)control).Text = (string)text;
        }

        /// <summary>
        /// Returns a constant with no side effect; ReturnFalse below is its counterpart.
        /// </summary>
        internal static bool ReturnTrue()
        {
            return true;
        }

        internal static bool ReturnFalse()
        {
            return false;
        }

        /// <summary>
        /// The returned ObjectCollection is the combo box's live item list, so adding to it or
        /// clearing it through the helpers below changes the control at once.
        /// </summary>
        internal static object GetComboBoxItems(object comboBox)
        {
            return ((ComboBox)comboBox).Items;
        }

        internal static void ClearComboBoxItems(object items)
        {
            ((ComboBox.ObjectCollection)items).Clear();
        }

        /// <summary>
        /// The item must be a ComboBoxItem; a plain object added through AddComboItem fails this
        /// cast and the other ComboBoxItem accessors.
        /// </summary>
        internal static void SetComboItemGroup(object item, bool value)
        {
            ((ComboBoxItem)item).GroupItem = value;
        }

        /// <summary>
        /// Add returns the index where the item landed, which for a sorted combo box is its sorted
        /// position rather than Count - 1.
        /// </summary>
        internal static int AddComboItem(object items, object item)
        {
            return ((ComboBox.ObjectCollection)items).Add(item);
        }

        /// <summary>
        /// The index must lie in 0..Count-1 (see GetComboItemCount), otherwise the indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static object GetComboItemAt(object items, int index)
        {
            return ((ComboBox.ObjectCollection)items)[index];
        }

        internal static void SetComboItemAvailable(object item, bool value)
        {
            ((ComboBoxItem)item).Available = value;
        }

        internal static int GetComboItemCount(object items)
        {
            return ((ComboBox.ObjectCollection)items).Count;
        }

        internal static object GetDeviceGuid(object device)
        {
            return ((IDevice)device).GUID;
        }

        internal static void UninitDevice(object device)
        {
            ((IDevice)device).Uninit();
        }

        /// <summary>
        /// hardwareId is passed on uncast, and the return value is Open's own result;
        /// CloseCoSenselock is the matching release call.
        /// </summary>
        internal static bool OpenCoSenselock(object senselock, object hardwareId)
        {
            return ((CoSenselockUtilityClass)senselock).Open(hardwareId);
        }

        /// <summary>
        /// Shows a modal box with an OK button and blocks the calling thread until it is closed.
        /// </summary>
        internal static DialogResult ShowMessage(object text)
        {
            return MessageBox.Show((string)text);
        }

        internal static bool IsPermanentlyAvailable(object item)
        {
            return ((ComboBoxItem)item).PermanentlyAvailable;
        }

        internal static bool IsGroupItem(object item)
        {
            return ((ComboBoxItem)item).GroupItem;
        }

        /// <summary>
        /// The ushort index is boxed when handed to CheckLicense, which takes an object.
        /// </summary>
        internal static ushort GetLicenseIndex(object item)
        {
            return ((ComboBoxItem)item).LicenseIndex;
        }

        internal static bool CheckLicense(object senselock, object licenseIndex)
        {
            return ((CoSenselockUtilityClass)senselock).CheckLicense(licenseIndex);
        }

        internal static void CloseCoSenselock(object senselock)
        {
            ((CoSenselockUtilityClass)senselock).Close();
        }

        internal static object GetSelectedComboItem(object comboBox)
        {
            return ((ComboBox)comboBox).SelectedItem;
        }

        /// <summary>
        /// The class is named with its full path because its namespace and class share the name
        /// CarAPIUtilities.
        /// </summary>
        internal static bool IsDeviceOpened(object carApiUtilities)
        {
            return ((CarAPIUtilities.CarAPIUtilities)carApiUtilities).DeviceOpened();
        }

        internal static object GetComboItemValue(object item)
        {
            return ((ComboBoxItem)item).Value;
        }

        /// <summary>
        /// The port strings are cast but not checked, so a null port reaches OpenDevice as null.
        /// </summary>
        internal static bool OpenDevice(object carApiUtilities, DeviceType deviceType, object port, object securityPort)
        {
            return ((CarAPIUtilities.CarAPIUtilities)carApiUtilities).OpenDevice(deviceType, (string)port, (string)securityPort);
        }

        internal static bool LoadProtocol(object ecuHelper, object carApiUtilities)
        {
            return ((ECUHelper)ecuHelper).LoadProtocol((CarAPIUtilities.CarAPIUtilities)carApiUtilities);
        }

        internal static void CloseDevice(object carApiUtilities)
        {
            ((CarAPIUtilities.CarAPIUtilities)carApiUtilities).CloseDevice();
        }

        /// <summary>
        /// The getters below walk the protocol object graph one hop each: manager to PrioritySender
        /// to ConnectionControl to Exchange to SequenceExecutor. Each result is the input of the
        /// next.
        /// </summary>
        internal static object GetPrioritySender(object protocolManager)
        {
            return ((IProtocolManager)protocolManager).PrioritySender;
        }

        internal static object GetConnectionControl(object prioritySender)
        {
            return ((IPrioritySender)prioritySender).ConnectionControl;
        }

        internal static object GetExchange(object connectionControl)
        {
            return ((IConnectionControl)connectionControl).Exchange;
        }

        internal static object GetSequenceExecutor(object exchange)
        {
            return ((IExchange)exchange).SequenceExecutor;
        }

        internal static bool ConnectControl(object connectionControl)
        {
            return ((IConnectionControl)connectionControl).Connect();
        }

        internal static bool DisconnectControl(object connectionControl)
        {
            return ((IConnectionControl)connectionControl).Disconnect();
        }

        /// <summary>
        /// Blocks the calling thread; on the UI thread the form stops repainting for that time.
        /// Zero yields the time slice, and negative values other than -1 throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static void SleepThread(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        internal static ConnectionState GetConnectionState(object connectionControl)
        {
            return ((IConnectionControl)connectionControl).ConnectionState;
        }

        /// <summary>
        /// Second chain: protocol manager to Protocol to Parameters to GroupsList, then groups by
        /// name, then units and items.
        /// </summary>
        internal static object GetProtocol(object protocolManager)
        {
            return ((IProtocolManager)protocolManager).Protocol;
        }

        internal static object GetProtocolParameters(object protocol)
        {
            return ((IProtocol)protocol).Parameters;
        }

        internal static object GetGroupsList(object parameters)
        {
            return ((IParameters)parameters).GroupsList;
        }

        internal static object GetGroupByName(object groupsList, object name)
        {
            return ((IExchangeGroupsList)groupsList).GetGroupByName((string)name);
        }

        internal static object GetUnitsList(object group)
        {
            return ((IExchangeGroup)group).UnitsList;
        }

        /// <summary>
        /// get_Items is the indexed property accessor; the index is unsigned and should stay below
        /// GetExchangeUnitsListCount.
        /// </summary>
        internal static object GetUnitItem(object unitsList, uint index)
        {
            return ((IExchangeUnitsList)unitsList).get_Items(index);
        }

        /// <summary>
        /// The per-unit index range is bounded by GetExchangeUnitCount.
        /// </summary>
        internal static object GetExchangeUnitItem(object unit, uint index)
        {
            return ((IExchangeUnit)unit).get_Items(index);
        }

        /// <summary>
        /// The cast requires exactly Dictionary&lt;int, EcuSession&gt;; any other dictionary type
        /// throws.
        /// </summary>
        internal static int GetSessionCount(object sessions)
        {
            return ((Dictionary<int, EcuSession>)sessions).Count;
        }

        /// <summary>
        /// The tag is a plain integer slot on the parameter that GetResponseTag reads back.
        /// </summary>
        internal static void SetResponseTag(object responseParameter, int tag)
        {
            ((IResponseParameter)responseParameter).tag = tag;
        }

        internal static int GetResponseTag(object responseParameter)
        {
            return ((IResponseParameter)responseParameter).tag;
        }

        /// <summary>
        /// The handler must already be of the event's delegate type. Detaching with
        /// RemoveChangeValueHandler needs the same delegate that was added here.
        /// </summary>
        internal static void AddChangeValueHandler(object responseParameter, object handler)
        {
            ((_IResponseParameterEvents_Event)responseParameter).OnChangeValue += (_IResponseParameterEvents_OnChangeValueEventHandler)handler;
        }

        internal static uint GetExchangeUnitCount(object unit)
        {
            return ((IExchangeUnit)unit).count;
        }

        internal static uint GetExchangeUnitsListCount(object unitsList)
        {
            return ((IExchangeUnitsList)unitsList).count;
        }

        internal static void RemoveChangeValueHandler(object responseParameter, object handler)
        {
            ((_IResponseParameterEvents_Event)responseParameter).OnChangeValue -= (_IResponseParameterEvents_OnChangeValueEventHandler)handler;
        }

        internal static void RemoveResponseListener(object responseParameter, object listener)
        {
            ((IResponseParameter)responseParameter).RemoveListener(listener);
        }

        internal static void AddResponseListener(object responseParameter, object listener)
        {
            ((IResponseParameter)responseParameter).AddListener(listener);
        }

        internal static bool IsResponseListened(object responseParameter)
        {
            return ((IResponseParameter)responseParameter).Listened;
        }

        /// <summary>
        /// Uses the culture-sensitive string search and returns -1 when the text is absent. For
        /// example, IndexOfString("ID=1F", "=") gives 2, SubstringFrom with 3 gives "1F", and
        /// ParseIntWithBase("1F", 16) gives 31.
        /// </summary>
        internal static int IndexOfString(object text, object searchText)
        {
            return ((string)text).IndexOf((string)searchText);
        }

        /// <summary>
        /// A start index equal to the length returns an empty string; a larger one throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        internal static object SubstringFrom(object text, int startIndex)
        {
            return ((string)text).Substring(startIndex);
        }

        /// <summary>
        /// fromBase must be 2, 8, 10 or 16, and a null string yields 0. Outside base 10 the bits
        /// are read as two's complement, so "FFFFFFFF" in base 16 gives -1 rather than an overflow.
        /// </summary>
        internal static int ParseIntWithBase(object text, int fromBase)
        {
            return Convert.ToInt32((string)text, fromBase);
        }

        /// <summary>
        /// Each element is converted with ToString, and null elements count as empty text.
        /// </summary>
        internal static object ConcatObjectArray(object parts)
        {
            return String.Concat((object[])parts);
        }

        internal static object GetResponseAbbreviation(object responseParameter)
        {
            return ((IResponseParameter)responseParameter).Abbreviation;
        }

        internal static object ConcatStringArray(object parts)
        {
            return String.Concat((string[])parts);
        }

        /// <summary>
        /// BeginInvoke queues the delegate onto the control's UI thread with no arguments and
        /// returns an IAsyncResult at once. The control's window handle must already exist.
        /// </summary>
        internal static object BeginInvokeOn(object control, object method)
        {
            return ((Control)control).BeginInvoke((Delegate)method);
        }

        internal static ProtocolType GetProtocolType(object connectionControl)
        {
            return ((IConnectionControl)connectionControl).ProtocolType;
        }

        /// <summary>
        /// These handler helpers come in Add and Remove pairs for connection-state, sequence-step
        /// and sequence-complete events. A handler is only detached when the same delegate is
        /// removed from the same source object.
        /// </summary>
        internal static void AddConnectionStateHandler(object connectionControl, object handler)
        {
            ((_IConnectionControlEvents_Event)connectionControl).OnChangeConnectionState += (_IConnectionControlEvents_OnChangeConnectionStateEventHandler)handler;
        }

        internal static void AddSequenceStepHandler(object sequenceExecutor, object handler)
        {
            ((_ISequenceExecutorEvents_Event)sequenceExecutor).OnSequenceStep += (_ISequenceExecutorEvents_OnSequenceStepEventHandler)handler;
        }

        internal static void AddSequenceCompleteHandler(object sequenceExecutor, object handler)
        {
            ((_ISequenceExecutorEvents_Event)sequenceExecutor).OnSequenceComplete += (_ISequenceExecutorEvents_OnSequenceCompleteEventHandler)handler;
        }

        internal static void RemoveConnectionStateHandler(object connectionControl, object handler)
        {
            ((_IConnectionControlEvents_Event)connectionControl).OnChangeConnectionState -= (_IConnectionControlEvents_OnChangeConnectionStateEventHandler)handler;
        }

        internal static void RemoveSequenceStepHandler(object sequenceExecutor, object handler)
        {
            ((_ISequenceExecutorEvents_Event)sequenceExecutor).OnSequenceStep -= (_ISequenceExecutorEvents_OnSequenceStepEventHandler)handler;
        }

        internal static void RemoveSequenceCompleteHandler(object sequenceExecutor, object handler)
        {
            ((_ISequenceExecutorEvents_Event)sequenceExecutor).OnSequenceComplete -= (_ISequenceExecutorEvents_OnSequenceCompleteEventHandler)handler;
        }

        /// <summary>
        /// Disabling a container also disables the controls inside it.
        /// </summary>
        internal static void SetControlEnabled(object control, bool enabled)
        {
            ((Control)control).Enabled = enabled;
        }

        /// <summary>
        /// True for both null and "".
        /// </summary>
        internal static bool IsTextEmpty(object text)
        {
            return String.IsNullOrEmpty((string)text);
        }

        /// <summary>
        /// A value outside the bar's Minimum..Maximum range throws ArgumentOutOfRangeException.
        /// </summary>
        internal static void SetProgressValue(object progressBar, int value)
        {
            ((ProgressBar)progressBar).Value = value;
        }

        /// <summary>
        /// The cast needs exactly List&lt;CarExchangeStorageLib.IExchangeStorage&gt;.
        /// </summary>
        internal static int GetStorageListCount(object storages)
        {
            return ((List<CarExchangeStorageLib.IExchangeStorage>)storages).Count;
        }

        /// <summary>
        /// This is the CarExchangeStorageLib storage interface, a different type from the
        /// CarAPILib.IExchangeStorage that the Process*Sequence helpers cast to.
        /// </summary>
        internal static uint GetStorageItemCount(object storage)
        {
            return ((CarExchangeStorageLib.IExchangeStorage)storage).count;
        }

        /// <summary>
        /// Reset stops the stopwatch and zeroes its elapsed time; Start resumes from the current
        /// elapsed value, so calling Reset then Start times from zero.
        /// </summary>
        internal static void ResetStopwatch(object stopwatch)
        {
            ((Stopwatch)stopwatch).Reset();
        }

        internal static void StartStopwatch(object stopwatch)
        {
            ((Stopwatch)stopwatch).Start();
        }

        /// <summary>
        /// A forms timer raises Tick on the UI thread while Enabled is true.
        /// </summary>
        internal static void SetTimerEnabled(object timer, bool enabled)
        {
            ((System.Windows.Forms.Timer)timer).Enabled = enabled;
        }

        internal static object GetStorageItem(object storage, uint index)
        {
            return ((CarExchangeStorageLib.IExchangeStorage)storage).get_Items(index);
        }

        internal static Packet_PacketType GetPacketType(object exchangeData)
        {
            return ((CarExchangeStorageLib.IExchangeData)exchangeData).Type;
        }

        internal static object GetExchangeData(object scriptableData)
        {
            return ((CarExchangeStorageLib.IScriptableExchangeData)scriptableData).exchangeData;
        }

        internal static object GetPowerSupplyStatus(object carApiUtilities)
        {
            return ((CarAPIUtilities.CarAPIUtilities)carApiUtilities).CheckPowerSupply();
        }

        /// <summary>
        /// String == compares contents ordinally: two nulls are equal, while null and "" differ.
        /// </summary>
        internal static bool AreStringsEqual(object first, object second)
        {
            return (string)first == (string)second;
        }

        /// <summary>
        /// Nulls become empty text and other values go through ToString, so ("a", 5, null) gives
        /// "a5".
        /// </summary>
        internal static object ConcatThreeObjects(object first, object second, object third)
        {
            return String.Concat(first, second, third);
        }

        /// <summary>
        /// KWP2000 identifiers are bytes, while the ISO 15765 identifiers below are ushort.
        /// </summary>
        internal static byte GetKwpEcuId(object kwp2000)
        {
            return ((IKWP2000)kwp2000).ecuID;
        }

        internal static byte GetKwpTesterId(object kwp2000)
        {
            return ((IKWP2000)kwp2000).TesterID;
        }

        /// <summary>
        /// The storage must implement CarAPILib.IExchangeStorage; errorText is passed through
        /// uncast, as is the flag.
        /// </summary>
        internal static bool ProcessKwpSequence(object exchange, object storage, object errorText, bool flag, byte ecuId, byte testerId)
        {
            return ((IKWP2000Exchange)exchange).ProcessSequence((CarAPILib.IExchangeStorage)storage, errorText, flag, ecuId, testerId);
        }

        internal static ushort GetIso15765EcuId(object iso15765)
        {
            return ((IISO15765)iso15765).ecuID;
        }

        internal static ushort GetIso15765TesterId(object iso15765)
        {
            return ((IISO15765)iso15765).TesterID;
        }

        /// <summary>
        /// The exchange is cast to IISOTP, while its identifiers come from the IISO15765 getters
        /// above.
        /// </summary>
        internal static bool ProcessIsotpSequence(object exchange, object storage, object errorText, bool flag, ushort ecuId, ushort testerId)
        {
            return ((IISOTP)exchange).ProcessSequence((CarAPILib.IExchangeStorage)storage, errorText, flag, ecuId, testerId);
        }

        /// <summary>
        /// The script variant takes no ECU or tester identifiers.
        /// </summary>
        internal static bool ProcessScriptSequence(object exchange, object storage, object errorText, bool flag)
        {
            return ((IScriptExchange)exchange).ProcessSequence((CarAPILib.IExchangeStorage)storage, errorText, flag);
        }

        /// <summary>
        /// Ordinal negation of AreStringsEqual, so null and "" count as different.
        /// </summary>
        internal static bool AreStringsDifferent(object first, object second)
        {
            return (string)first != (string)second;
        }

        /// <summary>
        /// Returns which of the given buttons the user pressed.
        /// </summary>
        internal static DialogResult ShowMessageWithButtons(object text, object caption, MessageBoxButtons buttons)
        {
            return MessageBox.Show((string)text, (string)caption, buttons);
        }

        /// <summary>
        /// A form shown with ShowDialog is not disposed when it closes, so its owner has to dispose
        /// it.
        /// </summary>
        internal static DialogResult ShowFormDialog(object form)
        {
            return ((System.Windows.Forms.Form)form).ShowDialog();
        }

        /// <summary>
        /// Stop keeps the elapsed time, so a later Start continues from that value.
        /// </summary>
        internal static void StopStopwatch(object stopwatch)
        {
            ((Stopwatch)stopwatch).Stop();
        }

        internal static DialogResult ShowMessageBox(object text, object caption)
        {
            return MessageBox.Show((string)text, (string)caption);
        }

        internal static object GetControlText(object control)
        {
            return ((Control)control).Text;
        }

        /// <summary>
        /// Local time, not UTC.
        /// </summary>
        internal static DateTime GetCurrentTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Null strings are treated as empty.
        /// </summary>
        internal static object ConcatThreeStrings(object first, object second, object third)
        {
            return String.Concat((string)first, (string)second, (string)third);
        }

        internal static void SetDialogFileName(object fileDialog, object fileName)
        {
            ((FileDialog)fileDialog).FileName = (string)fileName;
        }

        /// <summary>
        /// Typically returns OK or Cancel; FileName is set before the dialog and read afterwards
        /// through the helpers around it.
        /// </summary>
        internal static DialogResult ShowCommonDialog(object dialog)
        {
            return ((CommonDialog)dialog).ShowDialog();
        }

        internal static object GetDialogFileName(object fileDialog)
        {
            return ((FileDialog)fileDialog).FileName;
        }

        /// <summary>
        /// Opens the file read-only and shares it for reading; a missing file throws
        /// FileNotFoundException. The caller owns the returned stream and must dispose it.
        /// </summary>
        internal static object OpenFileStream(object path)
        {
            return System.IO.File.OpenRead((string)path);
        }

        /// <summary>
        /// On .NET Framework this is the system's ANSI code page.
        /// </summary>
        internal static object GetDefaultEncoding()
        {
            return Encoding.Default;
        }

        internal static object GetReaderBaseStream(object reader)
        {
            return ((BinaryReader)reader).BaseStream;
        }

        /// <summary>
        /// File streams support Length; a non-seekable stream throws NotSupportedException.
        /// </summary>
        internal static long GetStreamLength(object stream)
        {
            return ((System.IO.Stream)stream).Length;
        }

        /// <summary>
        /// count is an int, so a long from GetStreamLength must fit it. ReadBytes returns fewer
        /// bytes near the end of the stream and an empty array at the end.
        /// </summary>
        internal static object ReadReaderBytes(object reader, int count)
        {
            return ((BinaryReader)reader).ReadBytes(count);
        }

        internal static object GetExceptionMessage(object exception)
        {
            return ((Exception)exception).Message;
        }

        /// <summary>
        /// The data object goes to PostData uncast.
        /// </summary>
        internal static void PostLogData(object logHelper, object name, object data)
        {
            ((ILogHelper)logHelper).PostData((string)name, data);
        }

        /// <summary>
        /// MSXML's loadXML parses the string and reports a parse error by returning false rather
        /// than by throwing.
        /// </summary>
        internal static bool LoadXmlDocument(object document, object xml)
        {
            return ((IXMLDOMDocument)document).loadXML((string)xml);
        }

        /// <summary>
        /// firstChild can be an XML declaration or comment rather than the root element, and is
        /// null for an empty document; the node is MSXML, not System.Xml.
        /// </summary>
        internal static object GetXmlFirstChild(object document)
        {
            return ((IXMLDOMDocument)document).firstChild;
        }
    }
}
