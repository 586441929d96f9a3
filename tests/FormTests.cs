/*
 * Drives the RallaRix main window through its own handlers and named members, answering every
 * message box with a DialogAnswerer and pumping the UI loop until an expected state appears. Start
 * gives each test a fresh application-data folder and an optional version file, Open builds and
 * shows the form, and Connect replays the connection steps after the dongle check so that read,
 * write and disconnect can run. Each test wraps its form in try/finally so that Close disconnects
 * any opened device and disposes the window. Image and log files are written under the folder
 * named by XDG_CONFIG_HOME.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CarAPILib;
using StringResources;
using Xunit;
using ComboBoxItem = RallaRix.RallaRix.ComboBoxItem;
using ECUType = RallaRix.ECUHelper.ECUType;
using Storage = CarExchangeStorageLib.IExchangeStorage;

namespace RallaRix.Tests
{
    public class FormTests
    {
        /// <summary>
        /// Nests the version text four elements deep under the plugin's root element; the title
        /// test expects 5.17 to come out as "Version 5.17", while a file without this path gives
        /// "N/A".
        /// </summary>
        internal static string VersionXml(string version) =>
            "<com.talbefen.ecu_plugin.bosch.ML2><Version><Number><Version>" + version + "</Version></Number></Version></com.talbefen.ecu_plugin.bosch.ML2>";

        /// <summary>Starts the program as Main does, with the given version file (or none) in a new application-data folder.</summary>
        internal static RallaRix Start(string versionFile, List<string> seen = null)
        {
            // A new folder per call keeps one test's version file or stored settings out of the
            // next; Open on its own keeps using the folder made last.
            string folder = TestSupport.NewAppData();
            if (versionFile != null)
                File.WriteAllText(Path.Combine(folder, "ctrl_bosch_ml2.xml"), versionFile);
            return Open(seen);
        }

        /// <summary>A new main window in the current application-data folder; the licence message is answered.</summary>
        internal static RallaRix Open(List<string> seen = null)
        {
            // Any dialog raised while the constructor and Show run is answered with OK, so startup
            // messages cannot block the test; the answerer is disposed before the form is
            // returned.
            using (DialogAnswerer answerer = TestSupport.AnswerAll(DialogResult.OK))
            {
                var form = new RallaRix();
                form.Show();
                // DoEvents lets queued window messages run before the texts of the dialogs seen
                // are copied out.
                Application.DoEvents();
                // seen is optional; a caller that passes a list gets the dialog texts in the order
                // they were shown.
                seen?.AddRange(answerer.Seen);
                return form;
            }
        }

        internal static T Field<T>(object form, string name) => TestSupport.Get<T>(form, name);

        internal static ComboBoxItem Select(RallaRix form, ECUType type)
        {
            ComboBox combo = Field<ComboBox>(form, "deviceComboBox");
            // Group headers are filtered out before Value is cast, so their values are never read
            // as an ECUType; First throws if no selectable item of that type exists.
            ComboBoxItem item = combo.Items.Cast<ComboBoxItem>().First(i => !i.GroupItem && (ECUType)i.Value == type);
            // Setting SelectedItem raises the combo's selection events, so the form updates its
            // buttons and labels as it would for a user's pick.
            combo.SelectedItem = item;
            return item;
        }

        /// <summary>ConnectEcu from the step after the dongle check, in its order.</summary>
        internal static CarAPIUtilities.CarAPIUtilities Connect(RallaRix form, ECUType type)
        {
            // Selecting first matches the user having chosen the type before pressing Start.
            Select(form, type);
            ECUHelper helper = TestSupport.CreateEcuHelper(form, type);
            TestSupport.Set(form, "ecuHelper", helper);
            var api = Field<CarAPIUtilities.CarAPIUtilities>(form, "carApiUtilities");
            // The device is opened as a ScanMaster with two looked-up strings, and the helper is
            // handed the api only after OpenDevice has returned true.
            Assert.True(api.OpenDevice(DeviceType.DEVICE_TYPE_SCAN_MASTER, StringLookup.GetString(13538), StringLookup.GetString(13552)));
            Assert.True(helper.Initialize(api));
            // The connection control and sequence executor are taken from the api's protocol
            // manager through casts and stored on the form before OnEcuConnected is called.
            var control = (IConnectionControl)((IPrioritySender)api.protocolManager.PrioritySender).ConnectionControl;
            TestSupport.Set(form, "connectionControl", control);
            TestSupport.Set(form, "sequenceExecutor", (CoSequenceExecutor)((IExchange)control.Exchange).SequenceExecutor);
            TestSupport.Call(form, "OnEcuConnected");
            TestSupport.Call(form, "UpdateControls");
            // Pumps until the status label reads OK!; if the text never appears, the assertion
            // fails here instead of in a later step.
            Assert.True(TestSupport.PumpUntil(() => Field<Label>(form, "statusLabel").Text == "OK!"));
            return api;
        }

        internal static void Close(RallaRix form)
        {
            // Disconnecting only when a device is open lets Close serve both connected and
            // never-connected forms.
            if (Field<CarAPIUtilities.CarAPIUtilities>(form, "carApiUtilities").DeviceOpened())
                TestSupport.Call(form, "DisconnectDevice");
            form.Dispose();
        }

        static List<string> Record(Control control)
        {
            var texts = new List<string>();
            // Every text change is captured, including the empty string the form sets when it
            // clears a label; the sequence test checks for that final empty hint.
            control.TextChanged += (s, e) => texts.Add(control.Text);
            return texts;
        }

        /// <summary>Runs the read (OnReadClick) or write (OnWriteClick) of EMS 3132 on a connection, answering every dialog with OK.</summary>
        internal static (List<string> seen, List<string> hints, List<string> status) RunSequence(RallaRix form, bool write)
        {
            List<string> hints = Record(Field<Label>(form, "hintLabel")), status = Record(Field<Label>(form, "statusLabel"));
            // A 262144-byte (256 KiB) zero-filled file is written and preset as the open dialog's
            // file name, so the handlers take it as the user's chosen file.
            string image = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "image.bin");
            File.WriteAllBytes(image, new byte[262144]);
            Field<OpenFileDialog>(form, "openFileDialog").FileName = image;   // the user's choice
            using (DialogAnswerer answerer = TestSupport.AnswerAll(DialogResult.OK))
            {
                // The handler is called directly with a null sender; the queue of storages must
                // already exist when it returns, so building and queuing happen inside the call,
                // while running the queue needs the UI loop pumped.
                TestSupport.Call(form, write ? "OnWriteClick" : "OnReadClick", null, EventArgs.Empty);
                Assert.NotNull(Field<List<Storage>>(form, "exchangeStorages"));
                // Up to 60000 ms of pumping is allowed for the whole exchange to end with its
                // completion message.
                Assert.True(TestSupport.PumpUntil(() => answerer.Seen.Contains("End of exchange completion."), 60000));
                return (answerer.Seen, hints, status);
            }
        }

        [Theory]
        [InlineData("5.17", "Version 5.17")]
        [InlineData(null, "N/A")]
        [InlineData("<Other/>", "N/A")]
        public void Start_TitleIsTheVersionFromTheFile_AndIsPostedToTheServiceLog(string version, string title)
        {
            // Null writes no file, text starting with < is written as it stands, and anything else
            // is wrapped by VersionXml, so the three cases cover a good file, no file and a file
            // without the version path.
            RallaRix form = Start(version == null ? null : version.StartsWith("<") ? version : VersionXml(version));
            try
            {
                Assert.Equal(title, form.Text);
                string log = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "log.xml");
                // The service log is exported to a file, and the last line holding a String
                // element must end with the title; the caption text is therefore also what was
                // logged.
                new ServiceAPILib.CoLogHelperClass().ExportToFile(log);
                Assert.EndsWith(">" + title + "</String>", File.ReadAllLines(log).Last(l => l.Contains("<String")).Trim());
            }
            finally { Close(form); }
        }

        [Fact]
        public void Start_DongleRefuses_EveryTypeUnlicensed_ButtonsDisabled()
        {
            var seen = new List<string>();
            // When the dongle refuses, message 13558 must be the only dialog shown during startup.
            RallaRix form = Start(null, seen);
            try
            {
                Assert.Equal(new[] { StringLookup.GetString(13558) }, seen);
                Assert.All(Field<ComboBox>(form, "deviceComboBox").Items.Cast<ComboBoxItem>(), item => Assert.False(item.Available));
                Assert.False(Field<Button>(form, "StartButton").Enabled);
                Assert.False(Field<Button>(form, "ReadButton").Enabled);
                Assert.False(Field<Button>(form, "WriteButton").Enabled);
            }
            finally { Close(form); }
        }

        [Fact]
        public void SelectingAType_IsStored_AndANewFormSelectsItAgain()
        {
            RallaRix form = Start(null);
            ComboBox combo = Field<ComboBox>(form, "deviceComboBox");
            Select(form, ECUType.EMS3132);
            TestSupport.Call(form, "InvokeOnUiThread", combo, EventArgs.Empty);   // DropDownClosed
            Close(form);
            ((System.Configuration.ApplicationSettingsBase)TestSupport.Call(typeof(RallaRix), "GetAppSettings")).Reload();
            // Open, unlike Start, keeps the same application-data folder, where the setting was
            // saved.
            form = Open();
            try
            {
                Assert.Equal(ECUType.EMS3132, ((ComboBoxItem)Field<ComboBox>(form, "deviceComboBox").SelectedItem).Value);
            }
            finally { Close(form); }
        }

        [Fact]
        public void LicensedType_ReadAndWriteFollowTheHelpersFunctions_TitleShowsItsHelpPath()
        {
            RallaRix form = Start(null);
            try
            {
                ComboBox combo = Field<ComboBox>(form, "deviceComboBox");
                Button start = Field<Button>(form, "StartButton"), read = Field<Button>(form, "ReadButton"), write = Field<Button>(form, "WriteButton");
                Label title = Field<Label>(form, "itemInfoLabel");
                foreach (ComboBoxItem item in combo.Items.Cast<ComboBoxItem>().Where(i => !i.GroupItem))
                {
                    // Clearing the selection first makes each assignment a real change, so the
                    // form's handlers run even for an item that was already selected.
                    combo.SelectedIndex = -1;
                    item.Available = true;   // as ReadEcuData marks a type the dongle licenses
                    combo.SelectedItem = item;
                    // A fresh helper for the type supplies its ecuFunctions list, against which
                    // the enabled states of Read and Write are checked.
                    ECUHelper.ECUFunctions[] functions = TestSupport.CreateEcuHelper(form, (ECUType)item.Value).ecuFunctions;
                    Assert.True(start.Enabled);
                    Assert.Equal(functions.Contains(ECUHelper.ECUFunctions.Read), read.Enabled);
                    Assert.Equal(functions.Contains(ECUHelper.ECUFunctions.Write), write.Enabled);
                    Assert.Equal(item.HelpPath, title.Text);
                }
                // With nothing selected, all three buttons turn off and the info label is emptied.
                combo.SelectedIndex = -1;
                Assert.False(start.Enabled || read.Enabled || write.Enabled);
                Assert.Equal("", title.Text);
            }
            finally { Close(form); }
        }

        [Theory]
        [InlineData(true, 13558)]
        [InlineData(false, 13978)]
        public void StartButton_StopsAtTheDongle_OrAsksForAType(bool selected, int message)
        {
            RallaRix form = Start(null);
            try
            {
                // With a type chosen, the click reaches the dongle check and stops with message
                // 13558; with none, it asks for a type with message 13978.
                if (selected) Select(form, ECUType.EMS3132);
                else Field<ComboBox>(form, "deviceComboBox").SelectedIndex = -1;
                using (DialogAnswerer answerer = TestSupport.AnswerAll(DialogResult.OK))
                {
                    TestSupport.Call(form, "OnConnectClicked", null, EventArgs.Empty);
                    Assert.Equal(new[] { StringLookup.GetString(message) }, answerer.Seen);
                }
                // In both cases nothing is opened and no helper is created.
                Assert.False(Field<CarAPIUtilities.CarAPIUtilities>(form, "carApiUtilities").DeviceOpened());
                Assert.Null(Field<ECUHelper>(form, "ecuHelper"));
            }
            finally { Close(form); }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Connect_BehindTheLicence_ShowsOk_ThenStartButtonOrEscapeDisconnects(bool escape)
        {
            RallaRix form = Start(null);
            try
            {
                Select(form, ECUType.M7_9_7);
                TestSupport.Call(form, "OnKeyPress", null, new KeyPressEventArgs((char)27));   // nothing open: nothing to disconnect
                CarAPIUtilities.CarAPIUtilities api = Connect(form, ECUType.M7_9_7);
                ComboBox combo = Field<ComboBox>(form, "deviceComboBox");
                Button start = Field<Button>(form, "StartButton");
                // Once connected, the Start button shows text 14552, the type can no longer be
                // changed and the progress bar is full.
                Assert.Equal(StringLookup.GetString(14552), start.Text);
                Assert.False(combo.Enabled);
                Assert.Equal(100, Field<ProgressBar>(form, "progressBar").Value);

                // Escape (char 27) and a second click on Start must undo the same state in the
                // same way.
                if (escape) TestSupport.Call(form, "OnKeyPress", null, new KeyPressEventArgs((char)27));
                else TestSupport.Call(form, "OnConnectClicked", null, EventArgs.Empty);
                Assert.False(api.DeviceOpened());
                Assert.True(combo.Enabled);
                Assert.Equal(StringLookup.GetString(14702), start.Text);
                Assert.Equal("n/a", Field<Label>(form, "statusLabel").Text);
                Assert.Equal(0, Field<ProgressBar>(form, "progressBar").Value);
                Assert.Null(Field<IConnectionControl>(form, "connectionControl"));
            }
            finally { Close(form); }
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 2)]
        public void ReadAndWrite_QueuedStoragesRunOneAfterTheOther_OnConnectionOk(bool write, int storages)
        {
            RallaRix form = Start(null);
            try
            {
                Connect(form, ECUType.EMS3132);
                var (seen, hints, status) = RunSequence(form, write);
                // Hints count queued storages as i / n; a write queues two storages, giving "1 /
                // 2" then "2 / 2", and the label is cleared to "" once the queue is done.
                var expected = Enumerable.Range(1, storages).Select(i => i + " / " + storages).ToList();
                Assert.Equal(expected, hints.Where(h => h != "").ToList());
                Assert.Equal("", hints.Last());
                // The status label reports per-message progress during the run and ends at 100%
                // done.
                Assert.Contains(status, s => s.Contains("% done (Message 1 / "));
                Assert.Contains(status, s => s.StartsWith("100% done"));
                Assert.Equal("End of exchange completion.", seen.Last());
                // After the last storage, the queue field is cleared and the poll timer is
                // stopped.
                Assert.Null(Field<List<Storage>>(form, "exchangeStorages"));
                Assert.False(Field<Timer>(form, "pollTimer").Enabled);
                if (!write)   // the read's default file name carries the 24-hour clock
                    Assert.Contains(DateTime.Now.ToString("_yyyy-MM-dd_HH-"), Field<SaveFileDialog>(form, "saveFileDialog").FileName);
            }
            finally { Close(form); }
        }

        [Fact]
        public void ReadAndWrite_WithNoHelperOrAFailingBuild_QueueNothing()
        {
            RallaRix form = Start(null);
            try
            {
                var captions = new List<string>();
                // Answer records every message text and, through its second callback, the caption
                // of each dialog.
                using (DialogAnswerer answerer = TestSupport.Answer(text => DialogResult.OK, dialog => captions.Add(dialog.Text)))
                {
                    // No helper exists yet because nothing was connected, so both handlers show
                    // "No storage selected." under the ML 2 Mini caption and queue nothing.
                    TestSupport.Call(form, "OnReadClick", null, EventArgs.Empty);
                    TestSupport.Call(form, "OnWriteClick", null, EventArgs.Empty);
                    Assert.Equal(new[] { "No storage selected.", "No storage selected." }, answerer.Seen);
                    Assert.Equal(new[] { "ML 2 Mini", "ML 2 Mini" }, captions);
                    // A file shorter than the type expects makes GenerateWriteSequence throw.
                    TestSupport.Set(form, "ecuHelper", TestSupport.CreateEcuHelper(form, ECUType.ME17_9_7_VAZ));
                    string image = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "short.bin");
                    // 0x80000 bytes is 512 KiB; the failed build shows up as the "Select a valid
                    // ECU type" message.
                    File.WriteAllBytes(image, new byte[0x80000]);
                    Field<OpenFileDialog>(form, "openFileDialog").FileName = image;
                    TestSupport.Call(form, "OnWriteClick", null, EventArgs.Empty);
                    Assert.Equal("Select a valid ECU type", answerer.Seen.Last());
                }
                // Neither the missing helper nor the failed build leaves a queue behind.
                Assert.Null(Field<List<Storage>>(form, "exchangeStorages"));
            }
            finally { Close(form); }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FailedSequence_AsksToTerminate_YesOpensTheServiceDialogInOpenedDeviceMode(bool yes)
        {
            RallaRix form = Start(null);
            try
            {
                // With one storage queued, ReportCompletion with false reports a failure, and the
                // terminate question says 1 of 1 remaining.
                TestSupport.Set(form, "exchangeStorages", new List<Storage> { new CarExchangeStorageLib.CoExchangeStorageClass() });
                string serviceTab = null;
                using (DialogAnswerer answerer = TestSupport.Answer(
                    text => text.StartsWith("Terminate") ? (yes ? DialogResult.Yes : DialogResult.No) : DialogResult.Cancel,
                    dialog => { if (dialog is Service) serviceTab = Field<TabControl>(dialog, "tabControl").SelectedTab.Name + Field<Panel>(dialog, "PanelDevice").Enabled; }))
                {
                    TestSupport.Call(form, "ReportCompletion", null, "KWP2000", false);
                    // The queue is cleared whichever answer is given.
                    Assert.True(TestSupport.PumpUntil(() => Field<List<Storage>>(form, "exchangeStorages") == null));
                    Assert.Equal("Terminate the Setup Exchange?\nMessage #1 of 1 remaining.", answerer.Seen.First());
                }
                // Only Yes opens the Service dialog, on its connection tab with the device panel
                // disabled; No leaves serviceTab null.
                Assert.Equal(yes ? "tabPageConnectionFalse" : null, serviceTab);
                Assert.Equal("", Field<Label>(form, "hintLabel").Text);
            }
            finally { Close(form); }
        }

        [Fact]
        public void AlwaysOnTop_FollowsTheCheckBox()
        {
            RallaRix form = Start(null);
            try
            {
                CheckBox box = Field<CheckBox>(form, "alwaysOnTopCheckBox");
                box.Checked = true;
                Assert.True(form.TopMost);
                box.Checked = false;
                Assert.False(form.TopMost);
            }
            finally { Close(form); }
        }

        [Fact]
        public void Footer_ShowsTheElapsedTimeWhileTheTimerRuns()
        {
            RallaRix form = Start(null);
            try
            {
                // Starting the stopwatch and enabling the poll timer by hand reproduces a running
                // sequence without any device.
                Field<Stopwatch>(form, "stepStopwatch").Start();
                Field<Timer>(form, "pollTimer").Enabled = true;   // as ProcessExchangeStep starts a sequence
                Label footer = Field<Label>(form, "footerLabel");
                // Up to 3000 ms of pumping is allowed for a tick to fill the footer, so the time
                // shown must lie between 0 and 3 seconds, in HH:MM:SS.
                Assert.True(TestSupport.PumpUntil(() => footer.Text != "", 3000));
                Assert.Matches(@"^Command Execution Time \(HH:MM:SS\): 00:00:0[0-3]$", footer.Text);
            }
            finally { Close(form); }
        }
    }
}
