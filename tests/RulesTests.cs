/*
 * Exercises the catalogue and checksum classes directly, with no form involved. Ranges turns an
 * allocator's list into one hex string of Start+Length@Offset items, so each case compares a
 * single string against the expected layout.
 */
using System;
using System.Linq;
using System.Text;
using Catalog.Tables;
using ExchangeStorageSupport;
using RangeAllocation;
using SegmentCatalog;
using Xunit;

namespace RallaRix.Tests
{
    /// <summary>The rules the ECU helpers rest on: ranges, segment catalogue, table catalogue, CRCs.</summary>
    public class RulesTests
    {
        static string Ranges(RangeAllocator allocator) =>
            string.Join(" ", allocator.ranges.Select(r => r.Start.ToString("X") + "+" + r.Length.ToString("X") + "@" + r.Offset.ToString("X")));

        [Fact]
        public void RangeAllocator_MergesSharedAddressesAndRefusesOffsetConflicts()
        {
            var allocator = new RangeAllocator();
            // Each insert below except the refused one has start minus offset equal to 0xF0
            // (0x100-0x10, 0x180-0x90, 0x280-0x190, 0x120-0x30, 0x270-0x180), so they all belong
            // to one mapping.
            allocator.InsertRange(0x100, 0x100, 0x10);
            allocator.InsertRange(0x180, 0x100, 0x90);   // overlaps with the same start-offset difference: merged, lowest start's offset
            allocator.InsertRange(0x280, 0x10, 0x190);   // only touches the end: kept apart
            allocator.InsertRange(0x120, 0x10, 0x30);    // inside: nothing changes
            Assert.Equal("100+180@10 280+10@190", Ranges(allocator));
            // 0x200-0x20 is 0x1E0, not 0xF0, and 0x200 lies inside the 0x100..0x280 range, so the
            // offsets conflict and the insert throws.
            Assert.Throws<Exception>(() => allocator.InsertRange(0x200, 0x10, 0x20));
            allocator.InsertRange(0x270, 0x20, 0x180);   // bridges both
            // 0x270 plus 0x20 reaches 0x290, covering the boundary at 0x280, so both ranges join
            // into one range at 0x100 with length 0x190.
            Assert.Equal("100+190@10", Ranges(allocator));
            allocator.InsertRange(0, 0, 0);              // empty: nothing changes
            Assert.Equal("100+190@10", Ranges(allocator));
        }

        [Fact]
        public void SegmentIndex_RefusesDuplicatesAndSelectedUnmarkedEntries()
        {
            var index = new SegmentIndex();
            index.AddEntry("a", "", true, true, "x");
            // A second entry named a throws, whatever its other arguments are.
            Assert.Throws<Exception>(() => index.AddEntry("a", "", false, false, "y"));
            Assert.True(index.AddSegment("a", "s1", 0x10, 0x20, 0, true));
            Assert.True(index.AddSegment("a", "s2", 0x100, 0x20, 0, false));
            // AddSegment reports a repeated segment name, or an entry that does not exist yet, by
            // returning false instead of throwing.
            Assert.False(index.AddSegment("a", "s1", 0, 1, 0, true));
            Assert.False(index.AddSegment("b", "s1", 0, 1, 0, true));
            index.AddEntry("b", "", true, false, "y");
            index.BuildRangeLists("d/f.bin", out RangeAllocator allocator, out var entries);
            // The listed entry's path replaces f.bin's extension with the entry's x, while the
            // stored entry's TargetPath stays null.
            Assert.Equal("d/f.x", entries.Single().TargetPath);
            Assert.Equal("10+20@10", Ranges(allocator));    // only compressed segments
            Assert.Null(index.GetEntries()["a"].TargetPath);
            index.AddEntry("c", "", false, true, "z");
            // Entry c is added with the flags false, true, the combination the test name calls
            // selected but unmarked, and building the lists then throws.
            Assert.Throws<Exception>(() => index.BuildRangeLists("f", out allocator, out entries));
        }

