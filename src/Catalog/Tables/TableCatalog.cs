/*
 * Keeps a catalog of named tables, each backed by a SegmentIndex that maps column names to entries
 * carrying a value, marked and selected flags and named segments. A table must be added before any
 * column or segment is added to it. Queries and flag updates that take only a column name search
 * every table, so a column name present in several tables is read or changed in all of them.
 * Misuse and failed lookups throw a plain Exception.
 */
namespace Catalog.Tables
{
    using RangeAllocation;
    using SegmentCatalog;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class TableCatalog
    {
        #region Fields

        /// <summary>
        /// Table name to its segment index; names are matched exactly, with no case folding.
        /// </summary>
        private Dictionary<string, SegmentIndex> tables;

        #endregion Fields

        #region Constructors

        public TableCatalog()
        {
            tables = new Dictionary<string, SegmentIndex>();
        }

        #endregion Constructors

        #region Methods

        public void AddTable(string tableName)
        {
            // A duplicate name throws instead of replacing the existing index and losing its
            // columns.
            if (tables.Keys.Contains(tableName)) throw new Exception();

            this.tables[tableName] = new SegmentIndex();
        }

        public bool ContainsTable(string tableName)
        {
            return tables.ContainsKey(tableName);
        }

        public void AddColumn(string tableName, string columnName, string columnValue, bool marked, bool selected, string suffix)
        {
            if (!tables.Keys.Contains(tableName)) throw new Exception();

            tables[tableName].AddEntry(columnName, columnValue, marked, selected, suffix);
        }

        public void ReserveRange(string tableName, string columnName, string segmentName, uint offset, uint length, uint end, bool compressed)
        {
            if (!tables.Keys.Contains(tableName)) throw new Exception();

            // AddSegment reports failure by returning false, which is turned into an exception
            // here.
            if (!tables[tableName].AddSegment(columnName, segmentName, offset, length, end, compressed)) throw new Exception();
        }

        public void ReserveContiguousRange(string tableName, string columnName, string segmentName, uint offset, uint length, uint end)
        {
            if (!tables.Keys.Contains(tableName)) throw new Exception();

            // Same as ReserveRange, but the compressed argument is always passed as true.
            if (!tables[tableName].AddSegment(columnName, segmentName, offset, length, end, true)) throw new Exception();
        }

        /// <summary>
        /// Finds the lowest and highest byte covered by any non-empty segment of the column in any
        /// table, treating each segment as inclusive from SegmentOffset to SegmentOffset +
        /// SegmentLength - 1. For example, segments at 10 (length 5) and 20 (length 3) cover 10..14
        /// and 20..22, giving start 10 and length 13; the gap counts as used.
        /// </summary>
        public void GetUsedBounds(string columnName, out uint start, out uint length)
        {
            uint lowest = uint.MaxValue, highest = 0U;

            foreach (var table in tables.Values)
            {
                if (table.GetEntries().ContainsKey(columnName))
                {
                    var entry = table.GetEntries()[columnName];
                    foreach (var segment in entry.segments.Values)
                    {
                        // Zero-length segments are skipped, since offset + 0 - 1 would not be a
                        // last byte.
                        if (0U < segment.SegmentLength)
                        {
                            if (segment.SegmentOffset < lowest) lowest = segment.SegmentOffset;
                            if (segment.SegmentOffset + segment.SegmentLength - 1U > highest) highest = segment.SegmentOffset + segment.SegmentLength - 1U;
                        }
                    }
                }
            }

            // With no non-empty segment, lowest stays uint.MaxValue and highest stays 0, so this
            // throws.
            if (highest < lowest) throw new Exception();

            start = lowest;
            length = highest - lowest + 1U;
        }

        public uint GetUsedSpan(string columnName)
        {
            GetUsedBounds(columnName, out uint start, out uint length);
            return length;
        }

        /// <summary>
        /// Returns a flat array of name/value pairs for marked entries, with a null or empty value
        /// given as "". Each index in selectedIndexes counts marked entries, not array slots, so
        /// the name sits at twice the index. For example, marked A (selected), B, C (selected) give
        /// [A, a, B, b, C, c] and indexes 0 and 2.
        /// </summary>
        public string[] GetFlaggedColumnNames(ref bool hasValues, ref uint[] selectedIndexes)
        {
            // First pass: hasValues is true if any entry in any table has a non-empty value,
            // whether marked or not.
            bool anyValue = false;

            foreach (var table in this.tables.Values)
            {
                foreach (var entry in table.GetEntries().Values.ToArray())
                {
                    if (!string.IsNullOrEmpty(entry.EntryValue))
                    {
                        anyValue = true;
                        break;
                    }
                }

                if (anyValue) break;
            }

            var names = new List<string>();
            var indexes = new List<uint>();

            uint index = 0U;
            foreach (var table in this.tables.Values)
            {
                foreach (var entry in table.GetEntries().Values.ToArray())
                {
                    if (false == entry.IsMarked) continue;

                    names.Add(entry.EntryName);

                    if (string.IsNullOrEmpty(entry.EntryValue)) names.Add("");
                    else names.Add(entry.EntryValue);

                    if (entry.IsSelected) indexes.Add(index);
                    index++;
                }
            }

            selectedIndexes = indexes.ToArray();
            hasValues = anyValue;

            return names.ToArray();
        }

        /// <summary>
        /// Selected without marked is rejected here and in SetColumnFlags.
        /// </summary>
        public void SetAllColumnFlags(bool marked, bool selected)
        {
            if (selected && !marked) throw new Exception();

            foreach (var table in this.tables.Values)
            {
                foreach (var key in table.GetEntries().Keys.ToArray())
                {
                    var entry = table.GetEntries()[key];
                    entry.IsMarked = marked;
                    entry.IsSelected = selected;
                    // The edited entry is stored back under its key; if the entry is a value type,
                    // changes to the local alone would be lost.
                    table.GetEntries()[key] = entry;
                }
            }
        }

        public void SetColumnFlags(string columnName, bool marked, bool selected)
        {
            if (selected && !marked) throw new Exception();

            var found = false;

            foreach (var table in this.tables.Values)
            {
                if (table.GetEntries().ContainsKey(columnName))
                {
                    var entry = table.GetEntries()[columnName];
                    entry.IsMarked = marked;
                    entry.IsSelected = selected;
                    table.GetEntries()[columnName] = entry;

                    found = true;
                }
            }

            // Throws only when no table has the column; every table that has it is updated.
            if (!found) throw new Exception();
        }

        public void SetSegmentSize(string columnName, string segmentName, uint size)
        {
            var found = false;
            foreach (var table in this.tables.Values)
            {
                if (table.GetEntries().ContainsKey(columnName))
                {
                    var entry = table.GetEntries()[columnName];

                    if (entry.segments.ContainsKey(segmentName))
                    {
                        var segment = entry.segments[segmentName];
                        // The size argument is stored in SegmentEnd; offset and length are left
                        // unchanged.
                        segment.SegmentEnd = size;
                        entry.segments[segmentName] = segment;

                        found = true;
                    }
                }
            }

            if (!found) throw new Exception();
        }

        public void SetSegmentFlag(string columnName, string segmentName, bool compressed)
        {
            var found = false;
            foreach (var table in this.tables.Values)
            {
                if (table.GetEntries().ContainsKey(columnName))
                {
                    var entry = table.GetEntries()[columnName];

                    if (entry.segments.ContainsKey(segmentName))
                    {
                        var segment = entry.segments[segmentName];
                        segment.IsCompressed = compressed;
                        entry.segments[segmentName] = segment;

                        found = true;
                    }
                }
            }

            if (!found) throw new Exception();
        }

        /// <summary>
        /// Selects exactly the listed columns and clears selection on all others; names found in no
        /// table are ignored. A listed column that is not marked throws, after entries visited
        /// before it have already been changed.
        /// </summary>
        public void FlagColumnsByName(string[] columnNames)
        {
            foreach (var table in this.tables.Values)
            {
                for (var i = 0; i < table.GetEntries().Count; ++i)
                {
                    var key = table.GetEntries().Keys.ToArray()[i];
                    var entry = table.GetEntries()[key];
                    var listed = columnNames.Contains(key);

                    if (listed && !entry.IsMarked) throw new Exception();

                    entry.IsSelected = listed;

                    table.GetEntries()[key] = entry;
                }
            }
        }

        public void GetRangeLists(string tableName, string sourcePath, out RangeAllocator allocator, out List<SegmentIndex.SourceEntry> entries)
        {
            allocator = new RangeAllocator();
            entries = new List<SegmentIndex.SourceEntry>();
            
            // An unknown table gives an empty allocator and list instead of throwing.
            if (!this.tables.Keys.Contains(tableName)) return;

            this.tables[tableName].BuildRangeLists(sourcePath, out allocator, out entries);
        }

        #endregion Methods
    }
}
