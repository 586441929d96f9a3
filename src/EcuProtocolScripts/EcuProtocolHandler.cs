/*
 * Builds read and write exchange script sequences for three Delphi ECU families from a table
 * catalog that describes their memory. The constructor fixes a memory map per ECU type and
 * registers one table with three columns, each reserving a contiguous range. GenerateReadSequence
 * and GenerateWriteSequence set column flags and segment settings on that shared catalog, let the
 * user pick columns in a checklist, flag the picked names, and then pass the catalog to
 * BuildExchangeSequence or BuildSegmentExchangeSequence. Those two ask the catalog for range and
 * source lists and write script commands into one new exchange storage, splitting ranges into
 * 512-byte chunks. The static helpers at the end cast object arguments and forward them to the
 * catalog, script, XML, string and file APIs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CarAPILib;
using ECUConfiguratorLib;
using ScriptAPILib;
using CarExchangeStorageLib;
using System.Xml.Linq;
using System.Windows.Forms;
using RallaRix;
using RallaRix.Properties;
using Catalog.Tables;
using ExchangeScripting;
using RangeAllocation;
using SegmentCatalog;
using StringResources;
using IExchangeStorage = CarExchangeStorageLib.IExchangeStorage;

namespace EcuProtocolScripts
{
	internal class EcuProtocolHandler : ECUHelper
	{
		/// <summary>
		/// One writer serves every StoreScriptExchange call in both builders, for every sequence
		/// this handler produces.
		/// </summary>
		private ExchangeScriptWriter scriptWriter;

		private object protocolContext;

		/// <summary>
		/// Filled once by the constructor; both generators change its flags and segment sizes, so
		/// that state carries over from one call to the next.
		/// </summary>
		private TableCatalog tableCatalog;

		private uint flashStart;

		private uint flashSize;

		private uint partStart;

		private uint partSize;

		private uint areaStart;

		private uint areaSize;

		private uint partOffset;

		/// <summary>
		/// Memory map of each Delphi type: lookup 64 from flashStart with flashSize bytes,
		/// lookup 5550 from partStart with partSize bytes, lookup 4708 from areaStart with
		/// areaSize bytes, and partOffset where lookup 5550 sits in a file of lookup 64's span.
		/// </summary>
		public EcuProtocolHandler(ECUType ecuType) : base(ecuType)
		{
			this.scriptWriter = new ExchangeScriptWriter();
			this.tableCatalog = new TableCatalog();
			// ECU types outside these three cases leave all seven fields at their default of zero,
			// so the ranges reserved below then have zero length.
			switch (ecuType)
			{
			case ECUType.Delphi_MR140:
			case ECUType.Delphi_MR140_Repair:
				// MR140 map: 0x80000 bytes (512 KiB) of flash, with a 0x10000-byte part starting
				// at 0x10000.
				this.flashStart = 0x0u;
				this.flashSize = 0x80000u;
				this.partStart = 0x10000u;
				this.partSize = 0x10000u;
				this.areaStart = 0x0u;
				this.areaSize = 0x10000u;
				this.partOffset = 0x10000u;
				break;
			case ECUType.Delphi_HV240:
			case ECUType.Delphi_HV240_Repair:
				this.flashStart = 0x0u;
				this.flashSize = 0x100000u;
				this.partStart = 0x20000u;
				this.partSize = 0x20000u;
				this.areaStart = 0x0u;
				this.areaSize = 0x20000u;
				this.partOffset = 0x20000u;
				break;
			// For MT05 the part ends where flash ends: 0xE0000 + 0x20000 = 0x100000.
			case ECUType.Delphi_MT05_opdot2:
				this.flashStart = 0x0u;
				this.flashSize = 0x100000u;
				this.partStart = 0xE0000u;
				this.partSize = 0x20000u;
				this.areaStart = 0x0u;
				this.areaSize = 0x20000u;
				this.partOffset = 0xE0000u;
				break;
			}
			// One table under lookup 64 gets three columns, for lookups 64, 5550 and 4708. Both
			// boolean flags start false; the generators set them later.
			AddTable(this.tableCatalog, StringLookup.Get(64));
			AddColumn(this.tableCatalog, StringLookup.Get(64), StringLookup.Get(64), "", false, false, StringLookup.Get(64));
			AddColumn(this.tableCatalog, StringLookup.Get(64), StringLookup.Get(5550), "", false, false, StringLookup.Get(5550));
			AddColumn(this.tableCatalog, StringLookup.Get(64), StringLookup.Get(4708), "", false, false, StringLookup.Get(4708));
			// Every range is reserved with end 0. Columns 64 and 4708 use segment name lookup
			// 5498, while 5550 uses lookup 104, the segment whose size the generators change
			// later.
			ReserveContiguousRange(this.tableCatalog, StringLookup.Get(64), StringLookup.Get(64), StringLookup.Get(5498), this.flashStart, this.flashSize, 0u);
			ReserveContiguousRange(this.tableCatalog, StringLookup.Get(64), StringLookup.Get(5550), StringLookup.Get(104), this.partStart, this.partSize, 0u);
			ReserveContiguousRange(this.tableCatalog, StringLookup.Get(64), StringLookup.Get(4708), StringLookup.Get(5498), this.areaStart, this.areaSize, 0u);
		}

		/// <summary>
		/// A two-element array: slot 0 holds Write, and slot 1 keeps default(ECUFunctions).
		/// </summary>
		public override ECUFunctions[] ecuFunctions
		{
			get
			{
				ECUFunctions[] functions = new ECUFunctions[2];
				functions[0] = ECUFunctions.Write;
				return functions;
			}
		}

		/// <summary>
		/// Passes on the resource text from Resources.GetProtocolData, cast to string.
		/// </summary>
		public override string GetProtocolData()
		{
			return (string)GetProtocolResource();
		}

		public override bool GenerateReadSequence(ref List<IExchangeStorage> exchanges, object fileName)
		{
			// A null list returns false before any catalog state is touched.
			if (exchanges == null)
			{
				return false;
			}
			// The segment size, the segment flag and the column flags are set on the catalog
			// before its flagged columns are read. This way the checklist is built from the
			// updated state.
			SetSegmentSize(this.tableCatalog, StringLookup.Get(5550), StringLookup.Get(104), 0u);
			SetSegmentFlag(this.tableCatalog, StringLookup.Get(4708), StringLookup.Get(5498), true);
			SetAllColumnFlags(this.tableCatalog, true, true);
			bool hasValues = false;
			uint[] checkedIndexes = null;
			// hasValues and checkedIndexes are filled by the catalog. hasValues decides the column
			// widths passed to the checklist: when no column has a value, one width (100) is
			// passed; otherwise two widths (70 and 30) are passed.
			string[] columnNames = this.tableCatalog.GetFlaggedColumnNames(ref hasValues, ref checkedIndexes);
			uint[] columnWidths;
			if (!hasValues)
			{
				columnWidths = new uint[]
				{
					100u
				};
			}
			else
			{
				columnWidths = new uint[]
				{
					70u,
					30u
				};
			}
			CoScriptUtilities coScriptUtilities = new CoScriptUtilitiesClass();
			string selection = (string)coScriptUtilities.ShowCheckList(StringLookup.Get(222), StringLookup.Get(268), columnWidths, columnNames, checkedIndexes, true, StringLookup.Get(348));
			// A null or empty result returns true below and leaves exchanges unchanged. Otherwise
			// the result is split on '|' into column names.
			if (!string.IsNullOrEmpty(selection))
			{
				this.tableCatalog.FlagColumnsByName(selection.Split(new char[]
				{
					'|'
				}));
				// Here, fileName must be a string (or null) because of the cast. The block size
				// of 512 caps each chunk command in BuildExchangeSequence.
				return this.BuildExchangeSequence(ref exchanges, this.tableCatalog, (string)fileName, StringLookup.Get(64), 512u);
			}
			return true;
		}

		/// <summary>
		/// The file size picks the columns: the span of lookup 64 or of lookup 5550. Any other
		/// size shows both and fails. Repair types write lookup 4708 through its range, the
		/// others leave it to the scripts; only its flag changes, and the read sets it back.
		/// </summary>
		public override bool GenerateWriteSequence(ref List<IExchangeStorage> exchanges, byte[] data, object fileName)
		{
			if (exchanges == null)
			{
				return false;
			}
			// Only the two _Repair types set lookup 4708's segment flag to true. MT05 has no
			// repair case here, so for MT05 the flag is always false.
			bool repair = base.ecuType == ECUType.Delphi_MR140_Repair || base.ecuType == ECUType.Delphi_HV240_Repair;
			SetSegmentFlag(this.tableCatalog, StringLookup.Get(4708), StringLookup.Get(5498), repair);
			// The length comes from the file named by fileName through FileInfo. fileName must
			// therefore be a string path.
			long length = GetFileLength(new FileInfo((string)fileName));
			// Clearing every flag first means only the matching branch below decides which columns
			// are offered.
			SetAllColumnFlags(this.tableCatalog, false, false);
			// Example for HV240: a 0x100000-byte file equals flashSize. Column 64 is marked and
			// selected, 5550 is marked but not selected, and 5550's segment size becomes
			// partOffset 0x20000.
			if (length == this.flashSize)
			{
				SetColumnFlags(this.tableCatalog, StringLookup.Get(64), true, true);
				SetColumnFlags(this.tableCatalog, StringLookup.Get(5550), true, false);
				SetSegmentSize(this.tableCatalog, StringLookup.Get(5550), StringLookup.Get(104), this.partOffset);
			}
			else if (length == this.partSize)
			{
				// Example for HV240: a 0x20000-byte file equals partSize. It is taken as lookup
				// 5550 alone, with segment size 0, so no offset applies.
				SetColumnFlags(this.tableCatalog, StringLookup.Get(5550), true, true);
				SetSegmentSize(this.tableCatalog, StringLookup.Get(5550), StringLookup.Get(104), 0u);
			}
			else
			{
				// The message is formatted with both accepted sizes, and no storage is added to
				// exchanges.
				ShowMessageBox(FormatString(StringLookup.Get(10918), this.flashSize, this.partSize));
				return false;
			}
			bool hasValues = false;
			uint[] checkedIndexes = null;
			string[] columnNames = this.tableCatalog.GetFlaggedColumnNames(ref hasValues, ref checkedIndexes);
			// The same width rule as the read: one 100 column without values, or 70/30 with
			// values.
			uint[] columnWidths = hasValues ? new uint[] { 70u, 30u } : new uint[] { 100u };
			string selection = (string)ShowCheckList(new CoScriptUtilitiesClass(), StringLookup.Get(1832), StringLookup.Get(1878), columnWidths, columnNames, checkedIndexes, true, StringLookup.Get(348));
			// An empty or null selection is not an error: it returns true and adds nothing.
			if (IsNullOrEmptyString(selection))
			{
				return true;
			}
			FlagColumnsByName(this.tableCatalog, SplitString(selection, new char[] { '|' }));
			// Uses the same 512-byte block size as the read path.
			return this.BuildSegmentExchangeSequence(ref exchanges, this.tableCatalog, (string)fileName, StringLookup.Get(64), 512u);
		}

		/// <summary>
		/// Writes the read script: the event and start script, then for each reserved range a range
		/// command and chunk commands, then for each source a segment header and a target command,
		/// and finally a closing script.
		/// </summary>
		private bool BuildExchangeSequence(ref List<IExchangeStorage> exchanges, TableCatalog catalog, string fileName, string tableName, uint blockSize)
		{
			RangeAllocator allocator = null;
			List<SegmentIndex.SourceEntry> sources = null;
			catalog.GetRangeLists(tableName, fileName, out allocator, out sources);
			// When there is nothing to read, no storage is created and the method returns true.
			if (allocator.ranges.Count <= 0 && sources.Count <= 0)
			{
				return true;
			}
			IExchangeStorage exchangeStorage = new CoExchangeStorageClass();
			// The storage is added before any script is stored. If a later StoreScriptExchange
			// fails, the caller still holds a partly filled storage in exchanges.
			exchanges.Add(exchangeStorage);
			// The script event is set before any script is stored, so it applies to the whole
			// storage.
			SetScriptEvent(exchangeStorage, StringLookup.Get(5608), StringLookup.Get(5644));
			// Every StoreScriptExchange result is checked and the first failure returns false at
			// once. Later commands are then not written, so the script order inside a storage
			// always matches the order of these calls.
			if (!StoreScriptExchange(this.scriptWriter, exchangeStorage, StringLookup.Get(5802)))
			{
				return false;
			}
			// The table header (lookups 414 and 450) is written only when there is at least one
			// range.
			if (allocator.ranges.Count > 0)
			{
				if (!StoreScriptExchange(this.scriptWriter, exchangeStorage, StringLookup.Get(414) + tableName + StringLookup.Get(450)))
				{
					return false;
				}
				foreach (RangeAllocator.RangeEntry rangeEntry in allocator.ranges)
				{
					// The two formatted pairs carry Start/Length and Start/Length-1. For Start
					// 0x10000 and Length 0x10000 they are 0x10000, 0x10000 and 0x10000, 0xFFFF.
					string command = string.Concat(new string[]
					{
						StringLookup.Get(5860),
						tableName,
						StringLookup.Get(5906),
						string.Format(StringLookup.Get(5954), rangeEntry.Start, rangeEntry.Length),
						StringLookup.Get(5990),
						tableName,
						StringLookup.Get(6180),
						string.Format(StringLookup.Get(6212), rangeEntry.Start, rangeEntry.Length - 1u),
						StringLookup.Get(6342)
					});
					if (!StoreScriptExchange(this.scriptWriter, exchangeStorage, command))
					{
						return false;
					}
					// Chunking example: a Length of 1000 with blockSize 512 gives (Start, 512) and
					// then (Start+512, 488). A Length of 0x10000 gives 128 chunks of 512.
					uint offset = 0u;
					while (offset < rangeEntry.Length)
					{
						uint address = rangeEntry.Start + offset;
						uint remaining = rangeEntry.Length - offset;
						uint chunk = (remaining < blockSize) ? remaining : blockSize;
						if (!StoreScriptExchange(this.scriptWriter, exchangeStorage, string.Format(StringLookup.Get(476) + tableName + StringLookup.Get(508), address, chunk)))
						{
							return false;
						}
						offset += chunk;
					}
				}
			}
			foreach (SegmentIndex.SourceEntry sourceEntry in sources)
			{
				// Header text and index restart for each source. Segments are numbered from 0 in
				// the order of segments.Values, each with its offset, length and end.
				string segmentText = StringLookup.Get(598);
				int index = 0;
				foreach (SegmentIndex.SegmentInfo segmentInfo in sourceEntry.segments.Values)
				{
					segmentText += string.Format(StringLookup.Get(4852), new object[]
					{
						index,
						segmentInfo.SegmentOffset,
						segmentInfo.SegmentLength,
						segmentInfo.SegmentEnd
					});
					index++;
				}
				// The target path is rewritten with a string replacement before it goes into the
				// command. The segment header accumulated in segmentText is placed ahead of the
				// table-specific command.
				string command = segmentText + string.Format(StringLookup.Get(414) + tableName + StringLookup.Get(1182), new object[0]) + sourceEntry.TargetPath.Replace(StringLookup.Get(1512), StringLookup.Get(1518)) + StringLookup.Get(1526);
				if (!StoreScriptExchange(this.scriptWriter, exchangeStorage, command))
				{
					return false;
				}
			}
			// The result of the closing script is the method's result.
			return StoreScriptExchange(this.scriptWriter, exchangeStorage, StringLookup.Get(1580));
		}

		/// <summary>
		/// Writes the write script in the opposite order to the read: source segments first, then
		/// ranges. It has its own start, range, chunk and closing lookups.
		/// </summary>
		private bool BuildSegmentExchangeSequence(ref List<IExchangeStorage> exchanges, TableCatalog catalog, string fileName, string tableName, uint blockSize)
		{
			RangeAllocator allocator = null;
			List<SegmentIndex.SourceEntry> sources = null;
			catalog.GetRangeLists(tableName, fileName, out allocator, out sources);
			if (allocator.ranges.Count <= 0 && sources.Count <= 0)
			{
				return true;
			}
			IExchangeStorage exchangeStorage = new CoExchangeStorageClass();
			exchanges.Add(exchangeStorage);
			SetScriptEvent(exchangeStorage, StringLookup.Get(5608), StringLookup.Get(5644));
			if (!StoreScriptExchange(this.scriptWriter, exchangeStorage, StringLookup.Get(6696)))
			{
				return false;
			}
			// The table header (lookups 414 and 450) is written only when there are sources.
			if (sources.Count > 0)
			{
				if (!StoreScriptExchange(this.scriptWriter, exchangeStorage, StringLookup.Get(414) + tableName + StringLookup.Get(450)))
				{
					return false;
				}
				foreach (SegmentIndex.SourceEntry sourceEntry in sources)
				{
					foreach (SegmentIndex.SegmentInfo segmentInfo in sourceEntry.segments.Values)
					{
						// One command per segment. The source path is rewritten with the same
						// replacement as the read target, and the arguments come in the order end,
						// length, offset, the reverse of the read header.
						string command = string.Format(StringLookup.Get(414) + tableName + StringLookup.Get(6860), new object[]
						{
							sourceEntry.SourcePath.Replace(StringLookup.Get(1512), StringLookup.Get(1518)),
							segmentInfo.SegmentEnd,
							segmentInfo.SegmentLength,
							segmentInfo.SegmentOffset
						});
						if (!StoreScriptExchange(this.scriptWriter, exchangeStorage, command))
						{
							return false;
						}
					}
				}
			}
			// Range commands pass Start and Length, not Length-1. Chunking matches the read: a
			// 0x20000 range in 512-byte blocks gives 256 chunk commands.
			foreach (RangeAllocator.RangeEntry rangeEntry in allocator.ranges)
			{
				if (!StoreScriptExchange(this.scriptWriter, exchangeStorage, string.Format(StringLookup.Get(2300) + tableName + StringLookup.Get(508), rangeEntry.Start, rangeEntry.Length)))
				{
					return false;
				}
				uint offset = 0u;
				while (offset < rangeEntry.Length)
				{
					uint address = rangeEntry.Start + offset;
					uint remaining = rangeEntry.Length - offset;
					uint chunk = (remaining < blockSize) ? remaining : blockSize;
					if (!StoreScriptExchange(this.scriptWriter, exchangeStorage, string.Format(StringLookup.Get(2334) + tableName + StringLookup.Get(508), address, chunk)))
					{
						return false;
					}
					offset += chunk;
				}
			}
			// The closing script uses lookup 7034, and its result is returned.
			return StoreScriptExchange(this.scriptWriter, exchangeStorage, StringLookup.Get(7034));
		}

		/// <summary>
		/// Casts both arguments and forwards them to FireOnError on the helper. Any other helper
		/// type throws InvalidCastException.
		/// </summary>
		internal static void RaiseError(object helper, object args)
		{
			((ECUHelper)helper).FireOnError((RallaRix.ErrorEventArgs)args);
		}

		internal static bool IsAlwaysTrue()
		{
			return true;
		}

		internal static bool IsAlwaysFalse()
		{
			return false;
		}

		/// <summary>
		/// Wrapper that GetProtocolData casts to string.
		/// </summary>
		internal static object GetProtocolResource()
		{
			return Resources.GetProtocolData();
		}

		internal static object GetManagerProtocol(object manager)
		{
			return ((IProtocolManager)manager).Protocol;
		}

		internal static object GetProtocolScript(object protocol)
		{
			return ((ECUConfiguratorLib.IProtocol)protocol).Script;
		}

		internal static object GetScriptHost(object script)
		{
			return ((ECUConfiguratorLib.IScript)script).ScriptHost;
		}

		/// <summary>
		/// Evaluates the expression string on the script host with the given numeric value.
		/// </summary>
		internal static object EvaluateScript(object host, object expression, double value)
		{
			return ((IScriptHost)host).Evaluate((string)expression, value);
		}

		/// <summary>
		/// XDocument.Parse throws XmlException on text that is not well-formed XML.
		/// </summary>
		internal static object ParseXml(object text)
		{
			return XDocument.Parse((string)text);
		}

		internal static object GetXmlRoot(object document)
		{
			return ((XDocument)document).Root;
		}

		internal static object ToXName(object name)
		{
			// Uses the implicit string-to-XName conversion.
			return (XName)(string)name;
		}

		internal static object GetXmlAttribute(object element, object name)
		{
			return ((XElement)element).Attribute((XName)name);
		}

		internal static object GetAttributeValue(object attribute)
		{
			return ((XAttribute)attribute).Value;
		}

		/// <summary>
		/// Convert.ToUInt32 accepts only bases 2, 8, 10 and 16. It throws on other bases, and it
		/// throws OverflowException when the value exceeds uint.MaxValue.
		/// </summary>
		internal static uint ParseUInt32(object text, int fromBase)
		{
			return Convert.ToUInt32((string)text, fromBase);
		}

		internal static object FormatString(object format, object argument)
		{
			return string.Format((string)format, argument);
		}

		internal static object ConcatStrings(object first, object second)
		{
			return string.Concat((string)first, (string)second);
		}

		internal static void AddTable(object catalog, object tableName)
		{
			((TableCatalog)catalog).AddTable((string)tableName);
		}

		internal static void AddColumn(object catalog, object tableName, object columnName, object columnValue, bool marked, bool selected, object suffix)
		{
			((TableCatalog)catalog).AddColumn((string)tableName, (string)columnName, (string)columnValue, marked, selected, (string)suffix);
		}

		/// <summary>
		/// Forwards offset, length and end unchanged. The constructor always passes 0 as end.
		/// </summary>
		internal static void ReserveContiguousRange(object catalog, object tableName, object columnName, object segmentName, uint offset, uint length, uint end)
		{
			((TableCatalog)catalog).ReserveContiguousRange((string)tableName, (string)columnName, (string)segmentName, offset, length, end);
		}

		/// <summary>
		/// GenerateReadSequence and GenerateWriteSequence call this to set column 5550's segment
		/// size: 0 for reads and part-only files, and partOffset for whole-flash files.
		/// </summary>
		internal static void SetSegmentSize(object catalog, object columnName, object segmentName, uint size)
		{
			((TableCatalog)catalog).SetSegmentSize((string)columnName, (string)segmentName, size);
		}

		/// <summary>
		/// The read always sets this flag to true. The write sets it to true only for the repair
		/// types.
		/// </summary>
		internal static void SetSegmentFlag(object catalog, object columnName, object segmentName, bool compressed)
		{
			((TableCatalog)catalog).SetSegmentFlag((string)columnName, (string)segmentName, compressed);
		}

		internal static void SetAllColumnFlags(object catalog, bool marked, bool selected)
		{
			((TableCatalog)catalog).SetAllColumnFlags(marked, selected);
		}

		/// <summary>
		/// The write path calls the checklist through this cast wrapper, while the read calls
		/// ShowCheckList directly. Both return the selection as an object that is cast to string.
		/// </summary>
		internal static object ShowCheckList(object utilities, object title, object caption, object columnWidths, object items, object checkedIndexes, bool multiSelect, object buttonText)
		{
			return ((IScriptUtilities)utilities).ShowCheckList((string)title, (string)caption, columnWidths, items, checkedIndexes, multiSelect, (string)buttonText);
		}

		internal static bool IsNullOrEmptyString(object text)
		{
			return string.IsNullOrEmpty((string)text);
		}

		internal static object SplitString(object text, object separators)
		{
			// String.Split keeps empty entries, so a trailing '|' yields an empty final name.
			return ((string)text).Split((char[])separators);
		}

		/// <summary>
		/// Flags the named columns that GetRangeLists will use next.
		/// </summary>
		internal static void FlagColumnsByName(object catalog, object columnNames)
		{
			((TableCatalog)catalog).FlagColumnsByName((string[])columnNames);
		}

		internal static int CountRanges(object ranges)
		{
			return ((List<RangeAllocator.RangeEntry>)ranges).Count;
		}

		internal static int CountSources(object sources)
		{
			return ((List<SegmentIndex.SourceEntry>)sources).Count;
		}

		internal static void SetScriptEvent(object storage, object name, object script)
		{
			((IExchangeStorage)storage).SetScriptEventByName((string)name, (string)script);
		}

		/// <summary>
		/// Every build step checks this boolean, and a false result stops the sequence at that
		/// point.
		/// </summary>
		internal static bool StoreScriptExchange(object writer, object storage, object scriptEvent)
		{
			return ((ExchangeScriptWriter)writer).StoreScriptExchange((IExchangeStorage)storage, (string)scriptEvent);
		}

		internal static object ConcatStrings(object first, object second, object third)
		{
			return string.Concat((string)first, (string)second, (string)third);
		}

		internal static object FormatString(object format, object first, object second)
		{
			return string.Format((string)format, first, second);
		}

		internal static object ConcatStrings(object parts)
		{
			return string.Concat((string[])parts);
		}

		internal static object FormatStringArray(object format, object args)
		{
			return string.Format((string)format, (object[])args);
		}

		internal static object ReplaceText(object text, object oldValue, object newValue)
		{
			return ((string)text).Replace((string)oldValue, (string)newValue);
		}

		internal static object ConcatStrings(object first, object second, object third, object fourth)
		{
			return string.Concat((string)first, (string)second, (string)third, (string)fourth);
		}

		internal static long GetFileLength(object file)
		{
			// FileInfo.Length throws FileNotFoundException when the file does not exist.
			return ((FileInfo)file).Length;
		}

		internal static void SetColumnFlags(object catalog, object columnName, bool marked, bool selected)
		{
			((TableCatalog)catalog).SetColumnFlags((string)columnName, marked, selected);
		}

		/// <summary>
		/// Shows a modal box with only the message text and returns the button that was pressed.
		/// </summary>
		internal static DialogResult ShowMessageBox(object text)
		{
			return MessageBox.Show((string)text);
		}
	}
}