        [Fact]
        public void TableCatalog_RefusesUnknownNamesAndSelectedUnmarked()
        {
            var catalog = new TableCatalog();
            Assert.Throws<Exception>(() => catalog.AddColumn("t", "a", "", false, false, "x"));
            catalog.AddTable("t");
            Assert.Throws<Exception>(() => catalog.AddTable("t"));
            catalog.AddColumn("t", "a", "", false, false, "x");
            catalog.AddColumn("t", "b", "v", false, false, "y");
            catalog.ReserveRange("t", "a", "s", 16, 4, 0, true);
            catalog.ReserveRange("t", "a", "s2", 32, 8, 0, false);
            Assert.Throws<Exception>(() => catalog.ReserveRange("t", "a", "s", 0, 1, 0, true));
            Assert.Throws<Exception>(() => catalog.ReserveRange("t", "zz", "s", 0, 1, 0, true));
            // a's two ranges, 16 with length 4 and 32 with length 8, span 16 to 40, giving start
            // 16 and length 24.
            catalog.GetUsedBounds("a", out uint start, out uint length);
            Assert.Equal(new[] { 16u, 24u }, new[] { start, length });
            // b has no reserved range, so asking for its span throws.
            Assert.Throws<Exception>(() => catalog.GetUsedSpan("b"));
            Assert.Throws<Exception>(() => catalog.SetColumnFlags("zz", true, true));
            // The flags false, true are refused both for one column and for all columns.
            Assert.Throws<Exception>(() => catalog.SetColumnFlags("a", false, true));
            Assert.Throws<Exception>(() => catalog.SetAllColumnFlags(false, true));
            Assert.Throws<Exception>(() => catalog.SetSegmentSize("a", "zz", 1));
            Assert.Throws<Exception>(() => catalog.SetSegmentFlag("zz", "s", true));

            catalog.SetColumnFlags("a", true, true);
            bool hasValues = false;
            uint[] selected = null;
            Assert.Equal(new[] { "a", "" }, catalog.GetFlaggedColumnNames(ref hasValues, ref selected));
            Assert.True(hasValues);    // b's value counts although b is unmarked
            Assert.Equal(new[] { 0u }, selected);
            Assert.Throws<Exception>(() => catalog.FlagColumnsByName(new[] { "b" }));

            // An unknown table name yields empty lists rather than an exception.
            catalog.GetRangeLists("none", "f", out RangeAllocator allocator, out var entries);
            Assert.Empty(allocator.ranges);
            Assert.Empty(entries);
            catalog.SetSegmentFlag("a", "s2", true);
            catalog.FlagColumnsByName(new[] { "a" });
            catalog.GetRangeLists("t", "f.bin", out allocator, out entries);
            // Once s2 is flagged and column a is marked, both ranges come back, 0x10 with length 4
            // and 0x20 with length 8, each with an offset equal to its start.
            Assert.Equal("10+4@10 20+8@20", Ranges(allocator));
            Assert.Equal("f.x", entries.Single().TargetPath);
        }

        [Fact]
        public void Crc16AndCrc32_GiveTheKnownCheckValues()
        {
            byte[] check = Encoding.ASCII.GetBytes("123456789");
            // 0xCBF43926 is the standard CRC-32 check value for "123456789".
            Assert.Equal(0xCBF43926u, ExchangeStorageWriter.ComputeCrc32(check, 0, 9));
            // Offset 5 plus count 5 runs one byte past the nine-byte input, so the call throws.
            Assert.Throws<Exception>(() => ExchangeStorageWriter.ComputeCrc32(check, 5, 5));
            // CRC-16/X-25: reflected 0x8408, initial 0xFFFF, final XOR 0xFFFF.
            Assert.Equal((ushort)0x906E, (ushort)TestSupport.Call(typeof(CarEcuProtocol.CarEcuProtocolHelper), "ComputeCrc", (ushort)0xFFFF, check, 9, (ushort)0xFFFF));
        }
    }
}
