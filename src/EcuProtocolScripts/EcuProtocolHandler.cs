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
		private object scriptWriter;

		private object protocolContext;

		private object tableCatalog;

		private uint parameter1;

		private uint parameter2;

		private uint parameter3;

		private uint parameter4;

		private uint parameter5;

		private uint parameter6;

		private uint parameter7;

		/// <summary>
		/// Memory map of each Delphi type: lookup 64 from parameter1 with parameter2 bytes,
		/// lookup 5550 from parameter3 with parameter4 bytes, lookup 4708 from parameter5 with
		/// parameter6 bytes, and parameter7 the place of 5550 in a file of 64's span.
		/// </summary>
		public EcuProtocolHandler(ECUType ecuType) : base(ecuType)
		{
			this.scriptWriter = new ExchangeScriptWriter();
			this.tableCatalog = new TableCatalog();
			switch (ecuType)
			{
			case ECUType.Delphi_MR140:
			case ECUType.Delphi_MR140_Repair:
				this.parameter1 = 0x0u;
				this.parameter2 = 0x80000u;
				this.parameter3 = 0x10000u;
				this.parameter4 = 0x10000u;
				this.parameter5 = 0x0u;
				this.parameter6 = 0x10000u;
				this.parameter7 = 0x10000u;
				break;
			case ECUType.Delphi_HV240:
			case ECUType.Delphi_HV240_Repair:
				this.parameter1 = 0x0u;
				this.parameter2 = 0x100000u;
				this.parameter3 = 0x20000u;
				this.parameter4 = 0x20000u;
				this.parameter5 = 0x0u;
				this.parameter6 = 0x20000u;
				this.parameter7 = 0x20000u;
				break;
			case ECUType.Delphi_MT05_opdot2:
				this.parameter1 = 0x0u;
				this.parameter2 = 0x100000u;
				this.parameter3 = 0xE0000u;
				this.parameter4 = 0x20000u;
				this.parameter5 = 0x0u;
				this.parameter6 = 0x20000u;
				this.parameter7 = 0xE0000u;
				break;
			}
			NotifyStatus(this.tableCatalog, StringLookup.Get(64));
			SendCommand(this.tableCatalog, StringLookup.Get(64), StringLookup.Get(64), "", false, false, StringLookup.Get(64));
			SendCommand(this.tableCatalog, StringLookup.Get(64), StringLookup.Get(5550), "", false, false, StringLookup.Get(5550));
			SendCommand(this.tableCatalog, StringLookup.Get(64), StringLookup.Get(4708), "", false, false, StringLookup.Get(4708));
			SendBlockCommand(this.tableCatalog, StringLookup.Get(64), StringLookup.Get(64), StringLookup.Get(5498), this.parameter1, this.parameter2, 0u);
			SendBlockCommand(this.tableCatalog, StringLookup.Get(64), StringLookup.Get(5550), StringLookup.Get(104), this.parameter3, this.parameter4, 0u);
			SendBlockCommand(this.tableCatalog, StringLookup.Get(64), StringLookup.Get(4708), StringLookup.Get(5498), this.parameter5, this.parameter6, 0u);
		}

		public override ECUFunctions[] ecuFunctions
		{
			get
			{
				// The array has two slots but only the first is assigned. The second keeps the
				// default value of ECUFunctions.
				ECUFunctions[] functions = new ECUFunctions[2];
				functions[0] = ECUFunctions.Write;
				return functions;
			}
		}

		public override string GetProtocolData()
		{
			return (string)GetProtocolResource();
		}

		public override bool GenerateReadSequence(ref List<IExchangeStorage> exchanges, object parameter)
		{
			// A null list is rejected before any catalog state is changed.
			if (exchanges == null)
			{
				return false;
			}
			// The segment size, the segment flag and the column modes are set on the catalog
			// before its flagged columns are read. This way the checklist is built from the
			// updated state.
			SetParameterValue(this.tableCatalog, StringLookup.Get(5550), StringLookup.Get(104), 0u);
			SetFlag(this.tableCatalog, StringLookup.Get(4708), StringLookup.Get(5498), true);
			SetModes(this.tableCatalog, true, true);
			bool flag = false;
			uint[] array = null;
			// The flag and the array are filled by the catalog and decide the layout values passed
			// to the checklist. When the flag is false, one value (100) is passed; otherwise two
			// values (70 and 30) are passed.
			string[] array2 = ((TableCatalog)this.tableCatalog).GetFlaggedColumnNames(ref flag, ref array);
			uint[] input;
			if (!flag)
			{
				input = new uint[]
				{
					100u
				};
			}
			else
			{
				input = new uint[]
				{
					70u,
					30u
				};
			}
			CoScriptUtilities coScriptUtilities = new CoScriptUtilitiesClass();
			string text = (string)coScriptUtilities.ShowCheckList(StringLookup.Get(222), StringLookup.Get(268), input, array2, array, true, StringLookup.Get(348));
			// A null or empty result from the checklist ends the method with true and adds no
			// exchange. Otherwise the '|'-separated names are flagged before the sequence is built
			// from them.
			if (!string.IsNullOrEmpty(text))
			{
				((TableCatalog)this.tableCatalog).FlagColumnsByName(text.Split(new char[]
				{
					'|'
				}));
				// Here, parameter must be a string (or null) because of the cast. The block size
				// of 512 caps each chunk command in BuildExchangeSequence.
				return this.BuildExchangeSequence(ref exchanges, (TableCatalog)this.tableCatalog, (string)parameter, StringLookup.Get(64), 512u);
			}
			return true;
		}

		/// <summary>
		/// The file size picks the columns: the span of lookup 64 or of lookup 5550. Any other
		/// size shows both and fails. Repair types write lookup 4708 through its range, the
		/// others leave it to the scripts; only its flag changes, and the read sets it back.
		/// </summary>
		public override bool GenerateWriteSequence(ref List<IExchangeStorage> exchanges, byte[] data, object parameter)
		{
			if (exchanges == null)
			{
				return false;
			}
			bool repair = base.ecuType == ECUType.Delphi_MR140_Repair || base.ecuType == ECUType.Delphi_HV240_Repair;
			SetFlag(this.tableCatalog, StringLookup.Get(4708), StringLookup.Get(5498), repair);
			long length = GetFileLength(new FileInfo((string)parameter));
			SetModes(this.tableCatalog, false, false);
			if (length == this.parameter2)
			{
				SetFileFlags(this.tableCatalog, StringLookup.Get(64), true, true);
				SetFileFlags(this.tableCatalog, StringLookup.Get(5550), true, false);
				SetParameterValue(this.tableCatalog, StringLookup.Get(5550), StringLookup.Get(104), this.parameter7);
			}
			else if (length == this.parameter4)
			{
				SetFileFlags(this.tableCatalog, StringLookup.Get(5550), true, true);
				SetParameterValue(this.tableCatalog, StringLookup.Get(5550), StringLookup.Get(104), 0u);
			}
			else
			{
				ShowMessageBox(FormatThree(StringLookup.Get(10918), this.parameter2, this.parameter4));
				return false;
			}
			bool flag = false;
			uint[] array = null;
			string[] array2 = ((TableCatalog)this.tableCatalog).GetFlaggedColumnNames(ref flag, ref array);
			uint[] input = flag ? new uint[] { 70u, 30u } : new uint[] { 100u };
			string text = (string)ShowCheckListDialog(new CoScriptUtilitiesClass(), StringLookup.Get(1832), StringLookup.Get(1878), input, array2, array, true, StringLookup.Get(348));
			if (IsEmptyString(text))
			{
				return true;
			}
			AddLines(this.tableCatalog, SplitString(text, new char[] { '|' }));
			return this.BuildSegmentExchangeSequence(ref exchanges, (TableCatalog)this.tableCatalog, (string)parameter, StringLookup.Get(64), 512u);
		}

		private bool BuildExchangeSequence(ref List<IExchangeStorage> exchanges, TableCatalog catalog, string sourceName, string fileName, uint blockSize)
		{
			RangeAllocator allocator = null;
			List<SegmentIndex.SourceEntry> list = null;
			catalog.GetRangeLists(fileName, sourceName, out allocator, out list);
			// The storage is only created and added to exchanges when there is at least one range
			// or one source entry. With nothing to transfer, the method reports success and leaves
			// exchanges untouched.
			if (allocator.ranges.Count <= 0 && list.Count <= 0)
			{
				return true;
			}
			IExchangeStorage exchangeStorage = new CoExchangeStorageClass();
			// The storage is added before any script is stored. If a later CheckStorage fails, the
			// caller still holds a partly filled storage in exchanges.
			exchanges.Add(exchangeStorage);
			SetScriptEvent(exchangeStorage, StringLookup.Get(5608), StringLookup.Get(5644));
			// Every CheckStorage result is checked and the first failure returns false at once.
			// Later commands are then not written, so the script order inside a storage always
			// matches the order of these calls.
			if (!CheckStorage(this.scriptWriter, exchangeStorage, StringLookup.Get(5802)))
			{
				return false;
			}
			// In this builder the range commands come before the segment commands.
			// BuildSegmentExchangeSequence writes the segment commands first and the ranges after.
			if (allocator.ranges.Count > 0)
			{
				if (!CheckStorage(this.scriptWriter, exchangeStorage, StringLookup.Get(414) + fileName + StringLookup.Get(450)))
				{
					return false;
				}
				foreach (RangeAllocator.RangeEntry rangeEntry in allocator.ranges)
				{
					string command = string.Concat(new string[]
					{
						StringLookup.Get(5860),
						fileName,
						StringLookup.Get(5906),
						string.Format(StringLookup.Get(5954), rangeEntry.Start, rangeEntry.Length),
						StringLookup.Get(5990),
						fileName,
						StringLookup.Get(6180),
						string.Format(StringLookup.Get(6212), rangeEntry.Start, rangeEntry.Length - 1u),
						StringLookup.Get(6342)
					});
					if (!CheckStorage(this.scriptWriter, exchangeStorage, command))
					{
						return false;
					}
					uint num = 0u;
					// When Length is zero, no chunk commands are written for this range, though
					// its header command above still is.
					while (num < rangeEntry.Length)
					{
						uint address = rangeEntry.Start + num;
						uint num2 = rangeEntry.Length - num;
						// Each chunk is the smaller of what is left and blockSize, so the loop
						// ends exactly at Start + Length. For example, Length 1300 with blockSize
						// 512 gives chunks of 512, 512 and 276 at offsets 0, 512 and 1024.
						uint num3 = (num2 < blockSize) ? num2 : blockSize;
						if (!CheckStorage(this.scriptWriter, exchangeStorage, string.Format(StringLookup.Get(476) + fileName + StringLookup.Get(508), address, num3)))
						{
							return false;
						}
						num += num3;
					}
				}
			}
			foreach (SegmentIndex.SourceEntry sourceEntry in list)
			{
				string text = StringLookup.Get(598);
				int index = 0;
				// The index counts segments within one source entry only and restarts at 0 for the
				// next entry. It follows the enumeration order of the segments dictionary.
				foreach (SegmentIndex.SegmentInfo segmentInfo in sourceEntry.segments.Values)
				{
					text += string.Format(StringLookup.Get(4852), new object[]
					{
						index,
						segmentInfo.SegmentOffset,
						segmentInfo.SegmentLength,
						segmentInfo.SegmentEnd
					});
					index++;
				}
				// The target path is rewritten with a string replacement before it goes into the
				// command. The segment header accumulated in text is placed ahead of the
				// file-specific command.
				string command = text + string.Format(StringLookup.Get(414) + fileName + StringLookup.Get(1182), new object[0]) + sourceEntry.TargetPath.Replace(StringLookup.Get(1512), StringLookup.Get(1518)) + StringLookup.Get(1526);
				if (!CheckStorage(this.scriptWriter, exchangeStorage, command))
				{
					return false;
				}
			}
			return CheckStorage(this.scriptWriter, exchangeStorage, StringLookup.Get(1580));
		}

		private bool BuildSegmentExchangeSequence(ref List<IExchangeStorage> exchanges, TableCatalog catalog, string sourceName, string fileName, uint blockSize)
		{
			RangeAllocator allocator = null;
			List<SegmentIndex.SourceEntry> list = null;
			catalog.GetRangeLists(fileName, sourceName, out allocator, out list);
			// This uses the same empty check as BuildExchangeSequence. Nothing is added to
			// exchanges when there are no ranges and no source entries.
			if (allocator.ranges.Count <= 0 && list.Count <= 0)
			{
				return true;
			}
			IExchangeStorage exchangeStorage = new CoExchangeStorageClass();
			exchanges.Add(exchangeStorage);
			SetScriptEvent(exchangeStorage, StringLookup.Get(5608), StringLookup.Get(5644));
			if (!CheckStorage(this.scriptWriter, exchangeStorage, StringLookup.Get(6696)))
			{
				return false;
			}
			// The segment header command is only written when at least one source entry exists.
			// The range loop below runs regardless.
			if (list.Count > 0)
			{
				if (!CheckStorage(this.scriptWriter, exchangeStorage, StringLookup.Get(414) + fileName + StringLookup.Get(450)))
				{
					return false;
				}
				foreach (SegmentIndex.SourceEntry sourceEntry in list)
				{
					foreach (SegmentIndex.SegmentInfo segmentInfo in sourceEntry.segments.Values)
					{
						// Here the source path, not the target path, goes into the command. The
						// format arguments are End, Length and Offset, in that order.
						string command = string.Format(StringLookup.Get(414) + fileName + StringLookup.Get(6860), new object[]
						{
							sourceEntry.SourcePath.Replace(StringLookup.Get(1512), StringLookup.Get(1518)),
							segmentInfo.SegmentEnd,
							segmentInfo.SegmentLength,
							segmentInfo.SegmentOffset
						});
						if (!CheckStorage(this.scriptWriter, exchangeStorage, command))
						{
							return false;
						}
					}
				}
			}
			foreach (RangeAllocator.RangeEntry rangeEntry in allocator.ranges)
			{
				// One header command per range carries the full start and length, followed by
				// chunk commands of at most blockSize each.
				if (!CheckStorage(this.scriptWriter, exchangeStorage, string.Format(StringLookup.Get(2300) + fileName + StringLookup.Get(508), rangeEntry.Start, rangeEntry.Length)))
				{
					return false;
				}
				uint num = 0u;
				while (num < rangeEntry.Length)
				{
					uint address = rangeEntry.Start + num;
					uint num2 = rangeEntry.Length - num;
					uint num3 = (num2 < blockSize) ? num2 : blockSize;
					if (!CheckStorage(this.scriptWriter, exchangeStorage, string.Format(StringLookup.Get(2334) + fileName + StringLookup.Get(508), address, num3)))
					{
						return false;
					}
					num += num3;
				}
			}
			return CheckStorage(this.scriptWriter, exchangeStorage, StringLookup.Get(7034));
		}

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

		internal static object EvaluateScript(object host, object expression, double value)
		{
			return ((IScriptHost)host).Evaluate((string)expression, value);
		}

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
			// The explicit string-to-XName conversion throws on null.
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

		internal static uint ParseUInt32(object text, int fromBase)
		{
			// Convert.ToUInt32 accepts only bases 2, 8, 10 and 16. It throws on text that does not
			// fit that base or exceeds uint.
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

		internal static void NotifyStatus(object catalog, object name)
		{
			((TableCatalog)catalog).AddTable((string)name);
		}

		internal static void SendCommand(object catalog, object table, object column, object value, bool first, bool second, object extra)
		{
			((TableCatalog)catalog).AddColumn((string)table, (string)column, (string)value, first, second, (string)extra);
		}

		internal static void SendBlockCommand(object catalog, object table, object column, object value, uint start, uint length, uint step)
		{
			((TableCatalog)catalog).ReserveContiguousRange((string)table, (string)column, (string)value, start, length, step);
		}

		internal static void SetParameterValue(object catalog, object table, object segment, uint size)
		{
			((TableCatalog)catalog).SetSegmentSize((string)table, (string)segment, size);
		}

		internal static void SetFlag(object catalog, object table, object segment, bool flag)
		{
			((TableCatalog)catalog).SetSegmentFlag((string)table, (string)segment, flag);
		}

		internal static void SetModes(object catalog, bool first, bool second)
		{
			((TableCatalog)catalog).SetAllColumnFlags(first, second);
		}

		internal static object ShowCheckListDialog(object utilities, object title, object caption, object input, object items, object flags, bool multiple, object header)
		{
			return ((IScriptUtilities)utilities).ShowCheckList((string)title, (string)caption, input, items, flags, multiple, (string)header);
		}

		internal static bool IsEmptyString(object text)
		{
			return string.IsNullOrEmpty((string)text);
		}

		internal static object SplitString(object text, object separators)
		{
			return ((string)text).Split((char[])separators);
		}

		internal static void AddLines(object catalog, object names)
		{
			((TableCatalog)catalog).FlagColumnsByName((string[])names);
		}

		internal static int CountDataRanges(object ranges)
		{
			return ((List<RangeAllocator.RangeEntry>)ranges).Count;
		}

		internal static int CountModules(object entries)
		{
			return ((List<SegmentIndex.SourceEntry>)entries).Count;
		}

		internal static void SetScriptEvent(object storage, object name, object script)
		{
			((IExchangeStorage)storage).SetScriptEventByName((string)name, (string)script);
		}

		internal static bool CheckStorage(object writer, object storage, object script)
		{
			return ((ExchangeScriptWriter)writer).StoreScriptExchange((IExchangeStorage)storage, (string)script);
		}

		internal static object ConcatThree(object first, object second, object third)
		{
			return string.Concat((string)first, (string)second, (string)third);
		}

		internal static object FormatThree(object format, object first, object second)
		{
			return string.Format((string)format, first, second);
		}

		internal static object ConcatArray(object parts)
		{
			return string.Concat((string[])parts);
		}

		internal static object FormatWithArgs(object format, object arguments)
		{
			return string.Format((string)format, (object[])arguments);
		}

		internal static object ReplaceText(object text, object oldValue, object newValue)
		{
			return ((string)text).Replace((string)oldValue, (string)newValue);
		}

		internal static object ConcatFour(object first, object second, object third, object fourth)
		{
			return string.Concat((string)first, (string)second, (string)third, (string)fourth);
		}

		internal static long GetFileLength(object file)
		{
			return ((FileInfo)file).Length;
		}

		internal static void SetFileFlags(object catalog, object name, bool first, bool second)
		{
			((TableCatalog)catalog).SetColumnFlags((string)name, first, second);
		}

		internal static DialogResult ShowMessageBox(object text)
		{
			return MessageBox.Show((string)text);
		}
	}
}
