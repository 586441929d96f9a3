/*
 * Builds exchange scripts that read or write parts of an ECU memory image, using a catalog with
 * three reserved address ranges. The constructor registers one table with three columns and
 * reserves a contiguous range for each. GenerateReadSequence and GenerateWriteSequence set column
 * flags and segment sizes, show a checklist where the user picks columns, and flag the picked
 * names. They then hand off to ReadRanges or WriteRanges, which take the range and source lists
 * from the catalog and append one new exchange storage to the caller's list. Script text is stored
 * into it step by step, and the first store that fails stops the sequence with false. The
 * tableCatalog is shared state that each generate call reconfigures before reading from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CarExchangeStorageLib;
using Catalog.Tables;
using ExchangeScripting;
using RallaRix.Properties;
using RangeAllocation;
using ScriptAPILib;
using SegmentCatalog;
using StringResources;

namespace RallaRix
{
    class M86EcuHelper : ECUHelper
    {
        private ExchangeScriptWriter scriptWriter;
        private TableCatalog tableCatalog;
        /// <summary>
        /// Sizes and start addresses used for the reservations and for matching the length of the
        /// file being written; all are fixed in the constructor.
        /// </summary>
        private uint fullImageSize;
        private uint segmentStart;
        private uint areaStart;
        private uint areaEnd;
        private uint areaSize;
        private uint segmentEnd;
        private uint reducedImageSize;

        /// <summary>
        /// Memory map: lookup 64 is the full image from segmentStart, lookup 116 the reduced
        /// image from segmentEnd, and lookup 4708 the area.
        /// </summary>
        public M86EcuHelper(ECUType ecuType) : base(ecuType)
        {
            this.scriptWriter = new ExchangeScriptWriter();
            this.tableCatalog = new TableCatalog();
            // 0x80000 is 524288 bytes, so the full image reserved from address 0 spans 0x0 to
            // 0x7FFFF, and the area that begins at areaStart 0x80000 follows directly after it.
            this.fullImageSize = 0x80000u;
            this.segmentStart = 0x0u;
            this.segmentEnd = 0x10000u;
            this.reducedImageSize = 0x10000u;
            this.areaStart = 0x80000u;
            this.areaSize = 0x8000u;
            string table = StringLookup.Get(64);
            this.tableCatalog.AddTable(table);
            this.tableCatalog.AddColumn(table, StringLookup.Get(64), "", false, false, StringLookup.Get(64));
            this.tableCatalog.AddColumn(table, StringLookup.Get(116), "", false, false, StringLookup.Get(116));
            this.tableCatalog.AddColumn(table, StringLookup.Get(4708), "", false, false, StringLookup.Get(4708));
            this.tableCatalog.ReserveContiguousRange(table, StringLookup.Get(64), StringLookup.Get(104), this.segmentStart, this.fullImageSize, 0u);
            // This reserves 0x10000 to 0x1FFFF, which lies inside the full-image span reserved on
            // the previous line.
            this.tableCatalog.ReserveContiguousRange(table, StringLookup.Get(116), StringLookup.Get(104), this.segmentEnd, this.reducedImageSize, 0u);
            // With areaSize 0x8000 the area spans 0x80000 to 0x87FFF.
            this.tableCatalog.ReserveContiguousRange(table, StringLookup.Get(4708), StringLookup.Get(104), this.areaStart, this.areaSize, 0u);
        }

        public override ECUHelper.ECUFunctions[] ecuFunctions
        {
            get
            {
                // Returns a two-element array each time: Write and the enum's default value.
                return new ECUHelper.ECUFunctions[] { ECUHelper.ECUFunctions.Write, default(ECUHelper.ECUFunctions) };
            }
        }

        public override string GetProtocolData()
        {
            // Protocol data comes from an embedded project resource rather than from the catalog.
            return Properties.Resources.CA81_Audi_Freescale_NEW;
        }

        public override bool GenerateReadSequence(ref List<IExchangeStorage> storage, object fileName)
        {
            // A null list fails before the catalog is touched.
            if (storage == null)
            {
                return false;
            }
            // This resets the reduced column's segment size to 0. A previous full-size write sets
            // it to 0x10000, and that value would otherwise carry over into this read.
            this.tableCatalog.SetSegmentSize(StringLookup.Get(116), StringLookup.Get(104), 0u);
            this.tableCatalog.SetAllColumnFlags(true, true);
            // Every column gets both flags set first; then only the area column has its second
            // flag cleared.
            this.tableCatalog.SetColumnFlags(StringLookup.Get(4708), true, false);
            bool splitColumns = false;
            uint[] checkedIndexes = null;
            string[] columns = this.tableCatalog.GetFlaggedColumnNames(ref splitColumns, ref checkedIndexes);
            // Either one column at width 100 or, when the catalog reports split columns, two at 70
            // and 30. Both layouts total 100.
            uint[] widths = new uint[] { 100u };
            if (splitColumns)
            {
                widths = new uint[] { 70u, 30u };
            }
            ScriptAPILib.CoScriptUtilities coScriptUtilities = new ScriptAPILib.CoScriptUtilities();
            string text = (string)coScriptUtilities.ShowCheckList(StringLookup.Get(222), StringLookup.Get(268), widths, columns, checkedIndexes, true, StringLookup.Get(348));
            // A null or empty selection counts as success and adds nothing to storage.
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }
            // The checklist returns the chosen names joined by '|'; for example, "A|B" flags two
            // columns.
            this.tableCatalog.FlagColumnsByName(text.Split(new char[] { '|' }));
            // Reads are emitted in blocks of 4096 bytes.
            return this.ReadRanges(ref storage, this.tableCatalog, (string)fileName, StringLookup.Get(64), 4096u);
        }

        /// <summary>
        /// Stores, in order: an opening line, then a table header and one read line per block for
        /// every range, then one script per source built from its segment list, and finally a
        /// closing line.
        /// </summary>
        private bool ReadRanges(ref List<IExchangeStorage> storage, TableCatalog catalog, string fileName, string tableName, uint blockSize)
        {
            RangeAllocator allocator = null;
            List<SegmentIndex.SourceEntry> sources = null;
            catalog.GetRangeLists(tableName, fileName, out allocator, out sources);
            // When the catalog yields neither ranges nor sources, the method returns true and
            // storage is left untouched.
            if (allocator.ranges.Count <= 0 && sources.Count <= 0)
            {
                return true;
            }
            IExchangeStorage exchange = new CoExchangeStorageClass();
            // The storage is added to the caller's list before anything is stored, so after a
            // false return the list already holds this partly written entry.
            storage.Add(exchange);
            if (!this.scriptWriter.StoreScriptExchange(exchange, StringLookup.Get(354)))
            {
                return false;
            }
            if (allocator.ranges.Count > 0)
            {
                if (!this.scriptWriter.StoreScriptExchange(exchange, StringLookup.Get(414) + tableName + StringLookup.Get(450)))
                {
                    return false;
                }
                foreach (RangeAllocator.RangeEntry range in allocator.ranges)
                {
                    uint offset = 0u;
                    while (offset < range.Length)
                    {
                        uint address = range.Start + offset;
                        // The last chunk is the remainder. For example, Length 0x2800 with
                        // blockSize 0x1000 gives reads of 0x1000 at offsets 0 and 0x1000, then
                        // 0x800 at 0x2000. A zero-length range produces no lines.
                        uint chunk = (range.Length - offset >= blockSize) ? blockSize : range.Length - offset;
                        if (!this.scriptWriter.StoreScriptExchange(exchange, string.Format(StringLookup.Get(476) + tableName + StringLookup.Get(508), address, chunk)))
                        {
                            return false;
                        }
                        offset += chunk;
                    }
                }
            }
            if (sources.Count > 0)
            {
                foreach (SegmentIndex.SourceEntry source in sources)
                {
                    string script = StringLookup.Get(598);
                    // Segments are numbered from 0 in the order the segments dictionary enumerates
                    // its values; each formatted line takes the index, offset, length and end.
                    int index = 0;
                    foreach (SegmentIndex.SegmentInfo segment in source.segments.Values)
                    {
                        script += string.Format(StringLookup.Get(4852), new object[] { index, segment.SegmentOffset, segment.SegmentLength, segment.SegmentEnd });
                        index++;
                    }
                    // Every occurrence of one lookup string in the target path is replaced with
                    // another before the path is appended to the table line.
                    if (!this.scriptWriter.StoreScriptExchange(exchange, script + string.Format(StringLookup.Get(414) + tableName + StringLookup.Get(1182)) + source.TargetPath.Replace(StringLookup.Get(1512), StringLookup.Get(1518)) + StringLookup.Get(1526)))
                    {
                        return false;
                    }
                }
            }
            // The closing line is stored last, and whether that store succeeds becomes the
            // method's result.
            return this.scriptWriter.StoreScriptExchange(exchange, StringLookup.Get(1580));
        }

        public override bool GenerateWriteSequence(ref List<IExchangeStorage> storage, byte[] image, object fileName)
        {
            // As in the read path, a null list fails at once.
            if (storage == null)
            {
                return false;
            }
            // This reads the length of the file on disk, not of image. The two must match for
            // the size check to mean anything.
            long fileLength = new FileInfo((string)fileName).Length;
            // Clearing every flag first means only the columns chosen below for the matching size
            // stay flagged.
            this.tableCatalog.SetAllColumnFlags(false, false);
            // A 524288-byte file flags the full column fully and the reduced column partly, and
            // sets the reduced segment size to 0x10000 - 0 = 0x10000. A 65536-byte file flags only
            // the reduced column, with segment size 0. Any other length fails.
            if (fileLength == this.fullImageSize)
            {
                this.tableCatalog.SetColumnFlags(StringLookup.Get(64), true, true);
                this.tableCatalog.SetColumnFlags(StringLookup.Get(116), true, false);
                this.tableCatalog.SetSegmentSize(StringLookup.Get(116), StringLookup.Get(104), this.segmentEnd - this.segmentStart);
            }
            else if (fileLength == this.reducedImageSize)
            {
                this.tableCatalog.SetColumnFlags(StringLookup.Get(116), true, true);
                this.tableCatalog.SetSegmentSize(StringLookup.Get(116), StringLookup.Get(104), 0u);
            }
            else
            {
                MessageBox.Show(string.Format(StringLookup.Get(19046), this.fullImageSize, this.reducedImageSize, this.fullImageSize));
                return false;
            }
            bool splitColumns = false;
            uint[] checkedIndexes = null;
            string[] columns = this.tableCatalog.GetFlaggedColumnNames(ref splitColumns, ref checkedIndexes);
            uint[] widths = new uint[] { 100u };
            if (splitColumns)
            {
                widths = new uint[] { 70u, 30u };
            }
            ScriptAPILib.CoScriptUtilities coScriptUtilities = new ScriptAPILib.CoScriptUtilities();
            string text = (string)coScriptUtilities.ShowCheckList(StringLookup.Get(1832), StringLookup.Get(1878), widths, columns, checkedIndexes, true, StringLookup.Get(348));
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }
            this.tableCatalog.FlagColumnsByName(text.Split(new char[] { '|' }));
            // Writes are emitted in 32768-byte blocks, and the read-back that follows uses
            // 4096-byte blocks.
            return this.WriteRanges(ref storage, this.tableCatalog, (string)fileName, StringLookup.Get(64), 32768u, 4096u);
        }

        /// <summary>
        /// Stores an opening line, then per-segment lines for every source under a table header,
        /// then a fixed middle line. For each range, write lines come first, followed by read lines
        /// over the same span, and a closing line ends the script.
        /// </summary>
        private bool WriteRanges(ref List<IExchangeStorage> storage, TableCatalog catalog, string fileName, string tableName, uint writeBlockSize, uint readBlockSize)
        {
            RangeAllocator allocator = null;
            List<SegmentIndex.SourceEntry> sources = null;
            catalog.GetRangeLists(tableName, fileName, out allocator, out sources);
            if (allocator.ranges.Count <= 0 && sources.Count <= 0)
            {
                return true;
            }
            IExchangeStorage exchange = new CoExchangeStorageClass();
            storage.Add(exchange);
            if (!this.scriptWriter.StoreScriptExchange(exchange, StringLookup.Get(354)))
            {
                return false;
            }
            if (sources.Count > 0)
            {
                if (!this.scriptWriter.StoreScriptExchange(exchange, StringLookup.Get(414) + tableName + StringLookup.Get(450)))
                {
                    return false;
                }
                foreach (SegmentIndex.SourceEntry source in sources)
                {
                    foreach (SegmentIndex.SegmentInfo segment in source.segments.Values)
                    {
                        // Each line carries the source path with the same substitution as in
                        // ReadRanges, followed by the segment's end, length and offset.
                        if (!this.scriptWriter.StoreScriptExchange(exchange, string.Format(StringLookup.Get(414) + tableName + StringLookup.Get(1960), new object[] { source.SourcePath.Replace(StringLookup.Get(1512), StringLookup.Get(1518)), segment.SegmentEnd, segment.SegmentLength, segment.SegmentOffset })))
                        {
                            return false;
                        }
                    }
                }
            }
            // This line is stored whether or not any sources were present, so it always separates
            // the source lines from the range lines.
            if (!this.scriptWriter.StoreScriptExchange(exchange, StringLookup.Get(19270)))
            {
                return false;
            }
            if (allocator.ranges.Count > 0)
            {
                foreach (RangeAllocator.RangeEntry range in allocator.ranges)
                {
                    // With a block size of 0 the chunk would always be 0 and the loop would never
                    // advance, so a zero write size skips write lines for the range and only the
                    // read-back below is emitted.
                    if (writeBlockSize > 0u)
                    {
                        uint writeOffset = 0u;
                        while (writeOffset < range.Length)
                        {
                            uint address = range.Start + writeOffset;
                            uint chunk = (range.Length - writeOffset >= writeBlockSize) ? writeBlockSize : range.Length - writeOffset;
                            if (!this.scriptWriter.StoreScriptExchange(exchange, string.Format(StringLookup.Get(2300) + tableName + StringLookup.Get(508), address, chunk)))
                            {
                                return false;
                            }
                            writeOffset += chunk;
                        }
                    }
                    // Each range is read back in full after it is written. For a 0x10000-byte
                    // range with blocks of 32768 and 4096, that gives 2 write lines followed by 16
                    // read lines.
                    uint readOffset = 0u;
                    while (readOffset < range.Length)
                    {
                        uint address = range.Start + readOffset;
                        uint chunk = (range.Length - readOffset >= readBlockSize) ? readBlockSize : range.Length - readOffset;
                        if (!this.scriptWriter.StoreScriptExchange(exchange, string.Format(StringLookup.Get(2334) + tableName + StringLookup.Get(508), address, chunk)))
                        {
                            return false;
                        }
                        readOffset += chunk;
                    }
                }
            }
            return this.scriptWriter.StoreScriptExchange(exchange, StringLookup.Get(1580));
        }
    }
}
