/*
 * Builds queued request sequences for reading and reprogramming one ECU's flash through a KWP2000
 * sender, without sending anything itself. Each sequence goes into a new exchange storage that is
 * appended to the caller's list. Script events are attached to the storage's latest item straight
 * after the send that queued it. Reads walk memory in 48-byte frames between two service-62
 * entries. Writes erase a flash channel with service 49 and write non-blank 48-byte blocks with a
 * CRC using service 52; for low flash they then add a completion routine and a configuration
 * block.
 */
using CarExchangeStorageLib;
using ExchangeTransport;
using RallaRix;
using StringResources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

namespace CarEcuProtocol
{
	internal partial class CarEcuProtocolHelper : ECUHelper
	{
		public CarEcuProtocolHelper(ECUType ecuType) : base(ecuType)
		{
			// The sender is held as object and cast back to Kwp2000ExchangeSender in Send and
			// SendWithVerificationMask, so it must stay that type.
			this.exchangeSender = new Kwp2000ExchangeSender(KWP2000Packet_PacketType.KWP2000Packet_PacketType_Request);
		}

		public override ECUFunctions[] ecuFunctions
		{
			get
			{
				// A new array is built on each get.
				return new ECUFunctions[]
				{
					ECUFunctions.Read,
					ECUFunctions.Write
				};
			}
		}

		public override string GetProtocolData()
		{
			return RallaRix.Properties.Resources.Ems3132Protocol();
		}

		/// <summary>
		/// Reads are queued, not sent here. The first and last service-62 entries bracket the block
		/// reads, and the final one carries the range and the file name. fileName
		/// must be a string, or the cast near the end throws.
		/// </summary>
		public override bool GenerateReadSequence(ref List<IExchangeStorage> requests, object fileName)
		{
			if (requests == null)
			{
				return false;
			}
			uint startAddress = 0U;
			// The block loop begins at readStart, while startAddress only enters the range text
			// and the closing event.
			uint readStart = 32768U;
			uint endAddress = 262143U;
			// Answering Yes narrows the range to 32768..65519, a length of 32752; otherwise the
			// text reports start 0 with length 262144.
			if (DialogResult.Yes == MessageBox.Show(StringLookup.GetString(19346), StringLookup.GetString(19406), MessageBoxButtons.YesNo))
			{
				startAddress = 32768U;
				endAddress = 65519U;
			}
			string rangeText = string.Concat(new string[]
			{
				StringLookup.GetString(19430),
				string.Format(StringLookup.GetString(5480), startAddress),
				StringLookup.GetString(19500),
				string.Format(StringLookup.GetString(5480), endAddress - startAddress + 1U),
				StringLookup.GetString(19562)
			});
			IExchangeStorage exchangeStorage = new CoExchangeStorageClass();
			requests.Add(exchangeStorage);
			// With an empty request and reply, this entry only opens the sequence and carries the
			// range text as a script event.
			if (!Send(this.exchangeSender, exchangeStorage, 62, new byte[0], new byte[0], true))
			{
				return false;
			}
			IScriptableExchangeData openingEntry = (IScriptableExchangeData)exchangeStorage.get_Items(exchangeStorage.count - 1U);
			openingEntry.SetScriptEventByName(StringLookup.GetString(4316), StringLookup.GetString(19590) + rangeText + StringLookup.GetString(19616));
			uint address = readStart;
			while (address <= endAddress)
			{
				byte blockLength = 48;
				// Trims the last block so the read never passes endAddress. The loop only runs
				// while address <= endAddress, so the subtraction cannot wrap.
				if (endAddress + 1U - address < blockLength)
				{
					blockLength = (byte)(endAddress + 1U - address);
				}
				// Stepping 48 bytes from 32768 lands exactly on 49136 after 341 blocks; that block
				// is cut to 16, so the next read starts at 49152.
				if (address == 49136U)
				{
					blockLength = 16;
				}
				// From 49152, another 341 blocks of 48 reach 65520, which is skipped by 16 to
				// 65536 with no frame queued. With the Yes range the loop ends there anyway, since
				// 65520 > 65519. Otherwise 65536..262143 is exactly 4096 full blocks.
				if (address == 65520U)
				{
					address += 16U;
					continue;
				}
				// Frame layout: channel byte ReadMemory (128), three address bytes, then the
				// length.
				byte[] request = new byte[5];
				request[0] = (byte)CommChannel.ReadMemory;
				request[1] = GetByte(address, 2);
				request[2] = GetByte(address, 1);
				request[3] = GetByte(address, 0);
				request[4] = blockLength;
				// The expected reply is the echoed 5-byte header, the data and 2 more bytes: 5 +
				// 48 + 2 = 55 for a full block. The mask is 255 over the header positions and 0
				// everywhere else.
				byte[] expectedResponse = new byte[request.Length + blockLength + 2];
				for (int i = 0; i < expectedResponse.Length; i++)
				{
					expectedResponse[i] = (i < request.Length) ? request[i] : (byte)0;
				}
				byte[] mask = new byte[expectedResponse.Length];
				for (int j = 0; j < mask.Length; j++)
				{
					mask[j] = (j < request.Length) ? (byte)255 : (byte)0;
				}
				if (!SendWithVerificationMask(this.exchangeSender, exchangeStorage, 53, request, expectedResponse, mask, true))
				{
					return false;
				}
				IScriptableExchangeData blockEntry = (IScriptableExchangeData)exchangeStorage.get_Items(exchangeStorage.count - 1U);
				blockEntry.SetScriptEventByName(StringLookup.GetString(7642), string.Concat(new string[]
				{
					StringLookup.GetString(19624),
					string.Format(StringLookup.GetString(5480), address),
					StringLookup.GetString(19662),
					string.Format(StringLookup.GetString(5480), blockLength),
					StringLookup.GetString(19732)
				}));
				address += blockLength;
			}
			if (!Send(this.exchangeSender, exchangeStorage, 62, new byte[0], new byte[0], true))
			{
				return false;
			}
			IScriptableExchangeData closingEntry = (IScriptableExchangeData)exchangeStorage.get_Items(exchangeStorage.count - 1U);
			closingEntry.SetScriptEventByName(StringLookup.GetString(4316), string.Concat(new string[]
			{
				StringLookup.GetString(19740),
				string.Format(StringLookup.GetString(5480), startAddress),
				StringLookup.GetString(19780),
				string.Format(StringLookup.GetString(5480), endAddress - startAddress + 1U),
				StringLookup.GetString(19788),
				((string)fileName).Replace(StringLookup.GetString(1512), StringLookup.GetString(1518)),
				StringLookup.GetString(19798)
			}));
			return true;
		}

