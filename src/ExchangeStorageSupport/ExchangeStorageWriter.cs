/*
 * Builds a scripted flash-write sequence for an ECU by appending one exchange storage to the
 * caller's list and filling it with commands through a single sender created in the constructor.
 * GenerateWriteSequence runs the steps in a fixed order: erase the whole address span, then for
 * each of two address windows write the data in chunks and verify it against a CRC-32 of the same
 * bytes. Each step first checks its range with IsValidRange, and any failed check or send stops
 * the chain with false. The static helpers cast their object arguments to the library types and
 * forward the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CarExchangeStorageLib;
using System.Diagnostics;
using StringResources;
using ExchangeTransport;
using RallaRix.Properties;

namespace ExchangeStorageSupport
{
	// Helper class for ECU communication
	internal class ExchangeStorageWriter : RallaRix.ECUHelper
	{
		// ECU functions supported by this vendor
		private object exchangeSender;

		public ExchangeStorageWriter(RallaRix.ECUHelper.ECUType ecuType) : base(ecuType)
		{
			// One sender, built for request packets, is shared by every erase, write and verify
			// step below.
			exchangeSender = new Kwp2000ExchangeSender(KWP2000Packet_PacketType.KWP2000Packet_PacketType_Request);
		}

		public override RallaRix.ECUHelper.ECUFunctions[] ecuFunctions
		{
			get
			{
				// Only writing is offered, and a new array is returned on each read.
				return new RallaRix.ECUHelper.ECUFunctions[] { RallaRix.ECUHelper.ECUFunctions.Write };
			}
		}

		// The ECU protocol definition
		public override string GetProtocolData()
		{
			return (string) GetProtocolResource();
		}

		public override bool GenerateWriteSequence(ref List<IExchangeStorage> sequence, byte[] data, object options)
		{
			if(sequence == null)
			{
				return false;
			}
			sequence.Add(new CoExchangeStorageClass());
			// Every step goes into the storage just added, the list's last one.
			IExchangeStorage storage = sequence[sequence.Count - 1];
			// Steps stop at the first failure, and entries already added stay in the storage,
			// which stays in the list.
			if(!EraseMemory(storage, 0u, 851967u, 15000.0))
			{
				return false;
			}
			// With blockSize 240, the range 0 to 32767 (32768 bytes) goes out as 136 chunks of 240
			// bytes and one chunk of 128.
			if(!WriteBlock(storage, 0u, 32767u, data, 0u, 240u))
			{
				return false;
			}
			if(!VerifyBlock(storage, 0u, 32767u, data, 0u))
			{
				return false;
			}
			// The second window reads data at the same offset as its address, so data must hold at
			// least 851968 bytes or the copy and the CRC throw.
			if(!WriteBlock(storage, 98304u, 851967u, data, 98304u, 240u))
			{
				return false;
			}
			return VerifyBlock(storage, 98304u, 851967u, data, 98304u);
		}

		private bool EraseMemory(IExchangeStorage storage, uint start, uint end, double timeout)
		{
			if(!IsValidRange(start, end))
			{
				return false;
			}
			byte[] request = new byte[7]
			{
				2,
				GetByte(start, 2),
				GetByte(start, 1),
				GetByte(start, 0),
				GetByte(end, 2),
				GetByte(end, 1),
				GetByte(end, 0)
			};
			// The leading 2 of the request is also the single expected response byte.
			if(!SendExchangeCommand(exchangeSender, storage, 49, request, new byte[1] { 2 }, true))
			{
				return false;
			}
			// The script event goes on the item the send just appended, found as the last one; the
			// timeout is concatenated as text, so 15000.0 becomes 15000.
			IScriptableExchangeData item = (IScriptableExchangeData) GetItem(storage, GetItemCount(storage) - 1u);
			SetScriptEvent(item, StringLookup.GetString(4316), JoinText(StringLookup.GetString(4344), timeout, StringLookup.GetString(4438)));
			if(!SendExchangeCommand(exchangeSender, storage, 51, new byte[1] { 2 }, new byte[1] { 2 }, true))
			{
				return false;
			}
			item = (IScriptableExchangeData) GetItem(storage, GetItemCount(storage) - 1u);
			SetScriptEvent(item, StringLookup.GetString(4444), StringLookup.GetString(4472));
			return true;
		}

		private bool WriteBlock(IExchangeStorage storage, uint start, uint end, byte[] data, uint dataOffset, uint blockSize)
		{
			// Length counts both endpoints, so 0 to 32767 gives 32768.
			uint length = end - start + 1u;
			if(!IsValidRange(start, end))
			{
				return false;
			}
			if(blockSize == 0u)
			{
				return false;
			}
			// Each chunk must hold 1 to 254 bytes.
			if(blockSize > 254u)
			{
				return false;
			}
			// Unlike the erase request, this one carries start and length rather than end, with a
			// zero byte between them.
			byte[] request = new byte[7]
			{
				GetByte(start, 2),
				GetByte(start, 1),
				GetByte(start, 0),
				0,
				GetByte(length, 2),
				GetByte(length, 1),
				GetByte(length, 0)
			};
			if(!SendExchangeCommand(exchangeSender, storage, 52, request, new byte[1] { 254 }, false))
			{
				return false;
			}
			int offset = 0;
			while(offset < length)
			{
				// The last chunk takes whatever remains, which is smaller than blockSize when
				// length is not a multiple of it.
				uint chunkSize = (uint) (length - offset);
				if(blockSize < chunkSize)
				{
					chunkSize = blockSize;
				}
				byte[] chunk = new byte[chunkSize];
				CopyBytes(data, offset + dataOffset, chunk, 0L, chunkSize);
				if(!SendExchangeCommand(exchangeSender, storage, 54, chunk, new byte[0], false))
				{
					return false;
				}
				offset += (int) chunkSize;
			}
			// An empty command 55 follows the last chunk.
			return SendExchangeCommand(exchangeSender, storage, 55, new byte[0], new byte[0], false);
		}

		private bool VerifyBlock(IExchangeStorage storage, uint start, uint end, byte[] data, uint dataOffset)
		{
			if(!IsValidRange(start, end))
			{
				return false;
			}
			// The CRC covers as many bytes as the range does, starting at dataOffset in the
			// caller's data.
			uint checksum = ComputeChecksum(data, dataOffset, end - start + 1u);
			byte[] request = new byte[11]
			{
				1,
				GetByte(start, 2),
				GetByte(start, 1),
				GetByte(start, 0),
				GetByte(end, 2),
				GetByte(end, 1),
				GetByte(end, 0),
				GetByte(checksum, 3),
				GetByte(checksum, 2),
				GetByte(checksum, 1),
				GetByte(checksum, 0)
			};
			// This is the same command 49 as in erasing, but with leading byte 1, which is also
			// the expected response, and with the four CRC bytes appended.
			if(!SendExchangeCommand(exchangeSender, storage, 49, request, new byte[1] { 1 }, false))
			{
				return false;
			}
			if(!SendExchangeCommand(exchangeSender, storage, 51, new byte[1] { 1 }, new byte[1] { 1 }, true))
			{
				return false;
			}
			IScriptableExchangeData item = (IScriptableExchangeData) GetItem(storage, GetItemCount(storage) - 1u);
			SetScriptEvent(item, StringLookup.GetString(4444), StringLookup.GetString(4472));
			return true;
		}

		private bool IsValidRange(uint start, uint end)
		{
			// Only the endpoints are tested: each must be below 32768 or at least 98304, and end
			// must be at most 851967. This lets the full span 0 to 851967 pass for erasing, while
			// 0 to 40000 fails because 40000 falls in the gap.
			if(start <= end && end <= 851967u)
			{
				bool startValid = start < 32768u || start >= 98304u;
				bool endValid = end < 32768u || end >= 98304u;
				if(startValid && endValid)
				{
					return true;
				}
			}
			LogTrace(StringLookup.GetString(4548));
			return false;
		}

		public static uint ComputeCrc32(object data, uint offset, uint length)
		{
			// Throws when data has fewer than offset + length elements, and the loop's cast
			// requires data to be a byte array.
			if(((Array) data).Length < offset + length)
			{
				throw new Exception(StringLookup.GetString(4582));
			}
			// The 256-entry table is rebuilt on every call, with each entry made by eight right
			// shifts and an XOR with the constant whenever the low bit is set.
			uint[] table = new uint[256];
			for(uint index = 0u; index < 256u; index++)
			{
				uint value = index;
				for(int bit = 8; bit > 0; bit--)
				{
					if((value & 1u) == 1u)
					{
						value = (value >> 1) ^ 3988292384u;
					}
					else
					{
						value >>= 1;
					}
				}
				table[index] = value;
			}
			// The register starts at all ones and is inverted at the end, and each byte picks its
			// table entry by XOR with the low byte of crc.
			uint crc = uint.MaxValue;
			for(uint position = 0u; position < length; position++)
			{
				crc = (crc >> 8) ^ table[((byte[]) data)[offset + position] ^ (crc & 0xFFu)];
			}
			return ~crc;
		}

		internal static void RaiseError(object helper, object args)
		{
			((RallaRix.ECUHelper) helper).FireOnError((RallaRix.ErrorEventArgs) args);
		}

		internal static object GetProtocolResource()
		{
			return RallaRix.Properties.Resources.GetProtocolDefinition();
		}

		internal static bool SendExchangeCommand(object sender, object storage, byte command, object request, object expectedResponse, bool waitForResponse)
		{
			// The casts throw InvalidCastException if an argument has another type.
			return ((Kwp2000ExchangeSender) sender).Send((IExchangeStorage) storage, command, (byte[]) request, (byte[]) expectedResponse, waitForResponse);
		}

		internal static uint GetItemCount(object storage)
		{
			return ((IExchangeStorage) storage).count;
		}

		internal static object GetItem(object storage, uint index)
		{
			return ((IExchangeStorage) storage).get_Items(index);
		}

		internal static object JoinText(object first, object second, object third)
		{
			return string.Concat(first, second, third);
		}

		internal static void SetScriptEvent(object item, object eventName, object script)
		{
			((IScriptableExchangeData) item).SetScriptEventByName((string) eventName, (string) script);
		}

		internal static void CopyBytes(object source, long sourceIndex, object destination, long destinationIndex, long length)
		{
			Array.Copy((Array) source, sourceIndex, (Array) destination, destinationIndex, length);
		}

		internal static uint ComputeChecksum(object data, uint offset, uint length)
		{
			return ComputeCrc32(data, offset, length);
		}

		internal static void LogTrace(object message)
		{
			Trace.WriteLine((string) message);
		}
	}
}
