using System;
using System.Collections.Generic;
using CarExchangeStorageLib;
using CarAPILib;
using ScriptAPILib;
using ServiceAPILib;
using System.Windows.Forms;
using RallaRix;
using MSXML2;
using System.Security.Cryptography;
using RallaRix.Properties;
using ECUConfiguratorLib;
using IsoTpMessaging;
using StringResources;
using IExchangeStorage = CarExchangeStorageLib.IExchangeStorage;

namespace EcuProtocol
{
    class EcuWriteProtocol : ECUHelper
    {
        private object mco;

        public EcuWriteProtocol(ECUType ecuType) : base(ecuType)
        {
            // GM CAN unit: requests go out on 0x7E0 and the unit answers on 0x7E8.
            IsoTpExchangeSender sender = new IsoTpExchangeSender(ISOTPPacket_PacketType.ISOTPPacket_PacketType_Request, ISOTPPacket_TargetAddressType.ISOTPPacket_TargetAddressType_Physical);
            sender.SetSourceAddress(0x7E0);
            sender.SetTargetAddress(0x7E8);
            mco = sender;
        }

        public override ECUFunctions[] ecuFunctions
        {
            get
            {
                return new ECUFunctions[1] { ECUFunctions.Write };
            }
        }
        public override string GetProtocolData()
        {
            return Resources.M7_9_8Protocol();
        }
        public override bool GenerateWriteSequence(ref List<IExchangeStorage> mainSequence, byte[] slaveData, object exchangeParameters)
        {
            if (mainSequence != null)
            {
                bool retval = false;
                if (ecuType == ECUType.M7_9_8)
                {
                    retval = writeFuse(ref mainSequence, slaveData);
                    return retval;
                }
                return false;
            }
            return false;
        }

        private bool writeFuse(ref List<IExchangeStorage> mainSequence, byte[] slaveData)
        {
            if (mainSequence == null)
            {
                return false;
            }

            // 851968 is 0xD0000, so the image must span exactly address 0 through 0xCFFFF; every
            // region offset below indexes the image by its own device address.
            if (slaveData.Length != 851968)
            {
                MessageBox.Show(StringLookup.GetString(4090), StringLookup.GetString(4218));
                return false;
            }

            // Check whether the boot area holds anything other than 0xFF
            bool bootAreaUsed = false;
            // Any byte other than 0xFF in the scan means the boot area holds data; an all-0xFF
            // start counts as empty and never triggers the question.
            for (int i = 0; i < 32768; i++)
            {
                if (slaveData[i] != 0xFF)
                {
                    bootAreaUsed = true;
                    break;
                }
            }

            bool fullWrite = false;
            if (bootAreaUsed)
            {
                // A full write happens only when the boot area holds data and the answer is
                // anything other than Yes; otherwise only 0xA0000-0xBFFFF is written.
                if (DialogResult.Yes != MessageBox.Show(StringLookup.GetString(4234), StringLookup.GetString(4292), MessageBoxButtons.YesNo))
                {
                    fullWrite = true;
                }
            }

            // All commands go into this single storage entry, the one added to the list here.
            mainSequence.Add(new CoExchangeStorageClass());
            IExchangeStorage iData = mainSequence[mainSequence.Count - 1];

            // Regions are sent in a fixed order: 0x18000-0x9FFFF, then 0xC0000-0xCFFFF, then
            // 0xA0000-0xBFFFF, and the boot area last.
            if (fullWrite)
            {
                if (DevDataEraseInitiate(iData, 0x18000, 0x9FFFF, 10000))
                {
                    if (!DevBlockDataAppend(iData, 0x18000, 0x9FFFF, slaveData, 0x18000, 254))
                        return false;
                }
                else
                    return false;

                if (DevDataEraseInitiate(iData, 0xC0000, 0xCFFFF, 10000))
                {
                    if (!DevBlockDataAppend(iData, 0xC0000, 0xCFFFF, slaveData, 0xC0000, 254))
                        return false;
                }
                else
                    return false;
            }

            if (DevDataEraseInitiate(iData, 0xA0000, 0xBFFFF, 10000))
            {
                if (!DevBlockDataAppend(iData, 0xA0000, 0xBFFFF, slaveData, 0xA0000, 254))
                    return false;
            }
            else
                return false;

            if (fullWrite)
            {
                if (DevDataEraseInitiate(iData, 0, 32767, 10000))
                {
                    if (!DevBlockDataAppend(iData, 0, 32767, slaveData, 0, 254))
                        return false;
                }
                else
                    return false;
            }

            // The final command runs only after every region succeeded; any failure returns false
            // before it.
            return ValidateBlockDataChecksum(iData);
        }