		public override bool GenerateWriteSequence(ref List<IExchangeStorage> requests, byte[] newData, object fileName)
		{
			if (requests == null)
			{
				return false;
			}
			bool hasProgram = false;
			// Only a full 262144-byte image can count as having a program, and only if some byte
			// in 32768..65519 is not 255; an all-255 region counts as blank.
			if (newData.Length == 262144)
			{
				int offset = 32768;
				while (offset < 65520)
				{
					if (newData[offset] != 255)
					{
						hasProgram = true;
						break;
					}
					offset++;
				}
			}
			// A short image of 32752..32768 bytes is taken as the low-flash area alone, and it is
			// written from offset 0.
			bool lowFlashOnly = newData.Length >= 32752 && newData.Length <= 32768;
			if (!hasProgram && !lowFlashOnly)
			{
				MessageBox.Show(StringLookup.GetString(19808), StringLookup.GetString(4218));
				return false;
			}
			// High flash is queued, ahead of low flash, only when the image has a program and the
			// dialog answer is not Yes.
			if (hasProgram && DialogResult.Yes != MessageBox.Show(StringLookup.GetString(4234), StringLookup.GetString(4292), MessageBoxButtons.YesNo))
			{
				if (!this.WriteHighFlash(ref requests, newData, fileName))
				{
					return false;
				}
			}
			// A low-flash-only image is read from offset 0 and a full image from offset 32768, so
			// both reach the same target addresses.
			return this.WriteLowFlash(ref requests, newData, lowFlashOnly, fileName);
		}

		public bool WriteHighFlash(ref List<IExchangeStorage> requests, byte[] newData, object fileName)
		{
			IExchangeStorage exchangeStorage = new CoExchangeStorageClass();
			requests.Add(exchangeStorage);
			// The 15000.0 timeout goes into the erase entry's script event.
			if (!this.EraseChannel(exchangeStorage, CommChannel.HighFlash, 15000.0))
			{
				return false;
			}
			// Image bytes 65536..262143 go to the same addresses, so newData must be the full
			// 262144-byte image, which only the hasProgram path supplies.
			return this.WriteBlocks(exchangeStorage, CommChannel.HighFlash, 65536U, 262143U, newData, 65536U, 48U, false);
		}

