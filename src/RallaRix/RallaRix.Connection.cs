/*
 * Gates the device list by dongle licence and drives connecting to and disconnecting from an ECU.
 * ReadEcuData opens the adapter only long enough to read its hardware id, opens the dongle with
 * that id, and then marks each combo box item available or not. OnConnectClicked works as a
 * toggle: it disconnects an open device, or else calls ConnectEcu, which repeats the dongle check,
 * builds a helper for the chosen ECU type and stores the connectionControl and sequenceExecutor
 * that later calls use. SetEntryValue and ReportConnectionProgress hand updates to the UI thread,
 * where the entries dictionary is turned into summary text.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Threading;
using CarAPILib;

namespace RallaRix
{
 public partial class RallaRix : System.Windows.Forms.Form
{
 private void ReadEcuData()
 {
 int index;
 RallaRix.ComboBoxItem item;
 DiscoAPILib.IDevice device;
 string deviceLogin;
 string devicePassword;
 byte[] hardwareId;
 ServiceAPILib.CoSenselockUtilityClass senselock;
 // Every item is reset first, so each early return below leaves all items unavailable, free ones
 // included.
 for (index = 0; index < this.deviceComboBox.Items.Count; ++index)
 {
 item = (RallaRix.ComboBoxItem)this.deviceComboBox.Items[index];
 item.Available = false;
 }
 // The adapter is opened exclusively only to read its GUID and is released right away with Uninit;
 // if InitEx fails, the method returns and nothing is available.
 device = new DiscoAPILib.CoDiscoAPIClass();
 deviceLogin = StringResources.StringLookup.GetString(13538);
 devicePassword = StringResources.StringLookup.GetString(13552);
 if (!device.InitEx(ref deviceLogin, ref devicePassword, DiscoAPILib.DeviceOpenMode.opExclusive, DiscoAPILib.DeviceUpdateMode.None))
 {
 return;
 }
 hardwareId = (byte[])device.GUID;
 device.Uninit();
 senselock = new ServiceAPILib.CoSenselockUtilityClass();
 try
 {
 // Open receives the adapter's hardware id, so the dongle check is tied to the adapter that
 // was just opened.
 if (!senselock.Open(hardwareId))
 {
 MessageBox.Show(StringResources.StringLookup.GetString(13558));
 return;
 }
 }
 catch(Exception)
 {
 MessageBox.Show(StringResources.StringLookup.GetString(13780));
 return;
 }
 // Items that are group entries and not free skip the licence check and stay unavailable from the
 // reset above.
 for (index = 0; index < this.deviceComboBox.Items.Count; ++index)
 {
 item = (RallaRix.ComboBoxItem)this.deviceComboBox.Items[index];
 // Free unit types need no licence; hidden ones that are not free keep Available false.
 if (item.PermanentlyAvailable)
 {
 item.Available = true;
 }
 else if (!item.GroupItem)
 {
 item.Available = senselock.CheckLicense((object)item.LicenseIndex);
 }
 }
 senselock.Close();
 }
 private void OnConnectClicked(object sender, EventArgs e)
 {
 try
 {
 footerLabel.Text = "";
 if (deviceComboBox.SelectedItem == null)
 {
 MessageBox.Show(StringResources.StringLookup.GetString(13978));
 return;
 }
 // When a device is already open, the click only disconnects; a new connection needs a second
 // click.
 if (carApiUtilities.DeviceOpened())
 {
 DisconnectDevice();
 return;
 }
 ConnectEcu((ECUHelper.ECUType)((RallaRix.ComboBoxItem)deviceComboBox.SelectedItem).Value);
 }
 catch(Exception)
 {
 }
 }
 private bool ConnectEcu(ECUHelper.ECUType ecuType)
 {
 DiscoAPILib.IDevice device = new DiscoAPILib.CoDiscoAPIClass();
 string deviceLogin = StringResources.StringLookup.GetString(13538);
 string devicePassword = StringResources.StringLookup.GetString(13552);
 byte[] hardwareId = new byte[0];
 ServiceAPILib.CoSenselockUtilityClass senselock = null;
 // The same adapter and dongle check as ReadEcuData runs again, but no per-type licence is checked
 // here.
 if (!device.InitEx(ref deviceLogin, ref devicePassword, DiscoAPILib.DeviceOpenMode.opExclusive, DiscoAPILib.DeviceUpdateMode.None))
 {
 return false;
 }
 hardwareId = (byte[])device.GUID;
 device.Uninit();
 senselock = new ServiceAPILib.CoSenselockUtilityClass();
 try
 {
 if (!senselock.Open(hardwareId))
 {
 MessageBox.Show(StringResources.StringLookup.GetString(13558));
 return false;
 }
 }
 catch(Exception)
 {
 MessageBox.Show(StringResources.StringLookup.GetString(13780));
 return false;
 }
 senselock.Close();
 // CreateEcuHelper returns null for any type it does not map, which ends the attempt before the
 // device is opened.
 ecuHelper = CreateEcuHelper(ecuType);
 if (ecuHelper == null)
 {
 MessageBox.Show(StringResources.StringLookup.GetString(14034));
 return false;
 }
 if (!carApiUtilities.OpenDevice(CarAPILib.DeviceType.DEVICE_TYPE_SCAN_MASTER, StringResources.StringLookup.GetString(13538), StringResources.StringLookup.GetString(13552)))
 {
 MessageBox.Show(StringResources.StringLookup.GetString(14096));
 return false;
 }
 try
 {
 // Each failure after OpenDevice closes the device, so the next click does not find it open and
 // disconnect instead.
 if (!ecuHelper.Initialize(carApiUtilities))
 {
 MessageBox.Show(StringResources.StringLookup.GetString(14148));
 carApiUtilities.CloseDevice();
 return false;
 }
 // The control and executor are cached in fields; DisconnectDevice polls connectionControl until
 // it reaches Idle.
 connectionControl = (CarAPILib.IConnectionControl)((CarAPILib.IPrioritySender)carApiUtilities.protocolManager.PrioritySender).ConnectionControl;
 sequenceExecutor = (CoSequenceExecutor)((CarAPILib.IExchange)connectionControl.Exchange).SequenceExecutor;
 OnEcuConnected();
 UpdateControls();
 // When the link is not up, false is returned without CloseDevice, unlike the failure paths above.
 if (!connectionControl.isConnected)
 {
 return false;
 }
 }
 catch(Exception)
 {
 MessageBox.Show(StringResources.StringLookup.GetString(14224));
 carApiUtilities.CloseDevice();
 return false;
 }
 return true;
 }
 private ECUHelper CreateEcuHelper(ECUHelper.ECUType ecuType)
 {
 // Several ECU types share one helper class, which receives the exact type through its
 // constructor.
 switch(ecuType)
 {
 case ECUHelper.ECUType.ME17_9_7_VAZ:
 case ECUHelper.ECUType.ME17_9_7_UAZ_M_E3:
 case ECUHelper.ECUType.ME17_9_7_UAZ_ME_E3:
 case ECUHelper.ECUType.ME17_9_7_UAZ_M_ME_E4:
 return new EcuWriteSequences.WriteSequenceHelper(ecuType);
 case ECUHelper.ECUType.M7_9_7:
 return new ExchangeStorageSupport.ExchangeStorageWriter(ecuType);
 case ECUHelper.ECUType.EMS3132:
 return new CarEcuProtocol.CarEcuProtocolHelper(ecuType);
 case ECUHelper.ECUType.M7_9_8:
 return new EcuProtocol.EcuWriteProtocol(ecuType);
 case ECUHelper.ECUType.ME17_9_71:
 return new EcuDataExchange.EcuStorageProtocol(ecuType);
 case ECUHelper.ECUType.M74_orCAN:
 return new App.Ecu.Data.EcuDataReader(ecuType);
 case ECUHelper.ECUType.M74_5:
 case ECUHelper.ECUType.M74_5_CAN:
 case ECUHelper.ECUType.M74_5_Repair:
 case ECUHelper.ECUType.M75:
 case ECUHelper.ECUType.M75_Repair:
 case ECUHelper.ECUType.Mikas12:
 case ECUHelper.ECUType.Mikas12_Repair:
 case ECUHelper.ECUType.M86_Protect:
 case ECUHelper.ECUType.M86_Protect_Repair:
 return new Ecu.SequenceGenerator.EcuSequenceProtocol(ecuType);
 case ECUHelper.ECUType.M86_NoProtect:
 return new M86EcuHelper(ecuType);
 case ECUHelper.ECUType.Delphi_MR140:
 case ECUHelper.ECUType.Delphi_HV240:
 case ECUHelper.ECUType.Delphi_MR140_Repair:
 case ECUHelper.ECUType.Delphi_HV240_Repair:
 return new EcuFlashProtocol(ecuType);
 case ECUHelper.ECUType.Delphi_MT05_opdot2:
 return new EcuProtocolScripts.EcuProtocolHandler(ecuType);
 default:
 return null;
 }
 }
 private bool DisconnectDevice()
 {
 ((CarAPILib.IConnectionControl)((CarAPILib.IPrioritySender)carApiUtilities.protocolManager.PrioritySender).ConnectionControl).Disconnect();
 // The calling thread polls every 10 ms with no timeout until the state is Idle; teardown starts
 // only then, and the device is closed last.
 while(connectionControl.ConnectionState != CarAPILib.ConnectionState.Idle)
 {
 Thread.Sleep(10);
 }
 OnEcuDisconnecting();
 ClearControls();
 connectionControl = null;
 ecuHelper = null;
 carApiUtilities.CloseDevice();
 return true;
 }
 private void ResetEntryValues()
 {
 // ToArray takes a snapshot of the keys, so the loop can assign entries[key] without enumerating
 // the collection it is changing.
 foreach(int key in entries.Keys.ToArray())
 {
 EcuSession entry = entries[key];
 entry.Response.Text = StringResources.StringLookup.GetString(14344);
 entry.Payload = null;
 entries[key] = entry;
 }
 ShowSummary("");
 }
 private void UpdateSummary()
 {
 string summary = StringResources.StringLookup.GetString(14354);
 EcuSession entry;
 string value = "";
 // The summary is built up from a header string, with one appended line for each entry that has a
 // payload.
 EcuSession[] values = entries.Values.ToArray();
 for (int index = 0; index < values.Length; ++index)
 {
 entry = values[index];
 if (entry.Payload == null)
 {
 continue;
 }
 if (entry.Response.Visible)
 {
 entry.Response.Text = StringResources.StringLookup.GetString(14344);
 }
 value = entry.Payload.ToString();
 // When the payload text begins with the looked-up prefix, everything after its first two
 // characters is parsed as hex. If those characters are "1A", 26 is placed in front of the
 // original text. Text that is not hex makes Convert throw.
 if (value.IndexOf(StringResources.StringLookup.GetString(14394)) == 0)
 {
 object[] valueParts = new object[4];
 valueParts[0] = Convert.ToInt32(value.Substring(2), 16);
 valueParts[1] = StringResources.StringLookup.GetString(14402);
 valueParts[2] = value;
 valueParts[3] = StringResources.StringLookup.GetString(14410);
 value = String.Concat(valueParts);
 }
 // Each line joins a separator, the response control's Tag cast to string, the value and a line
 // terminator.
 string[] lineParts = new string[]{ summary, StringResources.StringLookup.GetString(14416), (string)entry.Response.Tag, StringResources.StringLookup.GetString(14436), value, StringResources.StringLookup.GetString(14458) };
 summary = String.Concat(lineParts);
 }
 summary = String.Concat(summary, StringResources.StringLookup.GetString(14482));
 ShowSummary(summary);
 }
 private void SetEntryValue(int key, object value, double progress)
 {
 EcuSession entry = entries[key];
 // Payload is compared by reference, so a boxed value equal to the stored one still counts as a
 // change and triggers another RefreshSummary.
 if (entries[key].Payload != value)
 {
 entry.Payload = value;
 entries[key] = entry;
 // Invoke is synchronous, so the caller waits until RefreshSummary has run on the UI thread.
 this.Invoke(new MethodInvoker(RefreshSummary));
 }
 }
 private void ReportConnectionProgress(CarAPILib.ConnectionState state, double progress)
 {
 // MethodInvoker takes no arguments, so the state and progress are packed into an object whose
 // ReportProgress reads them on the UI thread.
 ConnectionProgress progressInfo = new ConnectionProgress();
 progressInfo.Owner = this;
 progressInfo.connectionState = state;
 progressInfo.progress = progress;
 this.Invoke(new MethodInvoker(progressInfo.ReportProgress));
 }
}
}
