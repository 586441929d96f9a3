/*
 * Drives the Service window through its private link-click handlers by reflection, while a
 * DialogAnswerer answers every modal dialog OK and records the message or caption each one showed.
 * A file dialog's FileName is set before its handler runs, so the answerer's OK click accepts that
 * path. The first test covers the no-dongle path, and the second checks the written log file with
 * and without a live connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CarAPILib;
using Xunit;
using ECUType = RallaRix.ECUHelper.ECUType;

namespace RallaRix.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Shared by every handler call, which also passes a null sender.
        /// </summary>
        static readonly LinkLabelLinkClickedEventArgs LeftClick = new LinkLabelLinkClickedEventArgs(null, MouseButtons.Left);

        [Fact]
        public void DeviceTab_WithoutDongle_ShowsNoSerial_RefusesCopyAndUpdate()
        {
            string update = Path.Combine(TestSupport.NewAppData(), "update.supd");
            File.WriteAllText(update, "<Update/>");
            using (var service = new Service(false, null))
            using (DialogAnswerer answerer = TestSupport.AnswerAll(DialogResult.OK))
            {
                service.Show();
                Application.DoEvents();
                // Showing the window raises exactly one dialog, so the later check skips that
                // first entry.
                Assert.Equal(new[] { "couldn't open senselock container" }, answerer.Seen);
                Assert.Equal("-", FormTests.Field<Label>(service, "labelDevice").Text);
                Assert.Equal("-", FormTests.Field<Label>(service, "labelFirmwareVersion").Text);
                Assert.Equal("tabPageDevice", FormTests.Field<TabControl>(service, "tabControl").SelectedTab.Name);

                TestSupport.Call(service, "llAccesDevice_LinkClicked", null, LeftClick);
                FormTests.Field<OpenFileDialog>(service, "ofOpenUploadFileDialog").FileName = update;   // the user's choice
                TestSupport.Call(service, "llUploadDeviceUpdate_LinkClicked", null, LeftClick);
                // Access is refused with a message. Upload shows the "Open" file dialog and then
                // the container message again.
                Assert.Equal(new[] { "No device serial available", "Open", "couldn't open senselock container" }, answerer.Seen.Skip(1));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GetLogFile_HoldsTheVersionLine_AndWhenConnectedTheLastStorage(bool connected)
        {
            // A random version number ensures that the match in the log comes from this run.
            string version = new Random().Next(1000, 9999).ToString();
            RallaRix form = FormTests.Start(FormTests.VersionXml(version));
            try
            {
                IConnectionControl control = null;
                if (connected)
                {
                    FormTests.Connect(form, ECUType.EMS3132);
                    FormTests.RunSequence(form, false);
                    control = FormTests.Field<IConnectionControl>(form, "connectionControl");
                }
                // The log goes into the folder named by XDG_CONFIG_HOME.
                string path = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "service.xml");
                using (var service = new Service(true, control))
                using (DialogAnswerer answerer = TestSupport.AnswerAll(DialogResult.OK))
                {
                    service.Show();
                    FormTests.Field<SaveFileDialog>(service, "sfSaveLogFileDialog").FileName = path;   // the user's choice
                    TestSupport.Call(service, "llGetLogFile_LinkClicked", null, LeftClick);
                    Assert.Equal("Log file written : " + path, answerer.Seen.Last());
                }
                string log = File.ReadAllText(path);
                Assert.Contains(">Version " + version + "</String>", log);
                // CoLog data is Base64. Only the last entry, or null when there is none, is kept.
                string last = Regex.Matches(log, "<Data name=\"CoLog\">([^<]*)</Data>").Cast<Match>().Select(m => m.Groups[1].Value).LastOrDefault();
                if (connected)
                {
                    var storage = (CarExchangeStorageLib.IExchangeStorage)((IExchange)control.Exchange).exchangeStorage;
                    // The decoded last entry must end with the XML that the connection's exchange
                    // storage exports.
                    Assert.EndsWith(((CarExchangeStorageLib.IXMLDOMNode)storage.ExportToXML()).xml, Encoding.UTF8.GetString(Convert.FromBase64String(last)));
                }
                else
                    Assert.True(last == null || log.IndexOf(last) < log.IndexOf(">Version " + version + "<"));
            }
            finally { FormTests.Close(form); }
        }
    }
}