		public bool WriteLowFlash(ref List<IExchangeStorage> requests, byte[] newData, bool lowFlashOnly, object fileName)
		{
			IExchangeStorage exchangeStorage = new CoExchangeStorageClass();
			requests.Add(exchangeStorage);
			if (!this.EraseChannel(exchangeStorage, CommChannel.LowFlash, 15000.0))
			{
				return false;
			}
			// Low flash spans 32752 bytes, which is exactly the smallest accepted low-flash-only
			// image, so offset 0 reads up to index 32751.
			if (!this.WriteBlocks(exchangeStorage, CommChannel.LowFlash, 32768U, 65519U, newData, (!lowFlashOnly) ? 32768U : 0U, 48U, false))
			{
				return false;
			}
			if (!this.RunCompletionRoutine(exchangeStorage))
			{
				return false;
			}
			if (!this.WriteConfigBlock(exchangeStorage))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Erases one flash channel: the channel number goes out with service 49 and comes back
		/// as the reply, and the erase timeout is attached to the request as a script event.
		/// </summary>
		private bool EraseChannel(IExchangeStorage storage, CommChannel channel, double timeout)
		{
			if (!Send(this.exchangeSender, storage, 49, new byte[]
			{
				(byte)channel
			}, new byte[]
			{
				(byte)channel
			}, true))
			{
				return false;
			}
			IScriptableExchangeData scriptableExchangeData = (IScriptableExchangeData)storage.get_Items(storage.count - 1U);
			// timeout is joined through its default string form, so 15000.0 appears as 15000.
			scriptableExchangeData.SetScriptEventByName(StringLookup.GetString(4316), StringLookup.GetString(4344) + timeout + StringLookup.GetString(4438));
			return true;
		}

		private bool WriteConfigBlock(IExchangeStorage storage)
		{
			// None of these 48 zero bytes is 255, so the blank-block skip in WriteBlocks never
			// drops this block, and exactly one write is queued.
			byte[] configData = new byte[48];
			if (!this.WriteBlocks(storage, CommChannel.Configuration, 0U, 47U, configData, 0U, 48U, true))
			{
				return false;
			}
			// scriptable is true in the call above, so the last item is that configuration write,
			// and it receives all three script events.
			IScriptableExchangeData scriptableExchangeData = (IScriptableExchangeData)storage.get_Items(storage.count - 1U);
			scriptableExchangeData.SetScriptEventByName(StringLookup.GetString(4316), StringLookup.GetString(20164));
			scriptableExchangeData.SetScriptEventByName(StringLookup.GetString(7642), StringLookup.GetString(20220));
			scriptableExchangeData.SetScriptEventByName(StringLookup.GetString(4444), StringLookup.GetString(20220));
			return true;
		}

		private bool WriteBlocks(IExchangeStorage storage, CommChannel channel, uint startAddress, uint endAddress, byte[] data, uint dataOffset, uint blockSize, bool scriptable)
		{
			// The range is inclusive: 32768..65519 gives 32752, which is 682 blocks of 48 plus a
			// final block of 16.
			uint totalLength = endAddress - startAddress + 1U;
			if (!IsValidRange(channel, startAddress, endAddress))
			{
				return false;
			}
			// Any block size other than 48 is refused, which keeps the byte cast of the length
			// below within range.
			if (blockSize != 48U)
			{
				return false;
			}
			uint position = 0U;
			while (position < totalLength)
			{
				uint blockLength = totalLength - position;
				if (blockLength > blockSize)
				{
					blockLength = blockSize;
				}
				bool hasData = false;
				uint index = 0U;
				while (index < blockLength)
				{
					// A block made entirely of 255 is treated as blank and nothing is sent for it;
					// position still moves past it.
					if (data[dataOffset + position + index] != 255)
					{
						hasData = true;
						break;
					}
					index += 1U;
				}
				if (hasData)
				{
					uint address = startAddress + position;
					// The frame is the channel, three address bytes, the length, the data and two
					// CRC bytes, so a full block is 7 + 48 = 55 bytes.
					byte[] request = new byte[7U + blockLength];
					request[0] = (byte)channel;
					request[1] = GetByte(address, 2);
					request[2] = GetByte(address, 1);
					request[3] = GetByte(address, 0);
					request[4] = (byte)blockLength;
					Array.Copy(data, position + dataOffset, request, 5L, blockLength);
					// The CRC first runs from 65535 over the single service byte 52 with no final
					// XOR. It then continues over the frame without its last two slots and is
					// XORed with 65535.
					ushort crc = ComputeCrc(65535, new byte[]
					{
						52
					}, 1, 0);
					crc = ComputeCrc(crc, request, request.Length - 2, 65535);
					request[request.Length - 2] = GetByte(crc, 0);
					request[request.Length - 1] = GetByte(crc, 1);
					// Each block write expects the one-byte reply 2.
					if (!Send(this.exchangeSender, storage, 52, request, new byte[]
					{
						2
					}, scriptable))
					{
						return false;
					}
				}
				position += blockLength;
			}
			return true;
		}

		private bool RunCompletionRoutine(IExchangeStorage storage)
		{
			// Sends {130, 0} and expects {130, 1} back. A second request {130, 1} follows as a
			// scriptable entry, which carries the script event set below.
			byte[] request = new byte[2];
			request[0] = 130;
			if (!Send(this.exchangeSender, storage, 49, request, new byte[]
			{
				130,
				1
			}, false))
			{
				return false;
			}
			if (!Send(this.exchangeSender, storage, 49, new byte[]
			{
				130,
				1
			}, new byte[0], true))
			{
				return false;
			}
			IScriptableExchangeData scriptableExchangeData = (IScriptableExchangeData)storage.get_Items(storage.count - 1U);
			scriptableExchangeData.SetScriptEventByName(StringLookup.GetString(7642), StringLookup.GetString(20114));
			return true;
		}

		/// <summary>
		/// Only the exact ranges used by the two flash writers pass; for the configuration channel
		/// only the start is checked. Anything else is traced and rejected.
		/// </summary>
		private static bool IsValidRange(CommChannel channel, uint startAddress, uint endAddress)
		{
			if (startAddress > endAddress)
			{
				return false;
			}
			else if (channel == CommChannel.HighFlash && startAddress == 65536U && endAddress == 262143U)
			{
				return true;
			}
			else if (channel == CommChannel.LowFlash && startAddress == 32768U && endAddress == 65519U)
			{
				return true;
			}
			else if (channel == CommChannel.Configuration && startAddress == 0U)
			{
				return true;
			}
			else
			{
				Trace.WriteLine(StringLookup.GetString(4548));
				return false;
			}
		}

		/// <summary>
		/// Each byte is fed in least significant bit first: when the low bits of crc and the byte
		/// differ, crc is shifted right and XORed with 33800, otherwise it is only shifted. Asking
		/// for more bytes than data holds throws.
		/// </summary>
		private static ushort ComputeCrc(ushort initialCrc, byte[] data, int length, ushort finalXor)
		{
			ushort crc = initialCrc;
			if (data.Length < length)
			{
				throw new Exception(StringLookup.GetString(20268));
			}
			for (int i = 0; i < length; i++)
			{
				byte dataByte = data[i];
				for (int j = 0; j < 8; j++)
				{
					if (((crc ^ dataByte) & 1) != 0)
					{
						crc = (ushort)(crc >> 1 ^ 33800);
					}
					else
					{
						crc >>= 1;
					}
					dataByte >>= 1;
				}
			}
			return (ushort)(crc ^ finalXor);
		}

		internal static bool Send(object sender, IExchangeStorage storage, byte service, byte[] request, byte[] expected, bool scriptable)
		{
			// An object of any other type than Kwp2000ExchangeSender makes this cast throw
			// InvalidCastException.
			return ((Kwp2000ExchangeSender)sender).Send(storage, service, request, expected, scriptable);
		}

		internal static bool SendWithVerificationMask(object sender, IExchangeStorage storage, byte service, byte[] request, byte[] expected, byte[] mask, bool scriptable)
		{
			return ((Kwp2000ExchangeSender)sender).SendWithVerificationMask(storage, service, request, expected, mask, scriptable);
		}

		private object exchangeSender;

		/// <summary>
		/// These values are the first byte of each read and write frame and the payload of the
		/// erase request.
		/// </summary>
		public enum CommChannel
		{
			ReadMemory = 128,
			LowFlash = 129,
			HighFlash = 130,
			Configuration = 131
		}
	}
}
