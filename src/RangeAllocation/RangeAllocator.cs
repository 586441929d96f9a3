using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
namespace RangeAllocation
{
    /// <summary>
    /// Holds a merged set of address ranges, each carrying the offset its start maps to.
    /// </summary>
    internal class RangeAllocator
    {
        public struct RangeEntry
        {
            public uint Start;
            public uint Length;
            public uint Offset;
        }

        public List<RangeEntry> ranges;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RangeAllocator()
        {
            this.ranges = new List<RangeAllocator.RangeEntry>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ApplyRanges(RangeAllocator other)
        {
            foreach (RangeAllocator.RangeEntry entry in other.ranges)
            {
                this.InsertRange(entry.Start, entry.Length, entry.Offset);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InsertRange(uint start, uint length, uint offset)
        {
            // A zero-length range covers no address and adds nothing.
            if (length == 0u)
            {
                return;
            }
            // Inclusive end. A range reaching the top of the address space wraps around.
            uint end = start + length - 1u;
            bool covered = false;
            for (int i = 0; i < GetRangeCount(this.ranges); i++)
            {
                RangeAllocator.RangeEntry entry = this.ranges[i];
                uint entryStart = entry.Start;
                uint entryEnd = entry.Start + entry.Length - 1u;
                uint entryOffset = entry.Offset;
                // Any range overlapping an existing one must keep the same start-minus-offset
                // difference. For example, a new range at 0x100 with offset 0x10 and an overlapping
                // existing one at 0x180 with offset 0x90 both give 0xF0, so they agree; the new
                // range with offset 0x20 would give 0xE0 and throw.
                if (entryStart <= end && entryEnd >= start && (long)start - (long)offset != (long)entryStart - (long)entryOffset)
                {
                    throw new Exception();
                }
                // A range already fully inside an existing entry adds nothing, so the list is left
                // unchanged.
                if (entryStart <= start && entryEnd >= end)
                {
                    covered = true;
                    break;
                }
            }
            if (covered)
            {
                return;
            }
            uint mergedStart = start;
            uint mergedEnd = end;
            uint mergedOffset = offset;
            for (int j = 0; j < GetRangeCount(this.ranges); j++)
            {
                uint entryStart = this.ranges[j].Start;
                uint entryEnd = this.ranges[j].Start + this.ranges[j].Length - 1u;
                uint entryOffset = this.ranges[j].Offset;
                // Ranges that only touch end to start are not merged; they must actually share an
                // address.
                if (entryStart > mergedEnd || entryEnd < mergedStart)
                {
                    continue;
                }
                if (entryStart < mergedStart)
                {
                    mergedStart = entryStart;
                    // The merged entry takes the offset of whichever range starts lowest, which is
                    // consistent only because the check above ensured every overlapping range
                    // shares one difference.
                    mergedOffset = entryOffset;
                }
                if (entryEnd > mergedEnd)
                {
                    mergedEnd = entryEnd;
                }
                RemoveRangeAt(this.ranges, j);
                // Restarts the scan after each removal, because a widened merge can now overlap
                // entries that were skipped earlier.
                j = -1;
            }
            RangeAllocator.RangeEntry merged = default(RangeAllocator.RangeEntry);
            merged.Start = mergedStart;
            merged.Length = mergedEnd - mergedStart + 1u;
            merged.Offset = mergedOffset;
            this.ranges.Add(merged);
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetRangeCount(object list)
		{
			return ((List<RangeAllocator.RangeEntry>)list).Count;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RemoveRangeAt(object list, int index)
		{
			((List<RangeAllocator.RangeEntry>)list).RemoveAt(index);
		}
	}
}
