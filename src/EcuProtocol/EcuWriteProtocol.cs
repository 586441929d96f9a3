/*
 * Builds a flash-write command sequence for one ECU type and sends it over ISO-TP with a sender
 * aimed at fixed request and response addresses. GenerateWriteSequence checks the ECU type, then
 * WriteFlash checks the image size and asks the user whether to write more than the middle region.
 * Each flash region goes through DevDataEraseInitiate and then DevBlockDataAppend. Both look up
 * the region's block number in CalcBlocksBootloader, and every command lands in one shared storage
 * entry through SendStorageCommand. A final command with argument 01 closes the sequence.
 */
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
    /// <summary>
    /// Offers only the Write function. It keeps one ISO-TP sender, built in the constructor, for
    /// every command it sends.
    /// </summary>
    class EcuWriteProtocol : ECUHelper
    {
        /// <summary>
        /// Typed as object but always holds the IsoTpExchangeSender set in the constructor;
        /// SendStorageCommand casts it back.
        /// </summary>
        private object exchangeSender;

        public EcuWriteProtocol(ECUType ecuType) : base(ecuType)
        {
            // GM CAN unit: requests go out on 0x7E0 and the unit answers on 0x7E8.
            IsoTpExchangeSender sender = new IsoTpExchangeSender(ISOTPPacket_PacketType.ISOTPPacket_PacketType_Request, ISOTPPacket_TargetAddressType.ISOTPPacket_TargetAddressType_Physical);
            sender.SetSourceAddress(0x7E0);
            sender.SetTargetAddress(0x7E8);
            exchangeSender = sender;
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
        /// <summary>
        /// Returns false without touching the list when it is null or when ecuType is anything
        /// other than M7_9_8.
        /// </summary>
        public override bool GenerateWriteSequence(ref List<IExchangeStorage> mainSequence, byte[] image, object fileName)
        {
            if (mainSequence != null)
            {
                if (ecuType == ECUType.M7_9_8)
                {
                    return WriteFlash(ref mainSequence, image);
                }
                return false;
            }
            return false;
        }

        private bool WriteFlash(ref List<IExchangeStorage> mainSequence, byte[] image)
        {
            if (mainSequence == null)
            {
                return false;
            }

            // 851968 is 0xD0000, so the image must span device addresses 0 through 0xCFFFF
            // exactly, because each region below copies from the matching image offset.
            if (image.Length != 851968)
            {
                MessageBox.Show(StringLookup.GetString(4090), StringLookup.GetString(4218));
                return false;
            }

            // Check whether the boot area holds anything other than 0xFF
            bool bootAreaUsed = false;
            // 32768 bytes is the range 0 to 0x7FFF, the same range written last as block 0.
            for (int i = 0; i < 32768; i++)
            {
                if (image[i] != 0xFF)
                {
                    bootAreaUsed = true;
                    break;
                }
            }

            bool fullWrite = false;
            if (bootAreaUsed)
            {
                // Any answer other than Yes sets fullWrite. If the boot range is all 0xFF, no
                // question is asked and only the 0xA0000–0xBFFFF region is written.
                if (DialogResult.Yes != MessageBox.Show(StringLookup.GetString(4234), StringLookup.GetString(4292), MessageBoxButtons.YesNo))
                {
                    fullWrite = true;
                }
            }

            // All commands go into this single storage entry, the one added to the list here.
            mainSequence.Add(new CoExchangeStorageClass());
            IExchangeStorage storage = mainSequence[mainSequence.Count - 1];

            // A full write goes 0x18000–0x9FFFF, then 0xC0000–0xCFFFF, then 0xA0000–0xBFFFF, and
            // the boot range 0–0x7FFF last. A failure at any step returns false at once, and the
            // commands already appended stay in storage.
            if (fullWrite)
            {
                if (DevDataEraseInitiate(storage, 0x18000, 0x9FFFF, 10000))
                {
                    if (!DevBlockDataAppend(storage, 0x18000, 0x9FFFF, image, 0x18000, 254))
                        return false;
                }
                else
                    return false;

                if (DevDataEraseInitiate(storage, 0xC0000, 0xCFFFF, 10000))
                {
                    if (!DevBlockDataAppend(storage, 0xC0000, 0xCFFFF, image, 0xC0000, 254))
                        return false;
                }
                else
                    return false;
            }

            if (DevDataEraseInitiate(storage, 0xA0000, 0xBFFFF, 10000))
            {
                if (!DevBlockDataAppend(storage, 0xA0000, 0xBFFFF, image, 0xA0000, 254))
                    return false;
            }
            else
                return false;

            if (fullWrite)
            {
                if (DevDataEraseInitiate(storage, 0, 32767, 10000))
                {
                    if (!DevBlockDataAppend(storage, 0, 32767, image, 0, 254))
                        return false;
                }
                else
                    return false;
            }

            // Reached only after every region succeeded. The result is whatever that final
            // command's send returns.
            return ValidateBlockDataChecksum(storage);
        }

        private bool DevDataEraseInitiate(IExchangeStorage storage, UInt32 addrFirst, UInt32 addrLast, double timeout)
        {

            ushort blockId;
            IScriptableExchangeData data = null;

            blockId = 0;
            // Only the four exact ranges in CalcBlocksBootloader are accepted; any other range
            // returns false before anything is sent.
            if (!CalcBlocksBootloader(addrFirst, addrLast, ref blockId))
            {
                return false;
            }
            else
            {
                // The block identifier goes out high byte first; for block 256 that is 0x01 0x00,
                // and the high byte 0x01 is the expected reply.
                if (!SendStorageCommand(exchangeSender, storage, 0x31, new byte[] { GetByte(blockId, 1), GetByte(blockId, 0) }, new byte[] { GetByte(blockId, 1) }, true))
                {
                    return false;
                }
                else
                {
                    // Takes the newest item in storage, the one the 0x31 command just produced,
                    // and attaches a script event whose text has the timeout in milliseconds
                    // between two looked-up strings.
                    data = (IScriptableExchangeData)storage.get_Items(storage.count - 1);
                    data.SetScriptEventByName(StringLookup.GetString(4316), StringLookup.GetString(4344) + timeout + StringLookup.GetString(4438));
                }
            }

            return true;
        }

        private bool DevBlockDataAppend(IExchangeStorage storage, UInt32 addrFirst, UInt32 addrLast, byte[] data, UInt32 initAddr, UInt32 maxTransferSize)
        {
            UInt32 length = 0;
            ushort blockId = 0;
            int offset = 0;
            UInt32 transferSize = 0;

            // The range is inclusive, so 0xA0000–0xBFFFF gives 0x20000 (131072) bytes.
            length = addrLast - addrFirst + 1;

            if (!CalcBlocksBootloader(addrFirst, addrLast, ref blockId))
            {
                return false;
            }

            // Every caller here passes 254, so this only rejects 0 and values above 254.
            if (maxTransferSize == 0 || maxTransferSize > 254)
            {
                return false;
            }

            // Payload is three address bytes, a 0x00, then three length bytes. The single expected
            // reply byte is 0xFE, and this command is not scriptable.
            if (!SendStorageCommand(exchangeSender, storage, 0x34, new byte[] { GetByte(addrFirst, 2), GetByte(addrFirst, 1), GetByte(addrFirst, 0), 0x00,
            GetByte(length, 2), GetByte(length, 1), GetByte(length, 0) }, new byte[] { 0xFE }, false))
            {
                return false;
            }

            // Splits the region into chunks of at most maxTransferSize bytes. For 131072 bytes at
            // 254 that is 516 full chunks plus one of 8, so 517 commands of 0x36.
            while (offset < length)
            {
                transferSize = length - (UInt32)offset;
                if (transferSize > maxTransferSize)
                {
                    transferSize = maxTransferSize;
                }

                byte[] transferData = new byte[transferSize];

                // initAddr equals addrFirst at every call here, so the image offset matches the
                // device address.
                Array.Copy(data, initAddr + offset, transferData, 0, transferSize);

                if (!SendStorageCommand(exchangeSender, storage, 0x36, transferData, new byte[] { }, false))
                {
                    return false;
                }

                offset += (int)transferSize;
            }

            // Sent once after the last chunk, with no data and no expected reply bytes.
            if (!SendStorageCommand(exchangeSender, storage, 0x37, new byte[] { }, new byte[] { }, false))
            {
                return false;
            }
            return true;
        }

        private bool ValidateBlockDataChecksum(IExchangeStorage storage)
        {
            // Sends 0x11 with the single byte 01 and expects no reply bytes.
            if (!SendStorageCommand(exchangeSender, storage, 0x11, new byte[] { 01 }, new byte[] { }, false))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Maps each fixed address range to its block number: boot 0–0x7FFF is 0, 0x18000 is 1,
        /// 0xC0000 is 2 and 0xA0000 is 256. Both ends must match exactly.
        /// </summary>
        private bool CalcBlocksBootloader(UInt32 addrFirst, UInt32 addrLast, ref ushort blockId)
        {
            if (0x0000 == addrFirst && 0x7fff == addrLast)
            {
                blockId = 0;
            }
            else if (0x18000 == addrFirst && 0x9ffff == addrLast)
            {
                blockId = 1;
            }
            else if (0xC0000 == addrFirst && 0xCffff == addrLast)
            {
                blockId = 2;
            }
            else if (0xA0000 == addrFirst && 0xBffff == addrLast)
            {
                blockId = 256;
            }
            else
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Every command here goes through this helper, so all of them share one sender and its
        /// fixed addresses.
        /// </summary>
        internal static bool SendStorageCommand(object sender, IExchangeStorage storage, byte command, byte[] data, byte[] expectedResponse, bool scriptable)
        {
            return ((IsoTpExchangeSender)sender).Send(storage, command, data, expectedResponse, scriptable);
        }
    }
}
