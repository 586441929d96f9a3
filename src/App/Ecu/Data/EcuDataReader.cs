/*
 * Builds exchange-script sequences that read and write an ECU's memory, using one TableCatalog of
 * tables, columns and reserved address ranges that the constructor sets up. GenerateReadSequence
 * and GenerateWriteSequence both change segment sizes and column flags on that catalog. Each then
 * shows the flagged columns in a checklist, flags the user's choice and hands one table at a time
 * to AddTableReadSequence or AddTableWriteSequence. Those two get the table's ranges and sources
 * from the catalog and pass text events through the shared scriptWriter into a new storage added
 * to the caller's list. The static helpers below take object parameters and cast them to concrete
 * types, so a wrong argument type throws InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Linq;
using Catalog.Tables;
using CarAPILib;
using CarExchangeStorageLib;
using ECUConfiguratorLib;
using ExchangeScripting;
using RallaRix;
using RallaRix.Properties;
using RangeAllocation;
using ScriptAPILib;
using SegmentCatalog;
using StringResources;
using IExchangeStorage = CarExchangeStorageLib.IExchangeStorage;

namespace App.Ecu.Data
{
	/// <summary>
	/// ECU helper whose read and write plans come from the catalog built in the constructor; every
	/// sequence method works on the same tableCatalog and scriptWriter fields.
	/// </summary>
	internal class EcuDataReader : ECUHelper
	{
		/// <summary>
		/// Every event of every generated sequence goes through this one writer into the storage
		/// passed with it.
		/// </summary>
		private ExchangeScriptWriter scriptWriter;

		/// <summary>
		/// Built once per instance; the generators change its flags and segment sizes, and those
		/// changes stay on the field after the call returns.
		/// </summary>
		private TableCatalog tableCatalog;

		/// <summary>
		/// Memory map: lookups 64, 116 and 4708, and table 4776 with column 4794.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public EcuDataReader(ECUHelper.ECUType ecuType) : base(ecuType)
		{
			scriptWriter = new ExchangeScriptWriter();
			tableCatalog = new TableCatalog();
			AddTable(tableCatalog, StringLookup.GetString(64));
			AddColumn(tableCatalog, StringLookup.GetString(64), StringLookup.GetString(64), "", false, false, StringLookup.GetString(64));
			AddColumn(tableCatalog, StringLookup.GetString(64), StringLookup.GetString(116), "", false, false, StringLookup.GetString(116));
			AddColumn(tableCatalog, StringLookup.GetString(64), StringLookup.GetString(4708), "", false, false, StringLookup.GetString(4708));
			// Passed as offset and length under segment lookup 104: column 64 covers 0x0 to
			// 0x80000 (524,288 bytes), column 116 covers 0x10000 to 0x20000 (65,536 bytes, within
			// 64's span), and column 4708 covers 0x0 to 0x10000.
			ReserveContiguousRange(tableCatalog, StringLookup.GetString(64), StringLookup.GetString(64), StringLookup.GetString(104), 0x0u, 0x80000u, 0u);
			ReserveContiguousRange(tableCatalog, StringLookup.GetString(64), StringLookup.GetString(116), StringLookup.GetString(104), 0x10000u, 0x10000u, 0u);
			ReserveContiguousRange(tableCatalog, StringLookup.GetString(64), StringLookup.GetString(4708), StringLookup.GetString(104), 0x0u, 0x10000u, 0u);
			AddTable(tableCatalog, StringLookup.GetString(4776));
			AddColumn(tableCatalog, StringLookup.GetString(4776), StringLookup.GetString(4794), "", false, false, StringLookup.GetString(4794));
			// Table 4776 gets a single 0x200-byte (512-byte) range starting at 0.
			ReserveContiguousRange(tableCatalog, StringLookup.GetString(4776), StringLookup.GetString(4794), StringLookup.GetString(104), 0x0u, 0x200u, 0u);
		}

		public override ECUHelper.ECUFunctions[] ecuFunctions
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				// Two slots are allocated but only the first is assigned, so the second keeps the
				// enum's zero value.
				ECUHelper.ECUFunctions[] result = new ECUHelper.ECUFunctions[2];
				result[0] = ECUHelper.ECUFunctions.Write;
				return result;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string GetProtocolData()
		{
			// The resource result is cast to string, so anything other than a string or null
			// throws InvalidCastException.
			return (string)GetProtocolResource();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool GenerateReadSequence(ref List<IExchangeStorage> storages, object fileName)
		{
			// A null list fails before the catalog is touched, so no flags or segment sizes
			// change.
			if (storages == null)
			{
				return false;
			}
			// These segment sizes and column flags are set on the catalog before the column list
			// is read, so the checklist reflects them.
			SetSegmentSize(tableCatalog, StringLookup.GetString(64), StringLookup.GetString(104), 0u);
			SetSegmentSize(tableCatalog, StringLookup.GetString(116), StringLookup.GetString(104), 0u);
			SetSegmentSize(tableCatalog, StringLookup.GetString(4708), StringLookup.GetString(104), 0u);
			if (ContainsTable(tableCatalog, StringLookup.GetString(4776)))
			{
				// Column 4794's segment size is reset only while table 4776 is in the catalog.
				SetSegmentSize(tableCatalog, StringLookup.GetString(4794), StringLookup.GetString(104), 0u);
			}
			SetAllColumnFlags(tableCatalog, true, true);
			// Everything is marked and selected first; 4708 is then left marked but not selected,
			// which the catalog sees when it builds checkedIndexes.
			SetColumnFlags(tableCatalog, StringLookup.GetString(4708), true, false);
			bool hasValues = false;
			uint[] checkedIndexes = null;
			// hasValues decides the column layout of the checklist. checkedIndexes gives the
			// items shown as ticked at the start.
			string[] columnNames = tableCatalog.GetFlaggedColumnNames(ref hasValues, ref checkedIndexes);
			// One column at 100, or two columns at 70 and 30 when the items carry values.
			uint[] columnWidths = new uint[1] { 100u };
			if (hasValues)
			{
				columnWidths = new uint[2] { 70u, 30u };
			}
			CoScriptUtilities scriptUtilities = new CoScriptUtilitiesClass();
			string selection = (string)ShowCheckList(scriptUtilities, StringLookup.GetString(222), StringLookup.GetString(268), columnWidths, columnNames, checkedIndexes, true, StringLookup.GetString(348));
			// A null or empty selection returns true with nothing added to storages, while the
			// catalog keeps the flags set above.
			if (IsNullOrEmptyString(selection))
			{
				return true;
			}
			// The result is split on '|', and each piece is a column name to flag; "a||b" gives an
			// empty name between the two separators.
			FlagColumnsByName(tableCatalog, SplitString(selection, new char[1] { '|' }));
			// fileName must be a string here, because the cast throws otherwise. The first table
			// is read in 4096-byte blocks. The second, in 256-byte blocks, is added only if the
			// first succeeded.
			if (!AddTableReadSequence(ref storages, tableCatalog, (string)fileName, StringLookup.GetString(64), 4096u))
			{
				return false;
			}
			return AddTableReadSequence(ref storages, tableCatalog, (string)fileName, StringLookup.GetString(4776), 256u);
		}

		/// <summary>
		/// The file size picks the columns: the span of lookup 64 or the span of lookup 116.
		/// Any other size shows both and fails.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool GenerateWriteSequence(ref List<IExchangeStorage> storages, byte[] data, object fileName)
		{
			if (storages == null)
			{
				return false;
			}
			// Casting a null fileName gives null, and FileInfo's constructor throws
			// ArgumentNullException; Length throws FileNotFoundException when the file does not
			// exist.
			long fileLength = GetFileLength(new FileInfo((string)fileName));
			tableCatalog.GetUsedBounds(StringLookup.GetString(64), out uint fullStart, out uint fullSize);
			tableCatalog.GetUsedBounds(StringLookup.GetString(116), out uint partStart, out uint partSize);
			// Clearing every flag first means only the columns chosen by the size branch below can
			// appear in the checklist.
			SetAllColumnFlags(tableCatalog, false, false);
			// The uint size widens to long for this comparison; if both spans had the same size,
			// this first branch would win.
			if (fileLength == fullSize)
			{
				SetColumnFlags(tableCatalog, StringLookup.GetString(64), true, true);
				SetColumnFlags(tableCatalog, StringLookup.GetString(116), true, false);
				// In a file of lookup 64's span, lookup 116 sits at its distance from 64's start.
				SetSegmentSize(tableCatalog, StringLookup.GetString(116), StringLookup.GetString(104), partStart - fullStart);
			}
			else if (fileLength == partSize)
			{
				SetColumnFlags(tableCatalog, StringLookup.GetString(116), true, true);
				SetSegmentSize(tableCatalog, StringLookup.GetString(116), StringLookup.GetString(104), 0u);
			}
			else
			{
				// The message is formatted with both accepted sizes, and the method fails without
				// touching storages.
				ShowMessageBox(FormatString(StringLookup.GetString(10918), fullSize, partSize));
				return false;
			}
			bool hasValues = false;
			uint[] checkedIndexes = null;
			string[] columnNames = tableCatalog.GetFlaggedColumnNames(ref hasValues, ref checkedIndexes);
			uint[] columnWidths = new uint[1] { 100u };
			if (hasValues)
			{
				columnWidths = new uint[2] { 70u, 30u };
			}
			CoScriptUtilities scriptUtilities = new CoScriptUtilitiesClass();
			// Same checklist as the read path, with its own title and caption lookups.
			string selection = (string)ShowCheckList(scriptUtilities, StringLookup.GetString(1832), StringLookup.GetString(1878), columnWidths, columnNames, checkedIndexes, true, StringLookup.GetString(348));
			if (IsNullOrEmptyString(selection))
			{
				return true;
			}
			FlagColumnsByName(tableCatalog, SplitString(selection, new char[1] { '|' }));
			// Only table 64 gets a write sequence: ranges go out in 32768-byte blocks on the first
			// pass and 4096-byte blocks on the second.
			return AddTableWriteSequence(ref storages, tableCatalog, (string)fileName, StringLookup.GetString(64), 32768u, 4096u);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool AddTableReadSequence(ref List<IExchangeStorage> storages, TableCatalog catalog, string fileName, string tableName, uint blockSize)
		{
			RangeAllocator allocator;
			List<SegmentIndex.SourceEntry> sources;
			// Fills the allocator's address ranges and the source entries for this table and file.
			catalog.GetRangeLists(tableName, fileName, out allocator, out sources);
			// A table with no ranges and no sources succeeds without adding a storage.
			if (CountRanges(allocator.ranges) <= 0 && CountSources(sources) <= 0)
			{
				return true;
			}
			IExchangeStorage storage = new CoExchangeStorageClass();
			// The storage joins the list before any event is stored, so if a later step fails it
			// stays in the list, partly written, while the method returns false.
			storages.Add(storage);
			// Every sequence opens with event 354 and, if nothing fails, closes with event 1580.
			if (!StoreScriptExchange(scriptWriter, storage, StringLookup.GetString(354)))
			{
				return false;
			}
			if (CountRanges(allocator.ranges) > 0)
			{
				if (!StoreScriptExchange(scriptWriter, storage, ConcatStrings(StringLookup.GetString(414), tableName, StringLookup.GetString(450))))
				{
					return false;
				}
				foreach (RangeAllocator.RangeEntry range in allocator.ranges)
				{
					uint offset = 0u;
					// blockSize must not be zero, or every chunk is clamped to zero and offset
					// never advances. Example: a range of 10,000 bytes with blockSize 4096 gives
					// chunks of 4096, 4096 and 1808 at Start, Start+4096 and Start+8192.
					while (offset < range.Length)
					{
						uint address = range.Start + offset;
						uint chunk = range.Length - offset;
						if (chunk >= blockSize)
						{
							chunk = blockSize;
						}
						// Each event is the text of lookups 476 and 508 around the table name,
						// formatted with the chunk's absolute address and length.
						if (!StoreScriptExchange(scriptWriter, storage, FormatString(ConcatStrings(StringLookup.GetString(476), tableName, StringLookup.GetString(508)), address, chunk)))
						{
							return false;
						}
						offset += chunk;
					}
				}
			}
			if (CountSources(sources) > 0)
			{
				foreach (SegmentIndex.SourceEntry source in sources)
				{
					// One text is built per source, starting from lookup 598 and growing by one
					// formatted entry per segment.
					string segmentText = StringLookup.GetString(598);
					int segmentIndex = 0;
					foreach (SegmentIndex.SegmentInfo segment in source.segments.Values)
					{
						// Each entry gets the segment's position in the dictionary's value order,
						// counted from 0 for every source, and then its offset, length and end.
						segmentText = (string)ConcatStrings(segmentText, FormatStringArray(StringLookup.GetString(4852), new object[4]
						{
							segmentIndex,
							segment.SegmentOffset,
							segment.SegmentLength,
							segment.SegmentEnd
						}));
						segmentIndex++;
					}
					// Formatting with an empty argument array only turns doubled braces into
					// single ones; a placeholder in that text would throw FormatException. The
					// target path has lookup 1512 replaced by lookup 1518.
					if (!StoreScriptExchange(scriptWriter, storage, ConcatStrings(segmentText, FormatStringArray(ConcatStrings(StringLookup.GetString(414), tableName, StringLookup.GetString(1182)), new object[0]), ReplaceText(source.TargetPath, StringLookup.GetString(1512), StringLookup.GetString(1518)), StringLookup.GetString(1526))))
					{
						return false;
					}
				}
			}
			return StoreScriptExchange(scriptWriter, storage, StringLookup.GetString(1580));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool AddTableWriteSequence(ref List<IExchangeStorage> storages, TableCatalog catalog, string fileName, string tableName, uint firstBlockSize, uint secondBlockSize)
		{
			RangeAllocator allocator;
			List<SegmentIndex.SourceEntry> sources;
			catalog.GetRangeLists(tableName, fileName, out allocator, out sources);
			if (CountRanges(allocator.ranges) <= 0 && CountSources(sources) <= 0)
			{
				return true;
			}
			IExchangeStorage storage = new CoExchangeStorageClass();
			storages.Add(storage);
			if (!StoreScriptExchange(scriptWriter, storage, StringLookup.GetString(354)))
			{
				return false;
			}
			// The order is the opposite of the read path: source events come first, then ranges.
			// The header event 414/450 is written here only when sources exist, and in the read
			// path only when ranges exist.
			if (CountSources(sources) > 0)
			{
				if (!StoreScriptExchange(scriptWriter, storage, ConcatStrings(StringLookup.GetString(414), tableName, StringLookup.GetString(450))))
				{
					return false;
				}
				foreach (SegmentIndex.SourceEntry source in sources)
				{
					foreach (SegmentIndex.SegmentInfo segment in source.segments.Values)
					{
						// One event per segment, formatted with the source path (1512 replaced by
						// 1518) and then the segment's end, length and offset, in that order.
						if (!StoreScriptExchange(scriptWriter, storage, FormatStringArray(ConcatStrings(StringLookup.GetString(414), tableName, StringLookup.GetString(1960)), new object[4]
						{
							ReplaceText(source.SourcePath, StringLookup.GetString(1512), StringLookup.GetString(1518)),
							segment.SegmentEnd,
							segment.SegmentLength,
							segment.SegmentOffset
						})))
						{
							return false;
						}
					}
				}
			}
			if (CountRanges(allocator.ranges) > 0)
			{
				// Each range gets two passes: lookup 2300 in firstBlockSize blocks, then lookup 2334
				// in secondBlockSize blocks.
				foreach (RangeAllocator.RangeEntry range in allocator.ranges)
				{
					// A zero firstBlockSize skips the first pass completely. Example: a
					// 65,536-byte range with blocks of 32768 and 4096 gives 2 events of lookup
					// 2300, then 16 of lookup 2334.
					if (firstBlockSize > 0u)
					{
						uint firstOffset = 0u;
						while (firstOffset < range.Length)
						{
							uint address = range.Start + firstOffset;
							uint chunk = range.Length - firstOffset;
							if (chunk >= firstBlockSize)
							{
								chunk = firstBlockSize;
							}
							if (!StoreScriptExchange(scriptWriter, storage, FormatString(ConcatStrings(StringLookup.GetString(2300), tableName, StringLookup.GetString(508)), address, chunk)))
							{
								return false;
							}
							firstOffset += chunk;
						}
					}
					// The second pass has no zero check, so secondBlockSize must be non-zero or
					// this loop never ends.
					uint secondOffset = 0u;
					while (secondOffset < range.Length)
					{
						uint address = range.Start + secondOffset;
						uint chunk = range.Length - secondOffset;
						if (chunk >= secondBlockSize)
						{
							chunk = secondBlockSize;
						}
						if (!StoreScriptExchange(scriptWriter, storage, FormatString(ConcatStrings(StringLookup.GetString(2334), tableName, StringLookup.GetString(508)), address, chunk)))
						{
							return false;
						}
						secondOffset += chunk;
					}
				}
			}
			return StoreScriptExchange(scriptWriter, storage, StringLookup.GetString(1580));
		}

		/// <summary>
		/// Forwards the error arguments to the base class's FireOnError; helper must be an
		/// ECUHelper and args a RallaRix.ErrorEventArgs.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RaiseError(object helper, object args)
		{
			((ECUHelper)helper).FireOnError((RallaRix.ErrorEventArgs)args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetProtocolResource()
		{
			// Supplies the protocol text that GetProtocolData returns.
			return Resources.M74Protocol();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetManagerProtocol(object protocolManager)
		{
			// Each of the next accessors takes the previous one's result: protocol manager, then
			// protocol, then script, then script host, whose Evaluate gets an expression string
			// and a double.
			return ((CarAPILib.IProtocolManager)protocolManager).Protocol;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetProtocolScript(object protocol)
		{
			return ((ECUConfiguratorLib.IProtocol)protocol).Script;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetScriptHost(object script)
		{
			return ((ECUConfiguratorLib.IScript)script).ScriptHost;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object EvaluateScript(object scriptHost, object expression, double value)
		{
			return ((ScriptAPILib.IScriptHost)scriptHost).Evaluate((string)expression, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ParseXml(object text)
		{
			// XDocument.Parse throws XmlException on malformed text.
			return XDocument.Parse((string)text);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetXmlRoot(object document)
		{
			return ((XDocument)document).Root;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ToXName(object name)
		{
			return (XName)(string)name;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetXmlAttribute(object element, object name)
		{
			// XElement.Attribute returns null when the attribute is missing, so passing that to
			// GetAttributeValue throws NullReferenceException.
			return ((XElement)element).Attribute((XName)name);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetAttributeValue(object attribute)
		{
			return ((XAttribute)attribute).Value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static uint ParseUInt32(object text, int fromBase)
		{
			// Convert.ToUInt32 accepts only bases 2, 8, 10 and 16, returns 0 for a null string,
			// accepts a "0x" prefix in base 16 and throws OverflowException past uint's range.
			return Convert.ToUInt32((string)text, fromBase);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddTable(object catalog, object tableName)
		{
			((TableCatalog)catalog).AddTable((string)tableName);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddColumn(object catalog, object tableName, object columnName, object columnValue, bool marked, bool selected, object suffix)
		{
			((TableCatalog)catalog).AddColumn((string)tableName, (string)columnName, (string)columnValue, marked, selected, (string)suffix);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ReserveContiguousRange(object catalog, object tableName, object columnName, object segmentName, uint offset, uint length, uint end)
		{
			((TableCatalog)catalog).ReserveContiguousRange((string)tableName, (string)columnName, (string)segmentName, offset, length, end);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetSegmentSize(object catalog, object columnName, object segmentName, uint size)
		{
			((TableCatalog)catalog).SetSegmentSize((string)columnName, (string)segmentName, size);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool ContainsTable(object catalog, object tableName)
		{
			return ((TableCatalog)catalog).ContainsTable((string)tableName);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetAllColumnFlags(object catalog, bool marked, bool selected)
		{
			((TableCatalog)catalog).SetAllColumnFlags(marked, selected);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetColumnFlags(object catalog, object columnName, bool marked, bool selected)
		{
			((TableCatalog)catalog).SetColumnFlags((string)columnName, marked, selected);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ShowCheckList(object utilities, object title, object caption, object columnWidths, object items, object checkedIndexes, bool multiSelect, object buttonText)
		{
			return ((ScriptAPILib.IScriptUtilities)utilities).ShowCheckList((string)title, (string)caption, columnWidths, items, checkedIndexes, multiSelect, (string)buttonText);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsNullOrEmptyString(object text)
		{
			// A non-string argument throws InvalidCastException instead of returning false.
			return string.IsNullOrEmpty((string)text);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object SplitString(object text, object separators)
		{
			// Split without options keeps empty entries, such as the empty piece between two
			// adjacent separators.
			return ((string)text).Split((char[])separators);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void FlagColumnsByName(object catalog, object columnNames)
		{
			((TableCatalog)catalog).FlagColumnsByName((string[])columnNames);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int CountRanges(object ranges)
		{
			// A null list casts without error, but reading Count then throws
			// NullReferenceException.
			return ((List<RangeAllocator.RangeEntry>)ranges).Count;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int CountSources(object sources)
		{
			return ((List<SegmentIndex.SourceEntry>)sources).Count;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool StoreScriptExchange(object writer, object storage, object scriptEvent)
		{
			// The writer's result decides whether each sequence builder carries on or returns
			// false at once.
			return ((ExchangeScriptWriter)writer).StoreScriptExchange((IExchangeStorage)storage, (string)scriptEvent);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatStrings(object first, object second, object third)
		{
			// string.Concat treats null pieces as empty strings.
			return string.Concat((string)first, (string)second, (string)third);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object FormatString(object format, object first, object second)
		{
			// The two values are boxed in the call, such as the uint address and chunk from the
			// block loops.
			return string.Format((string)format, first, second);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object FormatStringArray(object format, object args)
		{
			return string.Format((string)format, (object[])args);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatStrings(object first, object second)
		{
			return string.Concat((string)first, (string)second);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ReplaceText(object text, object oldValue, object newValue)
		{
			// string.Replace throws ArgumentException when oldValue is empty and
			// ArgumentNullException when it is null.
			return ((string)text).Replace((string)oldValue, (string)newValue);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatStrings(object first, object second, object third, object fourth)
		{
			return string.Concat((string)first, (string)second, (string)third, (string)fourth);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static long GetFileLength(object file)
		{
			// Length is read from disk when accessed and throws FileNotFoundException for a
			// missing file.
			return ((FileInfo)file).Length;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static DialogResult ShowMessageBox(object text)
		{
			// Shows a modal box that blocks until dismissed; GenerateWriteSequence ignores the
			// returned DialogResult.
			return MessageBox.Show((string)text);
		}
	}
}
