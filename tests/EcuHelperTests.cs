/*
 * Checks the exchange sequences each ECU helper builds. A helper made as the main window makes it
 * runs a read or a write, and the resulting storages are compared with compact expected strings.
 * Run drives one sequence, answers every dialog by a supplied rule, optionally ticks all
 * check-list items and collects the dialog texts shown. Runs turns a storage into a
 * space-separated run-length summary built by Describe, which reads packet items directly and
 * script items through the events parsed from ExportToXML. Image supplies position-dependent test
 * images, and Crc32 formats the checksum that the expected verify requests end with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using CarExchangeStorageLib;
using ExchangeStorageSupport;
using Xunit;
using ECUType = RallaRix.ECUHelper.ECUType;

namespace RallaRix.Tests
{
    /// <summary>Each ECU helper's sequences, from the helper the form's CreateEcuHelper makes.</summary>
    public class EcuHelperTests
    {
        /// <summary>
        /// Marks the size cases in which #1832 is the only dialog text expected.
        /// </summary>
        const string Ok = "OK";

        /// <summary>
        /// Bytes in [from, to) are 0xFF. The rest mix the low three bytes of the position, so
        /// position 0x1234 gives 0x34 ^ 0x12 = 0x26 and 0xCFFFC gives 0xFC ^ 0xFF ^ 0x0C = 0x0F.
        /// With the default from = to = 0, no byte is forced to 0xFF.
        /// </summary>
        static byte[] Image(int size, int from = 0, int to = 0) =>
            Enumerable.Range(0, size).Select(i => i >= from && i < to ? (byte)0xFF : (byte)(i ^ (i >> 8) ^ (i >> 16))).ToArray();

        /// <summary>The helper the main window makes for type; the window is then disposed.</summary>
        static ECUHelper Create(ECUType type)
        {
            using (RallaRix form = TestSupport.NewForm())
                return TestSupport.CreateEcuHelper(form, type);
        }

        /// <summary>Runs a read (image null) or write of type (on helper, else a new one); dialogs get answer (OK by default), their texts go to seen.</summary>
        static List<IExchangeStorage> Run(ECUType type, byte[] image, bool expected, List<string> seen = null, Func<string, DialogResult?> answer = null, bool tickAll = false, ECUHelper helper = null)
        {
            // A helper passed in is reused, which lets one test run several sequences on the same
            // instance.
            helper = helper ?? Create(type);
            var storages = new List<IExchangeStorage>();
            // A read gets the placeholder path "F" and no file. A write gets a temporary file that
            // holds the image.
            string path = "F";
            if (image != null)
            {
                path = Path.GetTempFileName();
                File.WriteAllBytes(path, image);
            }
            // Handed to the answerer only when tickAll is set. It checks every item of each
            // ListView on a form it is given, so a check list hands back all of its names.
            Action<Form> tick = form => { foreach (ListView list in form.Controls.OfType<ListView>()) foreach (ListViewItem item in list.Items) item.Checked = true; };
            using (DialogAnswerer answerer = TestSupport.Answer(answer ?? (text => DialogResult.OK), tickAll ? tick : null))
            {
                // The helper's return value must equal expected. storages is passed by ref, and
                // whatever list the helper leaves there is what Run returns.
                Assert.Equal(expected, image == null ? helper.GenerateReadSequence(ref storages, path) : helper.GenerateWriteSequence(ref storages, image, path));
                // The dialog texts are copied out before the answerer is disposed.
                seen?.AddRange(answerer.Seen);
            }
            // Reached only when the assertion passed, since a failed Assert throws.
            if (image != null) File.Delete(path);
            return storages;
        }

        static IExchangeData Item(IExchangeStorage storage, int index) => storage.get_Items((uint)index);

        /// <summary>
        /// A scriptable item is unwrapped to the exchange it wraps. Any other item must itself be a
        /// general exchange, or the cast throws.
        /// </summary>
        static IGeneralExchangeData Exchange(IExchangeStorage storage, int index) =>
            (IGeneralExchangeData)((Item(storage, index) as IScriptableExchangeData)?.exchangeData ?? Item(storage, index));

        /// <summary>Each item's script events, as the storage exports them.</summary>
        static Dictionary<string, string>[] Events(IExchangeStorage storage) =>
            XElement.Parse(((IXMLDOMNode)storage.ExportToXML()).xml).Elements("Item")
                .Select(item => item.Elements("ScriptEvent").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)).ToArray();

        /// <summary>
        /// Null when the item has no event of that name. The array index matches the item index
        /// because the export writes one Item element per item, in order. Storage-level events lie
        /// outside the Item elements and are not seen here.
        /// </summary>
        static string Event(IExchangeStorage storage, int index, string name) =>
            Events(storage)[index].TryGetValue(name, out string script) ? script : null;

        static string Hex(object bytes) => BitConverter.ToString((byte[])bytes).Replace("-", "");

        /// <summary>The storage's items in order, repeats counted: requests as SID:data (SID[length] past 12 bytes), script items as their WPE script.</summary>
        static string Runs(IExchangeStorage storage)
        {
            var parts = new List<string>();
            string last = null;
            int count = 0;
            Dictionary<string, string>[] events = Events(storage);
            // A trailing null is appended so that the last run is flushed. Equal neighbouring
            // texts raise the count, so A, A, B gives "A*2 B". A null text never becomes a part:
            // it either counts against the initial null or replaces the previous run without being
            // added. Script items without a WPE event therefore drop out of the summary.
            foreach (string text in Enumerable.Range(0, (int)storage.count).Select(i => Describe(storage, i, events[i])).Concat(new string[] { null }))
            {
                if (text == last) { count++; continue; }
                if (last != null) parts.Add(count > 1 ? last + "*" + count : last);
                last = text;
                count = 1;
            }
            return string.Join(" ", parts);
        }

        static string Describe(IExchangeStorage storage, int index, Dictionary<string, string> events)
        {
            // A script item wrapping no exchange is described only by its WPE event, or null if it
            // has none.
            if (Item(storage, index) is IScriptableExchangeData script && script.exchangeData == null)
                return events.TryGetValue("WPE", out string wpe) ? wpe : null;
            IPacket request = Exchange(storage, index).Request;
            byte[] data = (byte[])request.data;
            // SID 0x36 with 240 data bytes gives "36[240]", and SID 0x37 with no data gives "37:".
            return request.SID.ToString("X2") + (data.Length > 12 ? "[" + data.Length + "]" : ":" + Hex(data));
        }

        /// <summary>
        /// Eight upper-case hex digits, the form in which the expected 31:01 requests end.
        /// </summary>
        static string Crc32(byte[] data, uint offset, uint length) => ExchangeStorageWriter.ComputeCrc32(data, offset, length).ToString("X8");

        [Fact]
        public void WriteSequenceHelper_Me17971_WritesVerifiesThreeBlocksInVazOrder()
        {
            byte[] image = Image(0x100000);
            List<IExchangeStorage> storages = Run(ECUType.ME17_9_71, image, true);
            Assert.IsType<EcuDataExchange.EcuStorageProtocol>(Create(ECUType.ME17_9_71));
            Assert.Single(storages);
            // Three ranges are written in the order 0..0x7FFF, 0x40000..0xFFFFF, 0x20000..0x3FFFF.
            // Each gets 31:02, 33:02, 34, 240-byte 36 chunks, 37, then 31:01 ending with that
            // range's CRC-32, then 33:01. The chunks add up to each range: 136 * 240 + 128 =
            // 0x8000, 3276 * 240 + 192 = 0xC0000 and 546 * 240 + 32 = 0x20000.
            Assert.Equal("31:02000000007FFF 33:02 34:00000000008000 36[240]*136 36[128] 37: 31:01000000007FFF" + Crc32(image, 0, 0x8000) + " 33:01"
                + " 31:020400000FFFFF 33:02 34:040000000C0000 36[240]*3276 36[192] 37: 31:010400000FFFFF" + Crc32(image, 0x40000, 0xC0000) + " 33:01"
                + " 31:0202000003FFFF 33:02 34:02000000020000 36[240]*546 36[32] 37: 31:0102000003FFFF" + Crc32(image, 0x20000, 0x20000) + " 33:01", Runs(storages[0]));
            // Items 3 to 139 are the first range's 137 chunks, so item 141 is its 31:01 request
            // and item 142 the 33:01 after it. In this variant that response carries no
            // verification mask.
            Assert.Equal("#434415000#4438", Event(storages[0], 0, "#4316"));
            Assert.Equal("#434415000#4438", Event(storages[0], 141, "#4316"));
            Assert.Equal("#9990", Event(storages[0], 142, "#4444"));
            Assert.Null(((PacketBase)Exchange(storages[0], 142).Response).IsEqualOption_DataVerificationMask);
        }

        [Fact]
        public void WriteSequenceHelper_UazVariants_MaskTheVerifyOrSplitStorages()
        {
            byte[] image = Image(0x100000);
            IExchangeStorage me = Run(ECUType.ME17_9_7_UAZ_ME_E3, image, true).Single();
            // The first range starts at 0x8000 and is sent for 0xB000 bytes (187 * 240 + 176). Its
            // 31:02 range reaches 0x13FFF, while the 31:01 range stops at 0x12FFF, the last byte
            // sent.
            Assert.StartsWith("31:02008000013FFF 33:02 34:0080000000B000 36[240]*187 36[176] 37: 31:01008000012FFF" + Crc32(image, 0x8000, 0xB000) + " 33:01 ", Runs(me));
            // Item 193 is that range's 33:01, after 188 chunks at items 3 to 190, then 37 and
            // 31:01. Unlike ME17_9_71, its response has the one-byte mask FF.
            Assert.Equal("FF", Hex(((PacketBase)Exchange(me, 193).Response).IsEqualOption_DataVerificationMask));
            // The E4 variant spreads its steps over four storages, and the second storage begins
            // with the 0..0x7FFF range.
            List<IExchangeStorage> e4 = Run(ECUType.ME17_9_7_UAZ_M_ME_E4, image, true);
            Assert.Equal(4, e4.Count);
            Assert.Equal("#43443000#4438", Event(e4[0], (int)e4[0].count - 2, "#4316"));
            Assert.StartsWith("31:02000000007FFF ", Runs(e4[1]));
        }

        [Fact]
        public void ExchangeStorageWriter_ErasesThenWritesAndVerifiesTwoRegions()
        {
            byte[] image = Image(851968);
            var storages = new List<IExchangeStorage> { new CoExchangeStorageClass() };   // one queued before: the steps go into the new one
            Assert.True(Create(ECUType.M7_9_7).GenerateWriteSequence(ref storages, image, "F"));
            // storages[1] exists, so the helper added a storage to the list instead of writing
            // into the one already queued.
            Assert.Equal(0u, storages[0].count);
            IExchangeStorage storage = storages[1];
            // One 31:02 covers the whole image, 0..0xCFFFF (851968 bytes). Two ranges are then
            // written: 0..0x7FFF, and 0x18000 (98304) for 0xB8000 (753664) bytes, which is 3140 *
            // 240 + 64 and reaches the image end. The second 34 follows the first 33:01 with no
            // 31:02 of its own, and 0x8000..0x17FFF is not sent.
            Assert.Equal("31:020000000CFFFF 33:02 34:00000000008000 36[240]*136 36[128] 37: 31:01000000007FFF" + Crc32(image, 0, 0x8000) + " 33:01"
                + " 34:018000000B8000 36[240]*3140 36[64] 37: 31:010180000CFFFF" + Crc32(image, 98304, 753664) + " 33:01", Runs(storage));
            Assert.Equal("#434415000#4438", Event(storage, 0, "#4316"));
            Assert.Equal("#4472", Event(storage, (int)storage.count - 1, "#4444"));
        }

        [Fact]
        public void CarEcuProtocolHelper_ReadsBlocksWithMaskedEchoedHeader()
        {
            var seen = new List<string>();
            // The only dialog, #19346, is answered No. The read fills one storage with a first
            // item, 4779 block reads and a last item holding the #4316 event.
            IExchangeStorage storage = Run(ECUType.EMS3132, null, true, seen, text => text == "#19346" ? DialogResult.No : DialogResult.OK).Single();
            Assert.Equal(new[] { "#19346" }, seen);
            Assert.Equal(4781, (int)storage.count);
            // A block read carries a lead byte, a 3-byte address and a length byte, so item 1 asks
            // at 0x008000 for 0x30 bytes. The expected response echoes those five bytes and then
            // 50 zero bytes, and the mask is FF over the echo and 00 over the rest.
            Assert.Equal("8000800030", Hex(Exchange(storage, 1).Request.data));
            Assert.Equal("8000800030" + new string('0', 100), Hex(Exchange(storage, 1).Response.data));
            Assert.Equal("FFFFFFFFFF" + new string('0', 100), Hex(((PacketBase)Exchange(storage, 1).Response).IsEqualOption_DataVerificationMask));
            // Block 0 starts at 0x8000 with 48 bytes, and 341 * 48 = 16368 bytes later block 341
            // stands at 49136 (0xBFF0). It is cut to 16 bytes, ending at 0xC000. Block 683 starts
            // at 0x10000 with a full 48, and all lengths total 229360.
            var blocks = Enumerable.Range(1, 4779).Select(i => (byte[])Exchange(storage, i).Request.data).Select(d => (address: (d[1] << 16) | (d[2] << 8) | d[3], length: (int)d[4])).ToList();
            Assert.Equal((49136, 16), blocks[341]);
            Assert.Equal((65536, 48), blocks[683]);
            Assert.Equal(229360, blocks.Sum(b => b.length));
            Assert.Equal("#19740#5480#19780#5480#19788F#19798", Event(storage, 4780, "#4316"));
        }

        [Fact]
        public void CarEcuProtocolHelper_WritesHighThenLowFlashWithCrcFrames()
        {
            byte[] image = Image(262144, 65536, 65584);
            // Bytes 0x10000..0x1002F of the 0x40000-byte image are 0xFF. #4234 is answered No.
            List<IExchangeStorage> storages = Run(ECUType.EMS3132, image, true, null, text => text == "#4234" ? DialogResult.No : DialogResult.OK);
            Assert.Equal(2, storages.Count);
            // High flash comes first. Its 4095 frames of 48 data bytes cover 0x10030..0x3FFFF
            // (196560 bytes), so the all-0xFF block at 0x10000 is not sent. Low flash takes 682
            // full frames and one 23-byte frame carrying 16 data bytes, 32752 bytes in all.
            Assert.Equal("31:82 34[55]*4095", Runs(storages[0]));
            Assert.Equal("31:81 34[55]*682 34[23] 31:8200 31:8201 34[55]", Runs(storages[1]));
            Assert.Equal("#434415000#4438", Event(storages[0], 0, "#4316"));
            byte[] frame = (byte[])Exchange(storages[0], 1).Request.data;
            // A frame is 5 header bytes (82, address 010030, length 30), then the 48 image bytes
            // from 0x10030, then 2 CRC bytes: 55 in all.
            Assert.Equal("8201003030" + Hex(image.Skip(65584).Take(48).ToArray()), Hex(frame.Take(53).ToArray()));
            byte[] covered = new byte[] { 0x34 }.Concat(frame.Take(53)).ToArray();
            // The private ComputeCrc is called by reflection on SID 0x34 followed by the 53 frame
            // bytes, with 0xFFFF for both ushort arguments. The frame stores the result low byte
            // first.
            var crc = (ushort)TestSupport.Call(typeof(CarEcuProtocol.CarEcuProtocolHelper), "ComputeCrc", (ushort)0xFFFF, covered, covered.Length, (ushort)0xFFFF);
            Assert.Equal(new[] { (byte)crc, (byte)(crc >> 8) }, frame.Skip(53).ToArray());
            var seen = new List<string>();
            Assert.Empty(Run(ECUType.EMS3132, new byte[32751], false, seen));   // one byte short of the low-flash area
            // The refused write shows the single dialog #19808 and leaves no storage.
            Assert.Equal(new[] { "#19808" }, seen);
        }

        [Theory]
        [InlineData(DialogResult.No, "31:0001 34:01800000088000 36[254]*2193 36[34] 37: 31:0002 34:0C000000010000 36[254]*258 36:0F0E0D0C 37: 31:0100 34:0A000000020000 36[254]*516 36:0C0D0E0F08090A0B 37: 31:0000 34:00000000008000 36[254]*129 36:8180 37: 11:01")]
        [InlineData(DialogResult.Yes, "31:0100 34:0A000000020000 36[254]*516 36:0C0D0E0F08090A0B 37: 11:01")]
        public void EcuWriteProtocol_WritesRegionsOverIsoTp(DialogResult answer, string expected)
        {
            // Answering #4234 Yes leaves only the 0xA0000 range. No writes four ranges in the
            // order 0x18000, 0xC0000, 0xA0000, 0, each with 31, 34, 254-byte 36 chunks and 37.
            // Both answers end with 11:01. The chunks add up, so 2193 * 254 + 34 = 0x88000, and
            // the 0xC0000 range's last chunk 0F0E0D0C holds image bytes 0xCFFFC..0xCFFFF.
            IExchangeStorage storage = Run(ECUType.M7_9_8, Image(851968), true, null, text => text == "#4234" ? answer : DialogResult.OK).Single();
            Assert.Equal(expected, Runs(storage));
            Assert.Equal("#434410000#4438", Event(storage, 0, "#4316"));
            var request = (IISOTPPacket)Exchange(storage, 0).Request;
            // Requests carry source address 0x7E0 and target address 0x7E8.
            Assert.Equal(new[] { 0x7E0, 0x7E8 }, new int[] { request.SourceAddress, request.TargetAddress });
            var seen = new List<string>();
            // A 1000-byte image is refused with the single dialog #4090 and no storage.
            Assert.Empty(Run(ECUType.M7_9_8, new byte[1000], false, seen));
            Assert.Equal(new[] { "#4090" }, seen);
        }

        /// <summary>
        /// A prefix shared by several WPE scripts in the expected read runs. The rest of each
        /// script is appended straight after it.
        /// </summary>
        const string Src = "#598#4852#414#64#1182F.";

        [Fact]
        public void M86EcuHelper_ReadsAndWritesEachImageSize()
        {
            Assert.Equal("#354 #414#64#450 #476#64#508*128 " + Src + "#64#1526 " + Src + "#116#1526 #1580", Runs(Run(ECUType.M86_NoProtect, null, true).Single()));
            // Write repeat counts scale with the image: 0x80000 gives 16 and 128 repeats, eight
            // times the 2 and 16 of 0x10000.
            Assert.Equal("#354 #414#64#450 #414#64#1960 #19270 #2300#64#508*16 #2334#64#508*128 #1580", Runs(Run(ECUType.M86_NoProtect, Image(0x80000), true).Single()));
            Assert.Equal("#354 #414#64#450 #414#64#1960 #19270 #2300#64#508*2 #2334#64#508*16 #1580", Runs(Run(ECUType.M86_NoProtect, Image(0x10000), true).Single()));
            var seen = new List<string>();
            // Any other size, such as 0x1234, is refused with #19046 and no storage.
            Assert.Empty(Run(ECUType.M86_NoProtect, Image(0x1234), false, seen));
            Assert.Equal(new[] { "#19046" }, seen);
        }

        /// <summary>
        /// Opening scripts shared by the expected write runs. Since Runs counts repeats of single
        /// items, W + "*2" means its last script, #414#64#1960, appears twice.
        /// </summary>
        const string W = "#354 #414#64#450 #414#64#1960";

        /// <summary>
        /// On M74_5_Repair, 0x80001 and 0x10100 warn with #10824 and then write exactly what
        /// 0x80000 and 0x10000 write. M74_5 and M75 instead refuse the sizes listed for them with
        /// #10918.
        /// </summary>
        [Theory]
        [InlineData(ECUType.M74_5_Repair, 0x80000, Ok, W + "*2 #2300#64#508*13 #2334#64#508*96 #2300#64#508*2 #2334#64#508*16 #1580")]
        [InlineData(ECUType.M74_5_Repair, 0x80001, "#10824", W + "*2 #2300#64#508*13 #2334#64#508*96 #2300#64#508*2 #2334#64#508*16 #1580")]
        [InlineData(ECUType.M74_5_Repair, 0x60000, Ok, W + " #2300#64#508*13 #2334#64#508*96 #1580")]
        [InlineData(ECUType.M74_5_Repair, 0x10000, Ok, W + " #2300#64#508*3 #2334#64#508*16 #1580")]
        [InlineData(ECUType.M74_5_Repair, 0x10100, "#10824", W + " #2300#64#508*3 #2334#64#508*16 #1580")]
        [InlineData(ECUType.M74_5, 0x80000, Ok, W + "*2 #2300#64#508*3 #2334#64#508*16 #1580")]
        [InlineData(ECUType.M74_5, 0x1234, "#10918", null)]
        [InlineData(ECUType.M75, 0x10100, "#10918", null)]
        public void EcuSequenceProtocol_WriteSizeBranches(ECUType type, int size, string message, string expected)
        {
            var seen = new List<string>();
            List<IExchangeStorage> storages = Run(type, Image(size), expected != null, seen, null, true);
            // An accepted size shows only #1832, and a refused size only its message. A warned
            // size shows the warning followed by #1832.
            Assert.Equal(message == Ok ? new[] { "#1832" } : expected == null ? new[] { message } : new[] { message, "#1832" }, seen);
            Assert.Equal(expected, storages.Select(Runs).SingleOrDefault());
        }

        [Fact]
        public void EcuSequenceProtocol_ReadsProgramAndCalibration()
        {
            Assert.Equal("#354 #414#64#450 #476#64#508*112 " + Src + "#64#1526 " + Src + "#116#1526 #1580", Runs(Run(ECUType.M75, null, true).Single()));
        }

        [Fact]
        public void EcuDataReader_ReadsBothTables()
        {
            // M74_orCAN reads into two storages. The second uses #4776 where the first uses #64.
            Assert.Equal(new[] { "#354 #414#64#450 #476#64#508*128 " + Src + "#64#1526 " + Src + "#116#1526 #1580",
                "#354 #414#4776#450 #476#4776#508*2 #598#4852#414#4776#1182F.#4794#1526 #1580" }, Run(ECUType.M74_orCAN, null, true).Select(Runs));
        }

        [Theory]
        [InlineData(0x80000, W + " #2300#64#508*16 #2334#64#508*128 #1580")]
        [InlineData(0x10000, W + " #2300#64#508*2 #2334#64#508*16 #1580")]
        [InlineData(0x1234, null)]
        public void EcuDataReader_WritesEachSize(int size, string expected)
        {
            var seen = new List<string>();
            List<IExchangeStorage> storages = Run(ECUType.M74_orCAN, Image(size), expected != null, seen);
            // Each size shows exactly one dialog: #1832 when the image is written and #10918 when
            // it is refused.
            Assert.Equal(new[] { expected == null ? "#10918" : "#1832" }, seen);
            Assert.Equal(expected, storages.Select(Runs).SingleOrDefault());
        }

        /// <summary>
        /// The #2334 repeats equal size / 512: 0x100000 gives 2048, 0x20000 gives 256 and 0x80000
        /// gives 1024. Delphi_MR140_Repair succeeds without the check list being ticked.
        /// </summary>
        [Theory]
        [InlineData(ECUType.Delphi_MT05_opdot2, 0x100000, true, "#6696 #414#64#450 #414#64#6860*2 #2300#64#508 #2334#64#508*2048 #7034")]
        [InlineData(ECUType.Delphi_MT05_opdot2, 0x20000, true, "#6696 #414#64#450 #414#64#6860 #2300#64#508 #2334#64#508*256 #7034")]
        [InlineData(ECUType.Delphi_MT05_opdot2, 0x1234, true, null)]
        [InlineData(ECUType.Delphi_MR140_Repair, 0x80000, false, "#6696 #414#64#450 #414#64#6860 #2300#64#508 #2334#64#508*1024 #7034")]
        public void EcuProtocolHandler_WritesEachSize(ECUType type, int size, bool tickAll, string expected)
        {
            var seen = new List<string>();
            List<IExchangeStorage> storages = Run(type, Image(size), expected != null, seen, null, tickAll);
            Assert.Equal(new[] { expected == null ? "#10918" : "#1832" }, seen);
            Assert.Equal(expected, storages.Select(Runs).SingleOrDefault());
        }

        [Fact]
        public void EcuProtocolHandler_ReadsMergedFlash_AlsoAfterAWrite()
        {
            // Delphi_HV240 gets an EcuFlashProtocol helper.
            Assert.IsType<EcuFlashProtocol>(Create(ECUType.Delphi_HV240));
            ECUHelper helper = Create(ECUType.Delphi_MR140);
            // One helper reads, writes and reads again. The second read must match the first, so
            // the write leaves nothing behind that changes a later read.
            string first = Runs(Run(ECUType.Delphi_MR140, null, true, helper: helper).Single());
            Run(ECUType.Delphi_MR140, Image(0x80000), true, helper: helper);
            Assert.Equal(first, Runs(Run(ECUType.Delphi_MR140, null, true, helper: helper).Single()));
            Assert.Equal("#5802 #414#64#450 #5860#64#5906#5954#5990#64#6180#6212#6342 #476#64#508*2048 " + Src + "#64#1526 " + Src + "#5550#1526 " + Src + "#4708#1526 #1580",
                Runs(Run(ECUType.Delphi_MT05_opdot2, null, true).Single()));
        }
    }
}
