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
        /// These helpers take object arguments and cast them on entry. A wrong runtime type throws
        /// InvalidCastException at the call. A null passes the cast and then fails with
        /// NullReferenceException on the member access, unless the value is only handed on as a
        /// string.
        /// </summary>
        internal static object XmlSelectNode(object e, object o)
        {
            // SelectSingleNode returns null when nothing matches and throws XPathException for an
            // invalid expression.
            return ((XmlNode)e).SelectSingleNode((string)o);
        }

        internal static object GetXmlNodeValue(object e)
        {
            // Element and document nodes have a null Value; only text-like and attribute nodes
            // carry one.
            return ((XmlNode)e).Value;
        }

        internal static void PostLogString(object e, LogStringType o, object @as)
        {
            ((ILogHelper)e).PostString(o, (string)@as);
        }

        internal static void SetControlText(object e, object o)
        {
            ((Control)e).Text = (string)o;
        }

        internal static bool ReturnTrue()
        {
            return true;
        }

        internal static bool ReturnFalse()
        {
            return false;
        }

        internal static object GetComboBoxItems(object e)
        {
            return ((ComboBox)e).Items;
        }

        internal static void ClearComboBoxItems(object e)
        {
            ((ComboBox.ObjectCollection)e).Clear();
        }

        internal static void SetComboItemGroup(object e, bool value)
        {
            ((ComboBoxItem)e).GroupItem = value;
        }

        internal static int AddComboItem(object e, object o)
        {
            // The returned index is where the item landed; in a sorted combo box it is not
            // necessarily the last position.
            return ((ComboBox.ObjectCollection)e).Add(o);
        }

        internal static object GetComboItemAt(object e, int o)
        {
            return ((ComboBox.ObjectCollection)e)[o];
        }

        internal static void SetComboItemAvailable(object e, bool value)
        {
            ((ComboBoxItem)e).Available = value;
        }

        internal static int GetComboItemCount(object e)
        {
            return ((ComboBox.ObjectCollection)e).Count;
        }

        internal static object GetDeviceGuid(object e)
        {
            return ((IDevice)e).GUID;
        }

        internal static void UninitDevice(object e)
        {
            ((IDevice)e).Uninit();
        }

        internal static bool OpenCoSenselock(object e, object o)
        {
            return ((CoSenselockUtilityClass)e).Open(o);
        }

        internal static DialogResult ShowMessage(object e)
        {
            return MessageBox.Show((string)e);
        }

        internal static bool IsPermanentlyAvailable(object e)
        {
            return ((ComboBoxItem)e).PermanentlyAvailable;
        }

        internal static bool IsGroupItem(object e)
        {
            return ((ComboBoxItem)e).GroupItem;
        }

        internal static ushort GetLicenseIndex(object e)
        {
            return ((ComboBoxItem)e).LicenseIndex;
        }

        internal static bool CheckLicense2(object e, object o)
        {
            return ((CoSenselockUtilityClass)e).CheckLicense(o);
        }

        internal static void CloseCoSenselock(object e)
        {
            ((CoSenselockUtilityClass)e).Close();
        }

        internal static object GetSelectedComboItem(object e)
        {
            return ((ComboBox)e).SelectedItem;
        }

        internal static bool IsDeviceOpened(object e)
        {
            return ((CarAPIUtilities.CarAPIUtilities)e).DeviceOpened();
        }

        internal static object GetComboItemValue(object e)
        {
            return ((ComboBoxItem)e).Value;
        }

        internal static bool OpenDevice2(object e, DeviceType deviceType, object o, object @as)
        {
            return ((CarAPIUtilities.CarAPIUtilities)e).OpenDevice(deviceType, (string)o, (string)@as);
        }

        internal static bool LoadProtocol2(object e, object o)
        {
            return ((ECUHelper)e).LoadProtocol((CarAPIUtilities.CarAPIUtilities)o);
        }

        internal static void CloseDevice2(object e)
        {
            ((CarAPIUtilities.CarAPIUtilities)e).CloseDevice();
        }

        internal static object GetPrioritySender(object e)
        {
            return ((IProtocolManager)e).PrioritySender;
        }

        internal static object GetConnectionControl(object e)
        {
            return ((IPrioritySender)e).ConnectionControl;
        }

        internal static object GetExchange(object e)
        {
            return ((IConnectionControl)e).Exchange;
        }

        internal static object GetSequenceExecutor(object e)
        {
            return ((IExchange)e).SequenceExecutor;
        }

        internal static bool ConnectControl(object e)
        {
            return ((IConnectionControl)e).Connect();
        }

        internal static bool DisconnectControl(object e)
        {
            return ((IConnectionControl)e).Disconnect();
        }

        internal static void SleepThread(int e)
        {
            // This blocks the calling thread; on the UI thread the form stops repainting and
            // handling input for the whole interval.
            Thread.Sleep(e);
        }

        internal static ConnectionState GetConnectionState(object e)
        {
            return ((IConnectionControl)e).ConnectionState;
        }

        internal static object GetProtocol(object e)
        {
            return ((IProtocolManager)e).Protocol;
        }

        internal static object GetProtocolParameters(object e)
        {
            return ((IProtocol)e).Parameters;
        }

        internal static object GetGroupsList(object e)
        {
            return ((IParameters)e).GroupsList;
        }

        internal static object GetGroupByName2(object e, object o)
        {
            return ((IExchangeGroupsList)e).GetGroupByName((string)o);
        }

        internal static object GetUnitsList(object e)
        {
            return ((IExchangeGroup)e).UnitsList;
        }

        internal static object GetUnitItem(object e, uint o)
        {
            return ((IExchangeUnitsList)e).get_Items(o);
        }

        internal static object GetExchangeUnitItem(object e, uint o)
        {
            return ((IExchangeUnit)e).get_Items(o);
        }

        internal static int GetSessionCount(object e)
        {
            return ((Dictionary<int, EcuSession>)e).Count;
        }

        internal static void SetResponseTag(object e, int o)
        {
            ((IResponseParameter)e).tag = o;
        }

        internal static int GetResponseTag(object e)
        {
            return ((IResponseParameter)e).tag;
        }

        internal static void AddChangeValueHandler(object e, object o)
        {
            ((_IResponseParameterEvents_Event)e).OnChangeValue += (_IResponseParameterEvents_OnChangeValueEventHandler)o;
        }

        internal static uint GetExchangeUnitCount(object e)
        {
            return ((IExchangeUnit)e).count;
        }

        internal static uint GetExchangeUnitsListCount(object e)
        {
            return ((IExchangeUnitsList)e).count;
        }

        internal static void RemoveChangeValueHandler(object e, object o)
        {
            ((_IResponseParameterEvents_Event)e).OnChangeValue -= (_IResponseParameterEvents_OnChangeValueEventHandler)o;
        }

        internal static void RemoveResponseListener(object e, object o)
        {
            ((IResponseParameter)e).RemoveListener(o);
        }

        internal static void AddResponseListener(object e, object o)
        {
            ((IResponseParameter)e).AddListener(o);
        }

        internal static bool IsResponseListened(object e)
        {
            return ((IResponseParameter)e).Listened;
        }

        internal static int IndexOfString(object e, object o)
        {
            // IndexOf(string) uses culture-sensitive comparison, returns -1 when absent and 0 for
            // an empty search string.
            return ((string)e).IndexOf((string)o);
        }

        internal static object SubstringFrom(object e, int o)
        {
            // A start index equal to the length gives an empty string; a negative index or one
            // past the end throws ArgumentOutOfRangeException.
            return ((string)e).Substring(o);
        }

        /// <summary>
        /// Convert.ToInt32 accepts only base 2, 8, 10 or 16 and throws ArgumentException for any
        /// other base. A null string gives 0, and base 16 allows a leading "0x", so "1A" and "0x1A"
        /// with base 16 both give 26. Text above the Int32 range throws OverflowException.
        /// </summary>
        internal static int ParseIntWithBase(object e, int o)
        {
            return Convert.ToInt32((string)e, o);
        }

        internal static object ConcatObjectArray(object e)
        {
            // Null elements are treated as empty strings; a null array throws
            // ArgumentNullException.
            return String.Concat((object[])e);
        }

        internal static object GetResponseAbbreviation(object e)
        {
            return ((IResponseParameter)e).Abbreviation;
        }

        internal static object ConcatStringArray(object e)
        {
            return String.Concat((string[])e);
        }

        internal static object BeginInvokeOn(object e, object o)
        {
            // The delegate runs later on the thread that owns the control's handle; this throws if
            // the handle has not been created yet.
            return ((Control)e).BeginInvoke((Delegate)o);
        }

        internal static ProtocolType GetProtocolType(object e)
        {
            return ((IConnectionControl)e).ProtocolType;
        }

        internal static void AddConnectionStateHandler(object e, object o)
        {
            ((_IConnectionControlEvents_Event)e).OnChangeConnectionState += (_IConnectionControlEvents_OnChangeConnectionStateEventHandler)o;
        }

        internal static void AddSequenceStepHandler(object e, object o)
        {
            ((_ISequenceExecutorEvents_Event)e).OnSequenceStep += (_ISequenceExecutorEvents_OnSequenceStepEventHandler)o;
        }

        internal static void AddSequenceCompleteHandler(object e, object o)
        {
            ((_ISequenceExecutorEvents_Event)e).OnSequenceComplete += (_ISequenceExecutorEvents_OnSequenceCompleteEventHandler)o;
        }

        internal static void RemoveConnectionStateHandler(object e, object o)
        {
            ((_IConnectionControlEvents_Event)e).OnChangeConnectionState -= (_IConnectionControlEvents_OnChangeConnectionStateEventHandler)o;
        }

        internal static void RemoveSequenceStepHandler(object e, object o)
        {
            ((_ISequenceExecutorEvents_Event)e).OnSequenceStep -= (_ISequenceExecutorEvents_OnSequenceStepEventHandler)o;
        }

        internal static void RemoveSequenceCompleteHandler(object e, object o)
        {
            ((_ISequenceExecutorEvents_Event)e).OnSequenceComplete -= (_ISequenceExecutorEvents_OnSequenceCompleteEventHandler)o;
        }

        internal static void SetControlEnabled(object e, bool o)
        {
            ((Control)e).Enabled = o;
        }

        internal static bool IsTextEmpty(object e)
        {
            return String.IsNullOrEmpty((string)e);
        }

        internal static void SetProgressValue(object e, int o)
        {
            ((ProgressBar)e).Value = o;
        }

        internal static int GetStorageListCount(object e)
        {
            return ((List<CarExchangeStorageLib.IExchangeStorage>)e).Count;
        }

        internal static uint GetStorageItemCount(object e)
        {
            return ((CarExchangeStorageLib.IExchangeStorage)e).count;
        }

        internal static void ResetStopwatch(object e)
        {
            ((Stopwatch)e).Reset();
        }

        internal static void StartStopwatch(object e)
        {
            ((Stopwatch)e).Start();
        }

        internal static void SetTimerEnabled(object e, bool o)
        {
            ((System.Windows.Forms.Timer)e).Enabled = o;
        }

        internal static object GetStorageItem(object e, uint o)
        {
            return ((CarExchangeStorageLib.IExchangeStorage)e).get_Items(o);
        }

        internal static Packet_PacketType GetPacketType(object e)
        {
            return ((CarExchangeStorageLib.IExchangeData)e).Type;
        }

        internal static object GetExchangeData(object e)
        {
            return ((CarExchangeStorageLib.IScriptableExchangeData)e).exchangeData;
        }

        internal static object GetPowerSupplyStatus(object e)
        {
            return ((CarAPIUtilities.CarAPIUtilities)e).CheckPowerSupply();
        }

        internal static bool AreStringsEqual(object e, object o)
        {
            // Both sides are cast to string first, so == compares contents ordinally; comparing as
            // object would test reference identity instead. Two nulls compare equal.
            return (string)e == (string)o;
        }

        internal static object ConcatThreeObjects(object e, object o, object @as)
        {
            return String.Concat(e, o, @as);
        }

        internal static byte GetKwpEcuId(object e)
        {
            return ((IKWP2000)e).ecuID;
        }

        internal static byte GetKwpTesterId(object e)
        {
            return ((IKWP2000)e).TesterID;
        }

        /// <summary>
        /// KWP2000 identifiers are one byte wide here, while the ISO 15765 variant below takes
        /// two-byte identifiers, matching the ecuID and TesterID getters of each interface.
        /// </summary>
        internal static bool ProcessKwpSequence(object e, object o, object @as, bool aw, byte ax, byte ay)
        {
            return ((IKWP2000Exchange)e).ProcessSequence((CarAPILib.IExchangeStorage)o, @as, aw, ax, ay);
        }

        internal static ushort GetIso15765EcuId(object e)
        {
            return ((IISO15765)e).ecuID;
        }

        internal static ushort GetIso15765TesterId(object e)
        {
            return ((IISO15765)e).TesterID;
        }

        /// <summary>
        /// The storage object must implement CarAPILib.IExchangeStorage. That is a different
        /// interface from the CarExchangeStorageLib.IExchangeStorage used by the storage helpers,
        /// so passing one of those throws InvalidCastException unless it implements both.
        /// </summary>
        internal static bool ProcessIsotpSequence(object e, object o, object @as, bool aw, ushort ax, ushort ay)
        {
            return ((IISOTP)e).ProcessSequence((CarAPILib.IExchangeStorage)o, @as, aw, ax, ay);
        }

        internal static bool ProcessScriptSequence(object e, object o, object @as, bool aw)
        {
            return ((IScriptExchange)e).ProcessSequence((CarAPILib.IExchangeStorage)o, @as, aw);
        }

        internal static bool AreStringsDifferent(object e, object o)
        {
            return (string)e != (string)o;
        }

        internal static DialogResult ShowMessageWithButtons(object e, object o, MessageBoxButtons @as)
        {
            return MessageBox.Show((string)e, (string)o, @as);
        }

        internal static DialogResult ShowFormDialog(object e)
        {
            return ((System.Windows.Forms.Form)e).ShowDialog();
        }

        internal static void StopStopwatch(object e)
        {
            ((Stopwatch)e).Stop();
        }

        internal static DialogResult ShowMessageBox(object e, object o)
        {
            return MessageBox.Show((string)e, (string)o);
        }

        internal static object GetControlText(object e)
        {
            return ((Control)e).Text;
        }

        internal static DateTime GetCurrentTime()
        {
            // Local time, which can jump at daylight-saving changes; elapsed durations come from
            // the stopwatch helpers.
            return DateTime.Now;
        }

        internal static object ConcatThreeStrings(object e, object o, object @as)
        {
            return String.Concat((string)e, (string)o, (string)@as);
        }

        internal static void SetDialogFileName(object e, object o)
        {
            ((FileDialog)e).FileName = (string)o;
        }

        internal static DialogResult ShowCommonDialog(object e)
        {
            return ((CommonDialog)e).ShowDialog();
        }

        internal static object GetDialogFileName(object e)
        {
            return ((FileDialog)e).FileName;
        }

        internal static object OpenFileStream(object e)
        {
            // The caller owns the returned stream and must dispose it, or the file stays locked.
            return System.IO.File.OpenRead((string)e);
        }

        internal static object GetDefaultEncoding()
        {
            // On .NET Framework this is the system ANSI code page, so decoded text depends on the
            // machine's regional settings.
            return Encoding.Default;
        }

        internal static object GetReaderBaseStream(object e)
        {
            return ((BinaryReader)e).BaseStream;
        }

        internal static long GetStreamLength(object e)
        {
            // Length throws NotSupportedException on a stream that cannot seek.
            return ((System.IO.Stream)e).Length;
        }

        internal static object ReadReaderBytes(object e, int o)
        {
            // Near the end of the stream this returns fewer bytes than requested rather than
            // throwing; a negative count throws.
            return ((BinaryReader)e).ReadBytes(o);
        }

        internal static object GetExceptionMessage(object e)
        {
            return ((Exception)e).Message;
        }

        internal static void PostLogData(object e, object o, object @as)
        {
            ((ILogHelper)e).PostData((string)o, @as);
        }

        internal static bool LoadXmlDocument2(object e, object o)
        {
            // loadXML reports malformed input by returning false rather than throwing, so the
            // result must be checked before the document is used.
            return ((IXMLDOMDocument)e).loadXML((string)o);
        }

        internal static object GetXmlFirstChild(object e)
        {
            // The first child can be an XML declaration, processing instruction or comment rather
            // than the document element, and is null for an empty document.
            return ((IXMLDOMDocument)e).firstChild;
        }
    }
}
