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
			this.exchangeSender = new Kwp2000ExchangeSender(KWP2000Packet_PacketType.KWP2000Packet_PacketType_Request);
		}

		public override ECUFunctions[] ecuFunctions
		{
			get
			{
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
		/// reads, and the final one carries the range and the caller's string. __callResultDelegate
		/// must be a string, or the cast near the end throws.
		/// </summary>
		public override bool GenerateReadSequence(ref List<IExchangeStorage> @requests, object __callResultDelegate)
		{
			if (@requests == null)
			{
				return false;
			}
			uint startAddress = 0U;
			// Block reads always begin here, even when startAddress stays 0. startAddress and
			// endAddress only feed the reported range and the loop bound.
			uint readStart = 32768U;
			uint endAddress = 262143U;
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
			@requests.Add(exchangeStorage);
			if (!CarEcuProtocolHelper.TransportRead(this.exchangeSender, exchangeStorage, 62, new byte[0], new byte[0], true))
			{
				return false;
			}
			IScriptableExchangeData scriptableExchangeData = (IScriptableExchangeData)exchangeStorage.get_Items(exchangeStorage.count - 1U);
			scriptableExchangeData.SetScriptEventByName(StringLookup.GetString(4316), StringLookup.GetString(19590) + rangeText + StringLookup.GetString(19616));
			uint num = readStart;
			while (num <= endAddress)
			{
				byte b = 48;
				// Trims the last block so the read never passes endAddress. The loop only runs
				// while num <= endAddress, so the subtraction cannot wrap.
				if (endAddress + 1U - num < b)
				{
					b = (byte)(endAddress + 1U - num);
				}
				// Steps of 48 from 32768 land exactly on 49136 (341 blocks later). Only 16 bytes
				// are read there, so the next block starts at 49152.
				if (num == 49136U)
				{
					b = 16;
				}
				// From 49152, 341 more 48-byte steps land exactly on 65520. The 16 bytes
				// 65520..65535 are never read; the loop jumps to 65536.
				if (num == 65520U)
				{
					num += 16U;
					continue;
				}
				// Frame layout: channel byte 128 (ReadMemory), three address bytes, then the
				// length.
				byte[] array = new byte[5];
				array[0] = 128;
				array[1] = GetByte(num, 2);
				array[2] = GetByte(num, 1);
				array[3] = GetByte(num, 0);
				array[4] = b;
				byte[] array2 = new byte[array.Length + b + 2];
				for (int i = 0; i < array2.Length; i++)
				{
					array2[i] = (i < array.Length) ? array[i] : (byte)0;
				}
				byte[] array3 = new byte[array2.Length];
				for (int j = 0; j < array3.Length; j++)
				{
					array3[j] = (j < array.Length) ? (byte)255 : (byte)0;
				}
				if (!CarEcuProtocolHelper.TransportWrite(this.exchangeSender, exchangeStorage, 53, array, array2, array3, true))
				{
					return false;
				}
				IScriptableExchangeData scriptableExchangeData2 = (IScriptableExchangeData)exchangeStorage.get_Items(exchangeStorage.count - 1U);
				scriptableExchangeData2.SetScriptEventByName(StringLookup.GetString(7642), string.Concat(new string[]
				{
					StringLookup.GetString(19624),
					string.Format(StringLookup.GetString(5480), num),
					StringLookup.GetString(19662),
					string.Format(StringLookup.GetString(5480), b),
					StringLookup.GetString(19732)
				}));
				num += b;
			}
			if (!CarEcuProtocolHelper.TransportRead(this.exchangeSender, exchangeStorage, 62, new byte[0], new byte[0], true))
			{
				return false;
			}
			IScriptableExchangeData scriptableExchangeData3 = (IScriptableExchangeData)exchangeStorage.get_Items(exchangeStorage.count - 1U);
			scriptableExchangeData3.SetScriptEventByName(StringLookup.GetString(4316), string.Concat(new string[]
			{
				StringLookup.GetString(19740),
				string.Format(StringLookup.GetString(5480), startAddress),
				StringLookup.GetString(19780),
				string.Format(StringLookup.GetString(5480), endAddress - startAddress + 1U),
				StringLookup.GetString(19788),
				((string)__callResultDelegate).Replace(StringLookup.GetString(1512), StringLookup.GetString(1518)),
				StringLookup.GetString(19798)
			}));
			return true;
		}

		public override bool GenerateWriteSequence(ref List<IExchangeStorage> @requests, byte[] newData, object __callResultDelegate)
		{
			if (@requests == null)
			{
				return false;
			}
			bool hasProgram = false;
			// A full program image is only recognised when it is exactly 262144 bytes and has at
			// least one non-0xFF byte in 32768..65519.
			if (newData.Length == 262144)
			{
				int item = 32768;
				while (item < 65520)
				{
					if (newData[item] != 255)
					{
						hasProgram = true;
						break;
					}
					item++;
				}
			}
			// A short image of 32752..32768 bytes is taken as the low-flash area alone, and it is
			// written from offset 0.
			bool rollback = newData.Length >= 32752 && newData.Length <= 32768;
			if (!hasProgram && !rollback)
			{
				MessageBox.Show(StringLookup.GetString(19808), StringLookup.GetString(4218));
				return false;
			}
			// Answering Yes skips the high-flash write. Any other answer writes high flash first,
			// then goes on to low flash.
			if (hasProgram && DialogResult.Yes != MessageBox.Show(StringLookup.GetString(4234), StringLookup.GetString(4292), MessageBoxButtons.YesNo))
			{
				if (!this.ConnectStorageDevice(ref @requests, newData, __callResultDelegate))
				{
					return false;
				}
			}
			// Low flash, the completion routine and the config block follow in that order. Each
			// step is queued only if the one before it was queued.
			return this.TryConnectDevice(ref @requests, newData, rollback, __callResultDelegate);
		}

		public bool ConnectStorageDevice(ref List<IExchangeStorage> @requests, byte[] newData, object __callResultDelegate)
		{
			IExchangeStorage exchangeStorage = new CoExchangeStorageClass();
			@requests.Add(exchangeStorage);
			if (!this.EraseChannel(exchangeStorage, CarEcuProtocolHelper.CommChannel.HighFlash, 15000.0))
			{
				return false;
			}
			// Covers 65536..262143: 196608 bytes, which is exactly 4096 blocks of 48. Image
			// offsets match the addresses.
			return this.WriteBlocks(exchangeStorage, CarEcuProtocolHelper.CommChannel.HighFlash, 65536U, 262143U, newData, 65536U, 48U, false);
		}

		public bool TryConnectDevice(ref List<IExchangeStorage> @requests, byte[] newData, bool rollback, object __callResultDelegate)
		{
			IExchangeStorage exchangeStorage = new CoExchangeStorageClass();
			@requests.Add(exchangeStorage);
			if (!this.EraseChannel(exchangeStorage, CarEcuProtocolHelper.CommChannel.LowFlash, 15000.0))
			{
				return false;
			}
			// Covers 32768..65519: 32752 bytes, which is 682 blocks of 48 and a last block of 16.
			if (!this.WriteBlocks(exchangeStorage, CarEcuProtocolHelper.CommChannel.LowFlash, 32768U, 65519U, newData, (uint)((!rollback) ? 32768 : 0), 48U, false))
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
		private bool EraseChannel(IExchangeStorage taskRequest, CarEcuProtocolHelper.CommChannel channel, double timeout)
		{
			if (!CarEcuProtocolHelper.TransportRead(this.exchangeSender, taskRequest, 49, new byte[]
			{
				(byte)channel
			}, new byte[]
			{
				(byte)channel
			}, true))
			{
				return false;
			}
			IScriptableExchangeData scriptableExchangeData = (IScriptableExchangeData)taskRequest.get_Items(taskRequest.count - 1U);
			scriptableExchangeData.SetScriptEventByName(StringLookup.GetString(4316), StringLookup.GetString(4344) + timeout + StringLookup.GetString(4438));
			return true;
		}

		private bool WriteConfigBlock(IExchangeStorage taskRequest)
		{
			// All zeros, so the 0xFF skip never drops this block and it is always sent.
			byte[] array = new byte[48];
			if (!this.WriteBlocks(taskRequest, CarEcuProtocolHelper.CommChannel.Configuration, 0U, 47U, array, 0U, 48U, true))
			{
				return false;
			}
			IScriptableExchangeData scriptableExchangeData = (IScriptableExchangeData)taskRequest.get_Items(taskRequest.count - 1U);
			scriptableExchangeData.SetScriptEventByName(StringLookup.GetString(4316), StringLookup.GetString(20164));
			scriptableExchangeData.SetScriptEventByName(StringLookup.GetString(7642), StringLookup.GetString(20220));
			scriptableExchangeData.SetScriptEventByName(StringLookup.GetString(4444), StringLookup.GetString(20220));
			return true;
		}

		private bool WriteBlocks(IExchangeStorage taskRequest, CarEcuProtocolHelper.CommChannel addr1, uint startaddr, uint endaddr, byte[] data, uint datastart, uint datalen, bool check)
		{
			uint num = endaddr - startaddr + 1U;
			// Only the three fixed areas pass. Any other range fails before anything is queued.
			if (!CarEcuProtocolHelper.IsValidRange(addr1, startaddr, endaddr))
			{
				return false;
			}
			// The length byte and the per-block buffer both assume 48-byte chunks.
			if (datalen != 48U)
			{
				return false;
			}
			uint num3 = 0U;
			while (num3 < num)
			{
				uint num2 = num - num3;
				if (num2 > datalen)
				{
					num2 = datalen;
				}
				bool hasData = false;
				uint num5 = 0U;
				while (num5 < num2)
				{
					// A block that is all 0xFF is treated as empty and no request is queued for
					// it. The offset still advances past it.
					if (data[datastart + num3 + num5] != 255)
					{
						hasData = true;
						break;
					}
					num5 += 1U;
				}
				if (hasData)
				{
					uint num4 = startaddr + num3;
					// 5 header bytes, up to 48 data bytes, and 2 CRC bytes.
					byte[] array = new byte[(long)((ulong)(7U + num2))];
					array[0] = (byte)addr1;
					array[1] = GetByte(num4, 2);
					array[2] = GetByte(num4, 1);
					array[3] = GetByte(num4, 0);
					array[4] = (byte)num2;
					Array.Copy(data, (long)((ulong)(num3 + datastart)), array, 5L, (long)((ulong)num2));
					// The CRC is first seeded over the service id 52, then run over the frame
					// without its last two bytes. The result is XORed with 0xFFFF and stored low
					// byte first.
					ushort value4 = CarEcuProtocolHelper.ComputeCrc(65535, new byte[]
					{
						52
					}, 1, 0);
					value4 = CarEcuProtocolHelper.ComputeCrc(value4, array, array.Length - 2, 65535);
					array[array.Length - 2] = GetByte(value4, 0);
					array[array.Length - 1] = GetByte(value4, 1);
					// The unit is expected to answer with a single byte, 2.
					if (!CarEcuProtocolHelper.TransportRead(this.exchangeSender, taskRequest, 52, array, new byte[]
					{
						2
					}, check))
					{
						return false;
					}
				}
				num3 += num2;
			}
			return true;
		}

		private bool RunCompletionRoutine(IExchangeStorage taskRequest)
		{
			// Sends {130, 0} and expects {130, 1} back. A second request {130, 1} follows with
			// result checking on.
			byte[] array = new byte[2];
			array[0] = 130;
			if (!CarEcuProtocolHelper.TransportRead(this.exchangeSender, taskRequest, 49, array, new byte[]
			{
				130,
				1
			}, false))
			{
				return false;
			}
			if (!CarEcuProtocolHelper.TransportRead(this.exchangeSender, taskRequest, 49, new byte[]
			{
				130,
				1
			}, new byte[0], true))
			{
				return false;
			}
			IScriptableExchangeData scriptableExchangeData = (IScriptableExchangeData)taskRequest.get_Items(taskRequest.count - 1U);
			scriptableExchangeData.SetScriptEventByName(StringLookup.GetString(7642), StringLookup.GetString(20114));
			return true;
		}

		private static bool IsValidRange(CarEcuProtocolHelper.CommChannel addrType, uint startaddr, uint endaddr)
		{
			bool result;
			// Reversed bounds are rejected before the area checks.
			if (startaddr > endaddr)
			{
				result = false;
			}
			else if (addrType == CarEcuProtocolHelper.CommChannel.HighFlash && startaddr == 65536U && endaddr == 262143U)
			{
				result = true;
			}
			else if (addrType == CarEcuProtocolHelper.CommChannel.LowFlash && startaddr == 32768U && endaddr == 65519U)
			{
				result = true;
			}
			else if (addrType == CarEcuProtocolHelper.CommChannel.Configuration && startaddr == 0U)
			{
				result = true;
			}
			else
			{
				Trace.WriteLine(StringLookup.GetString(4548));
				result = false;
			}
			return result;
		}

		private static ushort ComputeCrc(ushort InCRC, byte[] InPointerData, int InDatalength, ushort InPolynom)
		{
			ushort num = InCRC;
			// Refuses to read past the buffer instead of indexing out of range.
			bool flag = InPointerData.Length < InDatalength;
			if (flag)
			{
				throw new Exception(StringLookup.GetString(20268));
			}
			for (int i = 0; i < InDatalength; i++)
			{
				byte b = InPointerData[i];
				for (int j = 0; j < 8; j++)
				{
					// Bitwise, LSB-first CRC-16 with the reflected polynomial 0x8408. The final
					// parameter is only XORed onto the result; it is not used as the polynomial.
					if (((num ^ b) & 1) != 0)
					{
						num = (ushort)(num >> 1 ^ 33800);
					}
					else
					{
						num >>= 1;
					}
					b >>= 1;
				}
			}
			return (ushort)(num ^ InPolynom);
		}

		internal static bool TransportRead(object sender, IExchangeStorage storage, byte service, byte[] request, byte[] expected, bool check)
		{
			return ((Kwp2000ExchangeSender)sender).Send(storage, service, request, expected, check);
		}

		internal static bool TransportWrite(object sender, IExchangeStorage storage, byte service, byte[] request, byte[] expected, byte[] mask, bool check)
		{
			return ((Kwp2000ExchangeSender)sender).SendWithVerificationMask(storage, service, request, expected, mask, check);
		}

		private object exchangeSender;

		public enum CommChannel
		{
			ReadMemory = 128,
			LowFlash = 129,
			HighFlash = 130,
			Configuration = 131
		}
	}
}
