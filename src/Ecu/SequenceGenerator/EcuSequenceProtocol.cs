/*
 * Builds exchange scripts that read or write an ECU's flash for a fixed set of ECU types. The
 * constructor fills a TableCatalog with one table, three columns and their reserved ranges.
 * GenerateReadSequence and GenerateWriteSequence then set segment and column flags on that shared
 * catalog, let the user pick columns in a checklist, and hand the catalog to BuildReadSequence or
 * BuildWriteSequence. Those builders ask the catalog for address ranges and file-backed sources,
 * and store one script command per block in a new IExchangeStorage that is added to the caller's
 * list. The catalog is a field, so flags set by one call persist into the next; each Generate
 * method therefore sets the flags it depends on first.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CarExchangeStorageLib;
using Catalog.Tables;
using ExchangeScripting;
using RallaRix;
using RallaRix.Properties;
using RangeAllocation;
using ScriptAPILib;
using SegmentCatalog;
using StringResources;

namespace Ecu.SequenceGenerator
{
	/// <summary>
	/// ECU helper whose scripts are block-split: reads use 4096-byte blocks, and writes erase in
	/// 32768-byte blocks and then write in 4096-byte blocks.
	/// </summary>
	internal class EcuSequenceProtocol : ECUHelper
	{
		/// <summary>
		/// Memory map: regionStart, regionEnd and lookups 64 and 4708. Only the M74_5 variants
		/// accept a file of calibrationSize with a trailer.
		/// </summary>
		public EcuSequenceProtocol(ECUType ecuType) : base(ecuType)
		{
			this.scriptWriter = new ExchangeScriptWriter();
			TableCatalog catalog = new TableCatalog();
			this.tableCatalog = catalog;
			// These sizes are the ones GenerateWriteSequence compares against the file length.
			// They are flash 0x80000 (524288), calibration 0x10000 (65536) and a region of 0x10000
			// between regionStart and regionEnd.
			this.flashSize = 0x80000u;
			this.regionStart = 0x0u;
			this.regionEnd = 0x10000u;
			this.calibrationSize = 0x10000u;
			// For every other type trailerSize stays zero, and the trailer check in
			// GenerateWriteSequence is skipped anyway.
			switch (ecuType)
			{
			case ECUType.M74_5:
			case ECUType.M74_5_CAN:
			case ECUType.M74_5_Repair:
				this.trailerSize = 0x100u;
				break;
			}
			string table = StringLookup.GetString(64);
			catalog.AddTable(table);
			catalog.AddColumn(table, StringLookup.GetString(64), "", false, false, StringLookup.GetString(64));
			catalog.AddColumn(table, StringLookup.GetString(116), "", false, false, StringLookup.GetString(116));
			catalog.AddColumn(table, StringLookup.GetString(4708), "", false, false, StringLookup.GetString(4708));
			// The three reservations get the numeric pairs 0x20000/0x60000,
			// regionEnd/calibrationSize (0x10000/0x10000) and regionStart/0x10000 (0x0/0x10000).
			catalog.ReserveContiguousRange(table, StringLookup.GetString(64), StringLookup.GetString(5498), 0x20000u, 0x60000u, 0u);
			catalog.ReserveContiguousRange(table, StringLookup.GetString(116), StringLookup.GetString(104), this.regionEnd, this.calibrationSize, 0u);
			catalog.ReserveContiguousRange(table, StringLookup.GetString(4708), StringLookup.GetString(5498), this.regionStart, 0x10000u, 0u);
		}

		public override ECUFunctions[] ecuFunctions
		{
			get
			{
				// Element 0 keeps the enum's zero value and element 1 is Write, so callers always
				// see exactly two entries.
				ECUFunctions[] functions = new ECUFunctions[2];
				functions[1] = ECUFunctions.Write;
				return functions;
			}
		}

		public override string GetProtocolData()
		{
			// Several types share resources: each repair type gets RepairProtocol, M75 and Mikas12
			// reuse the M74_5 protocol, and M86_Protect reuses the CAN one. Any type not listed
			// returns null.
			switch (base.ecuType)
			{
			case ECUType.M74_5:
				return Resources.M74_5Protocol();
			case ECUType.M74_5_CAN:
				return Resources.M74_5CanProtocol();
			case ECUType.M74_5_Repair:
				return Resources.RepairProtocol();
			case ECUType.M75:
				return Resources.M74_5Protocol();
			case ECUType.M75_Repair:
				return Resources.RepairProtocol();
			case ECUType.Mikas12:
				return Resources.M74_5Protocol();
			case ECUType.Mikas12_Repair:
				return Resources.RepairProtocol();
			case ECUType.M86_Protect:
				return Resources.M74_5CanProtocol();
			case ECUType.M86_Protect_Repair:
				return Resources.RepairProtocol();
			}
			return null;
		}

		public override bool GenerateReadSequence(ref List<IExchangeStorage> storageCollection, object fileName)
		{
			if (storageCollection == null)
			{
				return false;
			}
			TableCatalog catalog = this.tableCatalog;
			// A read marks the 5498 segments of columns 64 and 4708 and zeroes the 116/104 segment
			// size. It then enables every column except 4708, which gets (true, false), before
			// offering the names in the checklist.
			catalog.SetSegmentFlag(StringLookup.GetString(64), StringLookup.GetString(5498), true);
			catalog.SetSegmentFlag(StringLookup.GetString(4708), StringLookup.GetString(5498), true);
			catalog.SetSegmentSize(StringLookup.GetString(116), StringLookup.GetString(104), 0u);
			catalog.SetAllColumnFlags(true, true);
			catalog.SetColumnFlags(StringLookup.GetString(4708), true, false);
			bool hasDetails = false;
			uint[] flaggedIndices = null;
			string[] names = catalog.GetFlaggedColumnNames(ref hasDetails, ref flaggedIndices);
			uint[] columnWidths = new uint[1];
			columnWidths[0] = 100u;
			// The checklist gets one 100-wide column, or a 70/30 split when the flagged names
			// carry details.
			if (hasDetails)
			{
				columnWidths = new uint[2];
				columnWidths[0] = 70u;
				columnWidths[1] = 30u;
			}
			CoScriptUtilities coScriptUtilities = new CoScriptUtilitiesClass();
			string text = (string)coScriptUtilities.ShowCheckList(StringLookup.GetString(222), StringLookup.GetString(268), columnWidths, names, flaggedIndices, true, StringLookup.GetString(348));
			// The checklist returns the chosen names joined by '|'. Those names decide which
			// columns are included when GetRangeLists builds the sequence.
			catalog.FlagColumnsByName(text.Split(new char[]
			{
				'|'
			}));
			// Reads use 4096-byte blocks, and the table name is the same string the constructor
			// registered.
			return this.BuildReadSequence(ref storageCollection, catalog, (string)fileName, StringLookup.GetString(64), 4096u);
		}

		private bool BuildReadSequence(ref List<IExchangeStorage> storageCollection, TableCatalog catalog, string fileName, string tableName, uint maxBlockLength)
		{
			RangeAllocator allocator = null;
			List<SegmentIndex.SourceEntry> sources = null;
			catalog.GetRangeLists(tableName, fileName, out allocator, out sources);
			// When the catalog yields no ranges and no sources, nothing is added to
			// storageCollection and the call still counts as success.
			if (allocator.ranges.Count <= 0 && sources.Count <= 0)
			{
				return true;
			}
			ExchangeScriptWriter writer = this.scriptWriter;
			IExchangeStorage exchangeStorage = new CoExchangeStorageClass();
			// The storage joins the caller's list before anything is written into it. On a later
			// failure the list still holds this partly filled storage.
			storageCollection.Add(exchangeStorage);
			if (!writer.StoreScriptExchange(exchangeStorage, StringLookup.GetString(354)))
			{
				return false;
			}
			if (allocator.ranges.Count > 0)
			{
				if (!writer.StoreScriptExchange(exchangeStorage, StringLookup.GetString(414) + tableName + StringLookup.GetString(450)))
				{
					return false;
				}
				foreach (RangeAllocator.RangeEntry range in allocator.ranges)
				{
					uint offset = 0u;
					// This splits a range into maxBlockLength pieces with a shorter last piece.
					// For example, a 0x2800-byte (10240) range at 4096 gives blocks of 4096, 4096
					// and 2048 at offsets 0, 0x1000 and 0x2000. A 0x60000 range gives 96 full
					// blocks.
					while (offset < range.Length)
					{
						uint address = range.Start + offset;
						uint blockLength;
						if (range.Length - offset < maxBlockLength)
						{
							blockLength = range.Length - offset;
						}
						else
						{
							blockLength = maxBlockLength;
						}
						if (!writer.StoreScriptExchange(exchangeStorage, string.Format(StringLookup.GetString(476) + tableName + StringLookup.GetString(508), address, blockLength)))
						{
							return false;
						}
						offset += blockLength;
					}
				}
			}
			if (sources.Count > 0)
			{
				foreach (SegmentIndex.SourceEntry source in sources)
				{
					// Each source becomes a single script command. One formatted line per segment
					// (index, offset, length, end) is appended, and then the table name and the
					// target path with string 1512 replaced by string 1518.
					string script = StringLookup.GetString(598);
					int segmentIndex = 0;
					foreach (SegmentIndex.SegmentInfo segmentInfo in source.segments.Values)
					{
						script = script + string.Format(StringLookup.GetString(4852), new object[]
						{
							segmentIndex,
							segmentInfo.SegmentOffset,
							segmentInfo.SegmentLength,
							segmentInfo.SegmentEnd
						});
						segmentIndex++;
					}
					if (!writer.StoreScriptExchange(exchangeStorage, script + string.Format(StringLookup.GetString(414) + tableName + StringLookup.GetString(1182), new object[0]) + source.TargetPath.Replace(StringLookup.GetString(1512), StringLookup.GetString(1518)) + StringLookup.GetString(1526)))
					{
						return false;
					}
				}
			}
			// The closing command is stored only if every earlier store succeeded; any failure
			// returns false at once.
			return writer.StoreScriptExchange(exchangeStorage, StringLookup.GetString(1580));
		}

		public override bool GenerateWriteSequence(ref List<IExchangeStorage> storageCollection, byte[] buffer, object fileName)
		{
			if (storageCollection == null)
			{
				return false;
			}
			TableCatalog catalog = this.tableCatalog;
			// Normal types clear the 5498 segment flags of columns 64 and 4708, while repair types
			// set them. Any other type is rejected before the file is touched.
			switch (base.ecuType)
			{
			case ECUType.M74_5:
			case ECUType.M74_5_CAN:
			case ECUType.M75:
			case ECUType.Mikas12:
			case ECUType.M86_Protect:
				catalog.SetSegmentFlag(StringLookup.GetString(64), StringLookup.GetString(5498), false);
				catalog.SetSegmentFlag(StringLookup.GetString(4708), StringLookup.GetString(5498), false);
				break;
			case ECUType.M74_5_Repair:
			case ECUType.M75_Repair:
			case ECUType.Mikas12_Repair:
			case ECUType.M86_Protect_Repair:
				catalog.SetSegmentFlag(StringLookup.GetString(64), StringLookup.GetString(5498), true);
				catalog.SetSegmentFlag(StringLookup.GetString(4708), StringLookup.GetString(5498), true);
				break;
			default:
				return false;
			}
			// FileInfo.Length throws if fileName is null and returns a long, so each size
			// comparison widens the uint fields to long.
			long fileLength = new FileInfo((string)fileName).Length;
			// This applies only to the M74_5 types. A file longer than 0x80000 is reported and
			// clamped to 0x80000, so it then takes the full-flash branch below. A file of 0x10000
			// + 0x100 = 65792 bytes is reported and treated as 65536, the calibration size.
			switch (base.ecuType)
			{
			case ECUType.M74_5:
			case ECUType.M74_5_CAN:
			case ECUType.M74_5_Repair:
				if (fileLength > this.flashSize)
				{
					MessageBox.Show(string.Format(StringLookup.GetString(10824), fileLength, this.flashSize));
					fileLength = this.flashSize;
				}
				if (fileLength == this.calibrationSize + this.trailerSize)
				{
					MessageBox.Show(string.Format(StringLookup.GetString(10824), fileLength, this.calibrationSize));
					fileLength = this.calibrationSize;
				}
				break;
			}
			// Columns are cleared first so that only the branch chosen below enables any. The
			// branches are tried in order: full flash, then the used span of table 64, then
			// calibration size. If the used span equals 0x10000, the used-span branch wins.
			catalog.SetAllColumnFlags(false, false);
			uint usedSpan = catalog.GetUsedSpan(StringLookup.GetString(64));
			if (fileLength == this.flashSize)
			{
				// With a full-flash file, column 64 is fully flagged and column 116 is partly
				// flagged. The 116/104 segment size is set to regionEnd - regionStart = 0x10000.
				catalog.SetColumnFlags(StringLookup.GetString(64), true, true);
				catalog.SetColumnFlags(StringLookup.GetString(116), true, false);
				catalog.SetSegmentSize(StringLookup.GetString(116), StringLookup.GetString(104), this.regionEnd - this.regionStart);
			}
			else if (fileLength == usedSpan)
			{
				// This branch leaves the 116/104 segment size at whatever an earlier call set.
				catalog.SetColumnFlags(StringLookup.GetString(64), true, true);
			}
			else if (fileLength == this.calibrationSize)
			{
				catalog.SetColumnFlags(StringLookup.GetString(116), true, true);
				catalog.SetSegmentSize(StringLookup.GetString(116), StringLookup.GetString(104), 0u);
			}
			else
			{
				// Any other length is reported with the three accepted sizes and rejected, so no
				// storage is added.
				MessageBox.Show(string.Format(StringLookup.GetString(10918), this.flashSize, usedSpan, this.calibrationSize));
				return false;
			}
			bool hasDetails = false;
			uint[] flaggedIndices = null;
			string[] names = catalog.GetFlaggedColumnNames(ref hasDetails, ref flaggedIndices);
			uint[] columnWidths = new uint[1];
			columnWidths[0] = 100u;
			if (hasDetails)
			{
				columnWidths = new uint[2];
				columnWidths[0] = 70u;
				columnWidths[1] = 30u;
			}
			CoScriptUtilities coScriptUtilities = new CoScriptUtilitiesClass();
			string text = (string)coScriptUtilities.ShowCheckList(StringLookup.GetString(1832), StringLookup.GetString(1878), columnWidths, names, flaggedIndices, true, StringLookup.GetString(348));
			catalog.FlagColumnsByName(text.Split(new char[]
			{
				'|'
			}));
			// Writes erase in 32768-byte blocks and write in 4096-byte blocks.
			return this.BuildWriteSequence(ref storageCollection, catalog, (string)fileName, StringLookup.GetString(64), 32768u, 4096u);
		}

		private bool BuildWriteSequence(ref List<IExchangeStorage> storageCollection, TableCatalog catalog, string fileName, string tableName, uint eraseBlockLength, uint writeBlockLength)
		{
			RangeAllocator allocator = null;
			List<SegmentIndex.SourceEntry> sources = null;
			catalog.GetRangeLists(tableName, fileName, out allocator, out sources);
			if (allocator.ranges.Count <= 0 && sources.Count <= 0)
			{
				return true;
			}
			ExchangeScriptWriter writer = this.scriptWriter;
			IExchangeStorage exchangeStorage = new CoExchangeStorageClass();
			storageCollection.Add(exchangeStorage);
			if (!writer.StoreScriptExchange(exchangeStorage, StringLookup.GetString(354)))
			{
				return false;
			}
			// File-backed sources are written first, with one command per segment. Each command
			// carries the source path with string 1512 replaced by string 1518, followed by the
			// segment's end, length and offset.
			if (sources.Count > 0)
			{
				if (!writer.StoreScriptExchange(exchangeStorage, StringLookup.GetString(414) + tableName + StringLookup.GetString(450)))
				{
					return false;
				}
				foreach (SegmentIndex.SourceEntry source in sources)
				{
					foreach (SegmentIndex.SegmentInfo segmentInfo in source.segments.Values)
					{
						if (!writer.StoreScriptExchange(exchangeStorage, string.Format(StringLookup.GetString(414) + tableName + StringLookup.GetString(1960), new object[]
						{
							source.SourcePath.Replace(StringLookup.GetString(1512), StringLookup.GetString(1518)),
							segmentInfo.SegmentEnd,
							segmentInfo.SegmentLength,
							segmentInfo.SegmentOffset
						})))
						{
							return false;
						}
					}
				}
			}
			if (allocator.ranges.Count > 0)
			{
				// One fixed command with the constants 12586752 and 128 is stored once, before any
				// range is erased or written.
				if (!writer.StoreScriptExchange(exchangeStorage, string.Format(StringLookup.GetString(2300) + tableName + StringLookup.GetString(508), 12586752, 128)))
				{
					return false;
				}
				foreach (RangeAllocator.RangeEntry range in allocator.ranges)
				{
					// A zero eraseBlockLength skips erasing entirely; without this check the loop
					// would never advance. For example, a 0x60000 range at 32768 produces 12 erase
					// commands.
					if (eraseBlockLength > 0u)
					{
						uint offset = 0u;
						while (offset < range.Length)
						{
							uint address = range.Start + offset;
							uint blockLength;
							if (range.Length - offset < eraseBlockLength)
							{
								blockLength = range.Length - offset;
							}
							else
							{
								blockLength = eraseBlockLength;
							}
							if (!writer.StoreScriptExchange(exchangeStorage, string.Format(StringLookup.GetString(2300) + tableName + StringLookup.GetString(508), address, blockLength)))
							{
								return false;
							}
							offset += blockLength;
						}
					}
					// After a range is erased, the same range is written in writeBlockLength
					// pieces. For example, 0x60000 at 4096 gives 96 write commands, the last
					// possibly shorter if the length is not a multiple.
					uint writeOffset = 0u;
					while (writeOffset < range.Length)
					{
						uint address = range.Start + writeOffset;
						uint blockLength;
						if (range.Length - writeOffset < writeBlockLength)
						{
							blockLength = range.Length - writeOffset;
						}
						else
						{
							blockLength = writeBlockLength;
						}
						if (!writer.StoreScriptExchange(exchangeStorage, string.Format(StringLookup.GetString(2334) + tableName + StringLookup.GetString(508), address, blockLength)))
						{
							return false;
						}
						writeOffset += blockLength;
					}
				}
			}
			return writer.StoreScriptExchange(exchangeStorage, StringLookup.GetString(1580));
		}

		/// <summary>
		/// This script writer is shared by both builders and every call on this instance.
		/// </summary>
		private ExchangeScriptWriter scriptWriter;

		/// <summary>
		/// This catalog is built once in the constructor and mutated by each Generate call, so its
		/// flags and segment sizes carry between calls.
		/// </summary>
		private TableCatalog tableCatalog;

		private object configuration;

		/// <summary>
		/// 0x80000: the full-flash file size, and the clamp for oversized files on the M74_5 types.
		/// </summary>
		private uint flashSize;

		private uint regionStart;

		private uint addressA;

		private uint addressB;

		private uint addressC;

		private uint addressD;

		/// <summary>
		/// 0x100 for the three M74_5 types, otherwise zero. Added to calibrationSize, it gives the
		/// one file length that is trimmed back to calibrationSize.
		/// </summary>
		private uint trailerSize;

		private uint regionEnd;

		/// <summary>
		/// 0x10000: a file of exactly this length enables only column 116 and zeroes its 116/104
		/// segment size.
		/// </summary>
		private uint calibrationSize;
	}
}
