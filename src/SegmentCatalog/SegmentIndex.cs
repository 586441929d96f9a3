/*
 * Holds a catalog of named source entries, each with its own named segments, and turns the
 * selected entries into range data. AddEntry and AddSegment fill the catalog. BuildRangeLists then
 * walks each selected entry, fills in its source and target paths, feeds its compressed segments
 * into a RangeAllocator, and returns copies of those entries. Because SourceEntry is a struct, the
 * path updates appear only in the returned list, not in the dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using RangeAllocation;
namespace SegmentCatalog
{
	internal class SegmentIndex
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public Dictionary<string, SegmentIndex.SourceEntry> GetEntries()
		{
			return this.entries;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		private void SetEntries(Dictionary<string, SegmentIndex.SourceEntry> value)
		{
			this.entries = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public uint GetVersion()
		{
			return this.version;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		private void SetVersion(uint value)
		{
			this.version = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		public uint GetRevision()
		{
			return this.revision;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[SpecialName]
		private void SetRevision(uint value)
		{
			this.revision = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SegmentIndex()
		{
			this.SetEntries(new Dictionary<string, SegmentIndex.SourceEntry>());
		}

		/// <summary>
		/// A duplicate name throws. The new entry starts with an empty segment dictionary and null
		/// paths, which stay null until BuildRangeLists runs.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddEntry(string name, string value, bool isMarked, bool isSelected, string suffix)
		{
			if (this.GetEntries().ContainsKey(name))
			{
				throw new Exception();
			}
			SegmentIndex.SourceEntry entry = default(SegmentIndex.SourceEntry);
			entry.EntryName = name;
			entry.EntryValue = value;
			entry.IsMarked = isMarked;
			entry.IsSelected = isSelected;
			entry.segments = new Dictionary<string, SegmentIndex.SegmentInfo>();
			entry.SourcePath = null;
			entry.TargetPath = null;
			entry.Suffix = suffix;
			this.GetEntries().Add(name, entry);
		}

		/// <summary>
		/// Returns false rather than throwing when the entry is missing or the segment name is
		/// taken. The indexer returns a copy of the struct, but its segment dictionary is shared by
		/// reference, so adding through the copy still changes the stored entry.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool AddSegment(string entryName, string segmentName, uint offset, uint length, uint end, bool isCompressed)
		{
			if (!this.GetEntries().ContainsKey(entryName))
			{
				return false;
			}
			if (this.GetEntries()[entryName].segments.ContainsKey(segmentName))
			{
				return false;
			}
			SegmentIndex.SegmentInfo segment = default(SegmentIndex.SegmentInfo);
			segment.SegmentOffset = offset;
			segment.SegmentLength = length;
			// end is stored as given and is not checked against offset plus length.
			segment.SegmentEnd = end;
			segment.IsCompressed = isCompressed;
			this.GetEntries()[entryName].segments.Add(segmentName, segment);
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void BuildRangeLists(string sourcePath, out RangeAllocator allocator, out List<SegmentIndex.SourceEntry> selected)
		{
			allocator = new RangeAllocator();
			selected = new List<SegmentIndex.SourceEntry>();
			// The order follows the dictionary's values. An entry that is selected but not marked
			// throws, and earlier entries may by then already be in allocator and selected.
			SegmentIndex.SourceEntry[] allEntries = this.GetEntries().Values.ToArray<SegmentIndex.SourceEntry>();
			for (int i = 0; i < allEntries.Length; i++)
			{
				if (!allEntries[i].IsSelected)
				{
					continue;
				}
				if (!allEntries[i].IsMarked)
				{
					throw new Exception();
				}
				SegmentIndex.SourceEntry entry = allEntries[i];
				entry.SourcePath = sourcePath;
				// For example, "data/a.bin" with suffix ".out" gives "data/a.out", and a null
				// suffix removes the extension.
				entry.TargetPath = (string)ReplaceExtension(sourcePath, entry.Suffix);
				SegmentIndex.SegmentInfo[] segments = entry.segments.Values.ToArray<SegmentIndex.SegmentInfo>();
				for (int j = 0; j < segments.Length; j++)
				{
					SegmentIndex.SegmentInfo segment = segments[j];
					if (segment.IsCompressed)
					{
						// The offset is passed as both start and offset, so start minus offset is
						// zero for every range in this fresh allocator. Overlapping segments
						// therefore merge in InsertRange and never trigger its mismatch exception.
						AddRangeToAllocator(allocator, segment.SegmentOffset, segment.SegmentLength, segment.SegmentOffset);
					}
				}
				selected.Add(entry);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReplaceExtension(object path, object extension)
		{
			return Path.ChangeExtension((string)path, (string)extension);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddRangeToAllocator(object allocator, uint start, uint length, uint offset)
		{
			((RangeAllocator)allocator).InsertRange(start, length, offset);
		}

		private Dictionary<string, SegmentIndex.SourceEntry> entries;

		private uint version;

		private uint revision;

		public struct SourceEntry
		{
			public string EntryName;

			public string EntryValue;

			public bool IsMarked;

			public bool IsSelected;

			public Dictionary<string, SegmentInfo> segments;

			public string SourcePath;

			public string TargetPath;

			public string Suffix;
		}

		public struct SegmentInfo
		{
			public bool IsCompressed;

			public uint SegmentOffset;

			public uint SegmentLength;

			public uint SegmentEnd;
		}
	}
}