        /// <summary>
        /// Fails for any range that CalcBlocksBootloader does not list, so callers must pass one of
        /// its exact address pairs.
        /// </summary>
        private bool DevDataEraseInitiate(IExchangeStorage storage, UInt32 AddrFirst, UInt32 AddrLast, double TimeOut)
        {

            ushort RemBlockSize;
            IScriptableExchangeData data = null;

            RemBlockSize = (ushort)0;
            if (!CalcBlocksBootloader(AddrFirst, AddrLast, ref RemBlockSize))
            {
                return false;
            }
            else
            {
                // The block number goes out high byte first; for block 256 that is 0x01 0x00, and
                // the high byte 0x01 is the expected reply.
                if (!SendStorageCommand(mco, storage, 0x31, new byte[] { GetByte(RemBlockSize, 1), GetByte(RemBlockSize, 0) }, new byte[] { GetByte(RemBlockSize, 1) }, true))
                {
                    return false;
                }
                else
                {
                    // The timeout is attached to the command just added, which is the last item in
                    // the storage.
                    data = (IScriptableExchangeData)storage.get_Items(storage.count - 1);
                    data.SetScriptEventByName(StringLookup.GetString(4316), StringLookup.GetString(4344) + TimeOut + StringLookup.GetString(4438));
                }
            }

            return true;
        }

        private bool DevBlockDataAppend(IExchangeStorage storage, UInt32 AddrFirst, UInt32 AddrLast, byte[] Data, UInt32 InitAddr, UInt32 MaxBlockCount)
        {
            UInt32 Length = 0;
            ushort BlockNumber = 0;
            int m_CalculatedBlockIndex = 0;
            UInt32 TransferSize = 0;

            // Inclusive range, e.g. 0x18000..0x9FFFF gives 0x88000 = 557056 bytes.
            Length = AddrLast - AddrFirst + 1;

            if (!CalcBlocksBootloader(AddrFirst, AddrLast, ref BlockNumber))
            {
                return false;
            }

            // 254 is the largest payload allowed per transfer command.
            if (MaxBlockCount == 0 || MaxBlockCount > 254)
            {
                return false;
            }

            // The start address and length each go out as three bytes, most significant first,
            // with a zero byte between them; every listed region fits in 24 bits.
            if (!SendStorageCommand(mco, storage, 0x34, new byte[] { GetByte(AddrFirst, 2), GetByte(AddrFirst, 1), GetByte(AddrFirst, 0), 0x00,
            GetByte(Length, 2), GetByte(Length, 1), GetByte(Length, 0) }, new byte[] { 0xFE }, false))
            {
                return false;
            }

            // With 254-byte chunks, 557056 bytes take 2193 full transfers plus one final 34-byte
            // transfer.
            while (m_CalculatedBlockIndex < Length)
            {
                TransferSize = Length - (UInt32)m_CalculatedBlockIndex;
                if (TransferSize > MaxBlockCount)
                {
                    TransferSize = MaxBlockCount;
                }

                byte[] TransferData = new byte[TransferSize];

                // InitAddr equals AddrFirst at every call here, so the image offset matches the
                // device address.
                Array.Copy(Data, InitAddr + m_CalculatedBlockIndex, TransferData, 0, TransferSize);

                if (!SendStorageCommand(mco, storage, 0x36, TransferData, new byte[] { }, false))
                {
                    return false;
                }

                m_CalculatedBlockIndex += (int)TransferSize;
            }

            if (!SendStorageCommand(mco, storage, 0x37, new byte[] { }, new byte[] { }, false))
            {
                return false;
            }
            return true;
        }

        private bool ValidateBlockDataChecksum(IExchangeStorage storage)
        {
            if (!SendStorageCommand(mco, storage, 0x11, new byte[] { 01 }, new byte[] { }, false))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Only these four exact ranges are accepted; the returned number is the block identifier
        /// sent in the erase command.
        /// </summary>
        private bool CalcBlocksBootloader(UInt32 AddrFirst, UInt32 AddrLast, ref ushort NumberOfBlocks)
        {
            if (0x0000 == AddrFirst && 0x7fff == AddrLast)
            {
                NumberOfBlocks = 0;
            }
            else if (0x18000 == AddrFirst && 0x9ffff == AddrLast)
            {
                NumberOfBlocks = 1;
            }
            else if (0xC0000 == AddrFirst && 0xCffff == AddrLast)
            {
                NumberOfBlocks = 2;
            }
            else if (0xA0000 == AddrFirst && 0xBffff == AddrLast)
            {
                NumberOfBlocks = 256;
            }
            else
            {
                return false;
            }
            return true;

        }

        internal static bool SendStorageCommand(object sender, IExchangeStorage storage, byte command, byte[] data, byte[] expectedResponse, bool flag)
        {
            return ((IsoTpExchangeSender)sender).Send(storage, command, data, expectedResponse, flag);
        }
    }
}
