/*
 * Builds flash-write request lists for several engine-unit variants. GenerateWriteSequence picks a
 * per-type generator by ecuType, and the generator appends exchange storages to the caller's list.
 * It then fills them with fixed address blocks through WriteBlock, which runs erase, download and
 * optional checksum steps. Each step passes its addresses through CheckAddressRange and appends
 * requests through AddRequest and CreateExchangeData. Several steps then reach back for the last
 * item in the storage to attach script events. Defining TRACE keeps the Trace.WriteLine calls
 * compiled in, and the static members at the end are thin wrappers that cast object arguments to
 * library interfaces.
 */
#define TRACE

namespace EcuWriteSequences
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using CarExchangeStorageLib;
    using RallaRix;
    using RallaRix.Properties;
    using StringResources;

    internal partial class WriteSequenceHelper : ECUHelper
    {
        /// <summary>
        /// The type passed to the base is the ecuType that GenerateWriteSequence later switches on.
        /// </summary>
        public WriteSequenceHelper(ECUType ecuType) : base(ecuType)
        {
        }

        /// <summary>
        /// A new one-element array is built on every read, so a caller that changes the array it
        /// gets does not change what the next read returns.
        /// </summary>
        public override ECUFunctions[] ecuFunctions
        {
            get
            {
                return new ECUFunctions[] { ECUFunctions.Write };
            }
        }

        /// <summary>
        /// Returns the same resource call as LoadProtocolResource further down.
        /// </summary>
        public override string GetProtocolData()
        {
            return Resources.Me17_9_7Protocol();
        }

        public override bool GenerateWriteSequence(ref List<IExchangeStorage> storages, byte[] data, object options)
        {
            // A null list fails before anything is added. A non-null list is only appended to,
            // never cleared, so storages already in it stay ahead of the new ones.
            if (storages == null)
                return false;

            // Any type without a case falls through to the final return false, with the list
            // unchanged.
            switch (this.ecuType)
            {
                case ECUType.ME17_9_7_UAZ_M_E3:
                    {
                        return this.GenerateUazMSequence(ref storages, data);
                    }

                case ECUType.ME17_9_7_UAZ_ME_E3:
                    {
                        return this.GenerateUazMeSequence(ref storages, data);
                    }

                case ECUType.ME17_9_7_UAZ_M_ME_E4:
                    {
                        return this.GenerateUazE4Sequence(ref storages, data);
                    }

                // Both of these types share one generator, so they get identical requests.
                case ECUType.ME17_9_7_VAZ:
                case ECUType.ME17_9_71:
                    {
                        return this.GenerateVazSequence(ref storages, data);
                    }
            }

            return false;
        }

        /// <summary>
        /// Writes three blocks into one storage in this order: 0xA0000000, 0xA0040000, then
        /// 0xA0020000. Each data offset equals its start address minus 0xA0000000, so data is read
        /// as an image of memory starting at 0xA0000000. The 0xA0040000 block therefore needs at
        /// least 0x100000 bytes of data.
        /// </summary>
        private bool GenerateVazSequence(ref List<IExchangeStorage> storages, byte[] data)
        {
            storages.Add(new CoExchangeStorageClass());
            // The blocks go into the storage just added, the list's last one.
            IExchangeStorage storage = storages[storages.Count - 1];

            // The first block that fails ends the method. The storage stays in the list holding
            // whatever requests were appended before the failure.
            if (!this.WriteBlock(storage, data,
                                 2684354560U, // start address 0xA0000000
                                 2684387327U, // end address 0xA0007FFF
                                 2684387327U, // download end address 0xA0007FFF
                                 data,
                                 0U,          // data offset 0x00000
                                 240U,        // packet size 0xF0
                                 true, false, 15000.0, 15000.0))
                return false;

            if (!this.WriteBlock(storage, data,
                                 2684616704U, // start address 0xA0040000
                                 2685403135U, // end address 0xA00FFFFF
                                 2685403135U, // download end address 0xA00FFFFF
                                 data,
                                 262144U,     // data offset 0x40000
                                 240U,        // packet size 0xF0
                                 true, false, 15000.0, 15000.0))
                return false;

            if (!this.WriteBlock(storage, data,
                                 2684485632U, // start address 0xA0020000
                                 2684616703U, // end address 0xA003FFFF
                                 2684616703U, // download end address 0xA003FFFF
                                 data,
                                 131072U,     // data offset 0x20000
                                 240U,        // packet size 0xF0
                                 true, false, 15000.0, 15000.0))
                return false;

            return true;
        }

        /// <summary>
        /// The arguments here match GenerateVazSequence block for block, so this type produces the
        /// same requests as the VAZ types.
        /// </summary>
        private bool GenerateUazMSequence(ref List<IExchangeStorage> storages, byte[] data)
        {
            storages.Add(new CoExchangeStorageClass());
            IExchangeStorage storage = storages[storages.Count - 1];

            if (!this.WriteBlock(storage, data,
                                 2684354560U, // start address 0xA0000000
                                 2684387327U, // end address 0xA0007FFF
                                 2684387327U, // download end address 0xA0007FFF
                                 data,
                                 0U,          // data offset 0x00000
                                 240U,        // packet size 0xF0
                                 true, false, 15000.0, 15000.0))
                return false;

            if (!this.WriteBlock(storage, data,
                                 2684616704U, // start address 0xA0040000
                                 2685403135U, // end address 0xA00FFFFF
                                 2685403135U, // download end address 0xA00FFFFF
                                 data,
                                 262144U,     // data offset 0x40000
                                 240U,        // packet size 0xF0
                                 true, false, 15000.0, 15000.0))
                return false;

            if (!this.WriteBlock(storage, data,
                                 2684485632U, // start address 0xA0020000
                                 2684616703U, // end address 0xA003FFFF
                                 2684616703U, // download end address 0xA003FFFF
                                 data,
                                 131072U,     // data offset 0x20000
                                 240U,        // packet size 0xF0
                                 true, false, 15000.0, 15000.0))
                return false;

            return true;
        }

        /// <summary>
        /// Four blocks go into one storage, and each passes verifyOption true, so VerifyRange masks
        /// every routine result.
        /// </summary>
        private bool GenerateUazMeSequence(ref List<IExchangeStorage> storages, byte[] data)
        {
            storages.Add(new CoExchangeStorageClass());
            IExchangeStorage storage = storages[storages.Count - 1];

            // The erase reaches 0xA0013FFF but the download and checksum stop at 0xA0012FFF. That
            // erases 0xC000 = 49152 bytes and writes 0xB000 = 45056, leaving the top 0x1000 = 4096
            // bytes erased but unwritten.
            if (!this.WriteBlock(storage, data,
                                 2684387328U, // start address 0xA0008000
                                 2684436479U, // end address 0xA0013FFF
                                 2684432383U, // download end address 0xA0012FFF
                                 data,
                                 32768U,      // data offset 0x08000
                                 240U,        // packet size 0xF0
                                 true, true, 15000.0, 15000.0))
                return false;

            if (!this.WriteBlock(storage, data,
                                 2684616704U, // start address 0xA0040000
                                 2685403135U, // end address 0xA00FFFFF
                                 2685403135U, // download end address 0xA00FFFFF
                                 data,
                                 262144U,     // data offset 0x40000
                                 240U,        // packet size 0xF0
                                 true, true, 15000.0, 15000.0))
                return false;

            if (!this.WriteBlock(storage, data,
                                 2684354560U, // start address 0xA0000000
                                 2684387327U, // end address 0xA0007FFF
                                 2684387327U, // download end address 0xA0007FFF
                                 data,
                                 0U,          // data offset 0x00000
                                 240U,        // packet size 0xF0
                                 true, true, 15000.0, 15000.0))
                return false;

            if (!this.WriteBlock(storage, data,
                                 2684485632U, // start address 0xA0020000
                                 2684616703U, // end address 0xA003FFFF
                                 2684616703U, // download end address 0xA003FFFF
                                 data,
                                 131072U,     // data offset 0x20000
                                 240U,        // packet size 0xF0
                                 true, true, 15000.0, 15000.0))
                return false;

            return true;
        }

        /// <summary>
        /// Unlike the other generators, this one adds a fresh storage before each block, giving
        /// four storages. The checksum timeout is 3000 while the erase timeout stays at 15000.
        /// </summary>
        private bool GenerateUazE4Sequence(ref List<IExchangeStorage> storages, byte[] data)
        {
            storages.Add(new CoExchangeStorageClass());

            // The storage is read back as the list's last entry, which is the one added just
            // above.
            if (!this.WriteBlock(storages[storages.Count - 1], data,
                                 2684387328U, // start address 0xA0008000
                                 2684436479U, // end address 0xA0013FFF
                                 2684436479U, // download end address 0xA0013FFF
                                 data,
                                 32768U,      // data offset 0x08000
                                 240U,        // packet size 0xF0
                                 true, false, 15000.0, 3000.0))
                return false;

            storages.Add(new CoExchangeStorageClass());

            if (!this.WriteBlock(storages[storages.Count - 1], data,
                                 2684354560U, // start address 0xA0000000
                                 2684387327U, // end address 0xA0007FFF
                                 2684387327U, // download end address 0xA0007FFF
                                 data,
                                 0U,          // data offset 0x00000
                                 240U,        // packet size 0xF0
                                 true, false, 15000.0, 3000.0))
                return false;

            storages.Add(new CoExchangeStorageClass());

            if (!this.WriteBlock(storages[storages.Count - 1], data,
                                 2684616704U, // start address 0xA0040000
                                 2685403135U, // end address 0xA00FFFFF
                                 2685403135U, // download end address 0xA00FFFFF
                                 data,
                                 262144U,     // data offset 0x40000
                                 240U,        // packet size 0xF0
                                 true, false, 15000.0, 3000.0))
                return false;

            storages.Add(new CoExchangeStorageClass());

            if (!this.WriteBlock(storages[storages.Count - 1], data,
                                 2684485632U, // start address 0xA0020000
                                 2684616703U, // end address 0xA003FFFF
                                 2684616703U, // download end address 0xA003FFFF
                                 data,
                                 131072U,     // data offset 0x20000
                                 240U,        // packet size 0xF0
                                 true, false, 15000.0, 3000.0))
                return false;

            return true;
        }

        /// <summary>
        /// The steps must stay in this order, because a download requires an erased range and the
        /// checksum reads the downloaded bytes. Verification spans startAddress to
        /// downloadEndAddress, not endAddress, so the CRC covers only the bytes actually written.
        /// All request bytes come from data and dataOffset.
        /// </summary>
        private bool WriteBlock(IExchangeStorage storage, byte[] data, uint startAddress, uint endAddress, uint downloadEndAddress, byte[] blockData, uint dataOffset, uint packetSize, bool verify, bool verifyOption, double eraseTimeout, double verifyTimeout)
        {
            if (!this.EraseRange(storage, startAddress, endAddress, eraseTimeout))
                return false;

            if (!this.DownloadRange(storage, startAddress, downloadEndAddress, data, dataOffset, packetSize))
                return false;

            // When verify is false the block counts as done once its download requests are queued.
            if (!verify)
                return true;

            if (!this.VerifyRange(storage, startAddress, downloadEndAddress, data, dataOffset, verifyOption, verifyTimeout))
                return false;

            return true;
        }

        private bool EraseRange(IExchangeStorage storage, uint startAddress, uint endAddress, double timeout)
        {
            IScriptableExchangeData item;

            if (!this.CheckAddressRange(startAddress, endAddress))
                return false;

            // The routine request starts with selector 0x02, then the start and end addresses. The
            // range check pins the top byte of both to 0xA0, so only byte positions 2, 1 and 0
            // vary and are sent. The expected response data is the same 0x02.
            if (!this.AddRequest(storage, 49, new byte[] { 0x02, GetByte(startAddress, 2), GetByte(startAddress, 1), GetByte(startAddress, 0), GetByte(endAddress, 2), GetByte(endAddress, 1), GetByte(endAddress, 0) }, new byte[] { 0x02 }, true))
                return false;

            // The cast holds only because the item just added was created with scriptable true,
            // which wraps it in a scriptable item.
            item = (IScriptableExchangeData)storage.get_Items(storage.count - 1U);
            // The timeout is spliced between two looked-up strings using default double
            // formatting, so 15000.0 becomes the text 15000.
            item.SetScriptEventByName(StringLookup.GetString(4316), StringLookup.GetString(4344) + timeout + StringLookup.GetString(4438));
            item.SetScriptEventByName(StringLookup.GetString(7642), StringLookup.GetString(9956));

            // A follow-up request with service 51 carries the same 0x02 selector and is also
            // scriptable, so the next line can attach an event to it.
            if (!this.AddRequest(storage, 51, new byte[] { 0x02 }, new byte[] { 0x02 }, true))
                return false;

            item = (IScriptableExchangeData)storage.get_Items(storage.count - 1U);
            item.SetScriptEventByName(StringLookup.GetString(4444), StringLookup.GetString(9990));

            return true;
        }

        private bool DownloadRange(IExchangeStorage storage, uint startAddress, uint endAddress, byte[] source, uint sourceOffset, uint packetSize)
        {
            uint length;
            long position;
            uint chunkSize;
            byte[] chunk;

            // For 0xA0000000 to 0xA0007FFF the length is 0x8000 = 32768 bytes.
            length = (endAddress - startAddress) + 1U;
            // This check passes start plus length, one past the last byte. A block ending at
            // 0xA0FFFFFF would check 0xA1000000 and fail.
            if (!this.CheckAddressRange(startAddress, startAddress + length))
                return false;

            // Each chunk becomes one request payload, so the packet size must be between 1 and 254
            // bytes.
            if ((packetSize == 0U) || (packetSize > 254U))
                return false;

            // The request payload is the three address bytes, a 0x00 byte, then the three length
            // bytes. The expected response data is 0xFE.
            if (!this.AddRequest(storage, 52, new byte[] { GetByte(startAddress, 2), GetByte(startAddress, 1), GetByte(startAddress, 0), 0x00, GetByte(length, 2), GetByte(length, 1), GetByte(length, 0) }, new byte[] { 0xFE }, false))
                return false;

            position = 0L;
            // Full packets are sent first, then a shorter remainder. For 32768 bytes at 240 per
            // packet, that is 136 chunks of 240 (32640 bytes) plus one chunk of 128, giving 137
            // requests.
            while (position < length)
            {
                chunkSize = (uint)(length - position);
                if (packetSize < chunkSize)
                    chunkSize = packetSize;

                chunk = new byte[chunkSize];
                // Array.Copy throws if source holds fewer than sourceOffset plus length bytes, so
                // a short image raises an exception here rather than returning false.
                Array.Copy(source, sourceOffset + position, chunk, 0L, chunkSize);
                // Data packets expect an empty response data array, which still sets a Response in
                // CreateExchangeData, whereas null would leave it unset.
                if (!this.AddRequest(storage, 54, chunk, new byte[] { }, false))
                    return false;

                position += chunkSize;
            }

            // A closing service 55 request with empty payload ends the transfer, after every chunk
            // has been queued.
            if (!this.AddRequest(storage, 55, new byte[] { }, new byte[] { }, false))
                return false;

            return true;
        }

        /// <summary>
        /// Checksum request as ExchangeStorageWriter.VerifyBlock sends it: 0x01, start and end address,
        /// then the CRC-32 of the downloaded bytes, each most significant first, and the routine
        /// result request. The timeout goes on the checksum request as EraseRange attaches its own.
        /// </summary>
        private bool VerifyRange(IExchangeStorage storage, uint startAddress, uint endAddress, byte[] data, uint dataOffset, bool verifyOption, double timeout)
        {
            IScriptableExchangeData item;
            uint checksum;

            if (!this.CheckAddressRange(startAddress, endAddress))
                return false;

            // The CRC runs over the same dataOffset and byte count that DownloadRange copied, so
            // both sides describe identical bytes.
            checksum = ExchangeStorageSupport.ExchangeStorageWriter.ComputeCrc32(data, dataOffset, (endAddress - startAddress) + 1U);
            if (!this.AddRequest(storage, 49, new byte[] { 0x01, GetByte(startAddress, 2), GetByte(startAddress, 1), GetByte(startAddress, 0), GetByte(endAddress, 2), GetByte(endAddress, 1), GetByte(endAddress, 0), GetByte(checksum, 3), GetByte(checksum, 2), GetByte(checksum, 1), GetByte(checksum, 0) }, new byte[] { 0x01 }, true))
                return false;

            item = (IScriptableExchangeData)storage.get_Items(storage.count - 1U);
            item.SetScriptEventByName(StringLookup.GetString(4316), StringLookup.GetString(4344) + timeout + StringLookup.GetString(4438));

            // Service 51 with selector 0x01 fetches the checksum routine's result. It is
            // scriptable so its item can take the mask and event below.
            if (!this.AddRequest(storage, 51, new byte[] { 0x01 }, new byte[] { 0x01 }, true))
                return false;

            item = (IScriptableExchangeData)storage.get_Items(storage.count - 1U);
            // With verifyOption the routine result is compared through a mask over its first byte.
            if (verifyOption)
                SetDataVerificationMask(GetResponse(GetExchangeData(item)), new byte[] { 0xFF });
            item.SetScriptEventByName(StringLookup.GetString(4444), StringLookup.GetString(9990));

            return true;
        }

        /// <summary>
        /// Sends service 17 with 0x01, expecting 0x01 back, then service 130. Passing null as its
        /// response means that exchange gets no Response at all.
        /// </summary>
        private bool ResetAndStopCommunication(IExchangeStorage storage)
        {
            if (!this.AddRequest(storage, 17, new byte[] { 0x01 }, new byte[] { 0x01 }, false))
                return false;

            if (!this.AddRequest(storage, 130, new byte[] { }, null, false))
                return false;

            return true;
        }

        /// <summary>
        /// Every path returns true, so the failure branches in callers are reached only if this
        /// changes. With scriptable true the exchange is wrapped in a scriptable item, which the
        /// later casts to IScriptableExchangeData rely on.
        /// </summary>
        private bool AddRequest(IExchangeStorage storage, byte serviceId, byte[] requestData, byte[] responseData, bool scriptable)
        {
            CoScriptableExchangeData item;
            if (scriptable)
            {
                item = new CoScriptableExchangeDataClass();
                item.exchangeData = this.CreateExchangeData(serviceId, requestData, responseData);
                storage.AddItem(item);
            }
            else
            {
                storage.AddItem(this.CreateExchangeData(serviceId, requestData, responseData));
            }

            return true;
        }

        private IExchangeData CreateExchangeData(byte serviceId, byte[] requestData, byte[] responseData)
        {
            // The request packet is always built, but it is attached only when requestData is
            // non-null.
            CoExchangeData exchange = new CoExchangeDataClass();
            CoKWP2000Packet request = new CoKWP2000PacketClass();
            CoKWP2000Packet response;
            request.KWP2000Type = KWP2000Packet_PacketType.KWP2000Packet_PacketType_Request;
            request.SID = serviceId;
            if (requestData != null)
            {
                request.data = requestData;
                exchange.Request = request;
            }

            if (responseData != null)
            {
                // The response is derived from the request so it matches the request's service,
                // and then its data is replaced with the expected bytes.
                response = (CoKWP2000Packet)request.CreateEmptyPositiveResponse();
                response.data = responseData;
                exchange.Response = response;
            }

            return exchange;
        }

        /// <summary>
        /// Both bounds are inclusive, so 0xA0000000 through 0xA0FFFFFF pass. Equal start and end
        /// also pass. A failure writes a looked-up message to the trace.
        /// </summary>
        private bool CheckAddressRange(uint startAddress, uint endAddress)
        {
            if ((startAddress > endAddress) ||
                (0xA0000000U > startAddress) || (0xA0000000U > endAddress) ||
                (startAddress > 0xA0FFFFFFU) || (endAddress > 0xA0FFFFFFU))
            {
                Trace.WriteLine(StringLookup.GetString(4548));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Throws InvalidCastException if helper is not an ECUHelper or args is not ErrorEventArgs.
        /// The same holds for the casts in every wrapper below.
        /// </summary>
        internal static void RaiseOnError(object helper, object args)
        {
            ((ECUHelper)helper).FireOnError((ErrorEventArgs)args);
        }

        /// <summary>
        /// Returns the same resource as GetProtocolData, without needing an instance.
        /// </summary>
        internal static object LoadProtocolResource()
        {
            return Resources.Me17_9_7Protocol();
        }

        /// <summary>
        /// Together with the next four wrappers, this walks protocol manager, priority sender,
        /// connection control, exchange, sequence executor and then script host, one property per
        /// call.
        /// </summary>
        internal static object GetPrioritySender(object protocolManager)
        {
            return ((CarAPILib.IProtocolManager)protocolManager).PrioritySender;
        }

        internal static object GetConnectionControl(object prioritySender)
        {
            return ((CarAPILib.IPrioritySender)prioritySender).ConnectionControl;
        }

        internal static object GetExchange(object connectionControl)
        {
            return ((CarAPILib.IConnectionControl)connectionControl).Exchange;
        }

        internal static object GetSequenceExecutor(object exchange)
        {
            return ((CarAPILib.IExchange)exchange).SequenceExecutor;
        }

        internal static object GetScriptHost(object sequenceExecutor)
        {
            return ((CarAPILib.ISequenceExecutor)sequenceExecutor).ScriptHost;
        }

        /// <summary>
        /// The expression is cast to string and evaluated by the script host with the given
        /// timeout.
        /// </summary>
        internal static object EvaluateScript(object scriptHost, object expression, double timeout)
        {
            return ((ScriptAPILib.IScriptHost)scriptHost).Evaluate((string)expression, timeout);
        }

        /// <summary>
        /// Counts and indexes are uint, as the last-item lookups elsewhere in this class use them.
        /// </summary>
        internal static uint GetItemCount(object storage)
        {
            return ((IExchangeStorage)storage).count;
        }

        internal static object GetItem(object storage, uint index)
        {
            return ((IExchangeStorage)storage).get_Items(index);
        }

        /// <summary>
        /// string.Concat treats null arguments as empty strings.
        /// </summary>
        internal static object ConcatStrings(object first, object second, object third)
        {
            return string.Concat(first, second, third);
        }

        internal static void SetScriptEvent(object item, object eventName, object script)
        {
            ((IScriptableExchangeData)item).SetScriptEventByName((string)eventName, (string)script);
        }

        /// <summary>
        /// Uses the long-index overload of Array.Copy, matching the long position kept in
        /// DownloadRange.
        /// </summary>
        internal static void CopyArray(object source, long sourceIndex, object destination, long destinationIndex, long length)
        {
            Array.Copy((Array)source, sourceIndex, (Array)destination, destinationIndex, length);
        }

        internal static object GetExchangeData(object item)
        {
            return ((IScriptableExchangeData)item).exchangeData;
        }

        /// <summary>
        /// This reads through the CarAPILib interface's lowercase response property, while
        /// SetResponse writes through the CarExchangeStorageLib one.
        /// </summary>
        internal static object GetResponse(object exchangeData)
        {
            return ((CarAPILib.IGeneralExchangeData)exchangeData).response;
        }

        /// <summary>
        /// VerifyRange uses this with a one-byte 0xFF mask on the routine result packet.
        /// </summary>
        internal static void SetDataVerificationMask(object packet, object mask)
        {
            ((CarAPILib.IKWP2000Packet)packet).IsEqualOption_DataVerificationMask = mask;
        }

        internal static void AddExchangeItem(object storage, object item)
        {
            ((IExchangeStorage)storage).AddItem((IExchangeData)item);
        }

        internal static void SetExchangeData(object item, object exchangeData)
        {
            ((IScriptableExchangeData)item).exchangeData = (IExchangeData)exchangeData;
        }

        /// <summary>
        /// These setters cast to the CarExchangeStorageLib packet interface, the same one
        /// CreateExchangeData fills.
        /// </summary>
        internal static void SetKwpPacketType(object packet, KWP2000Packet_PacketType packetType)
        {
            ((CarExchangeStorageLib.IKWP2000Packet)packet).KWP2000Type = packetType;
        }

        internal static void SetServiceId(object packet, byte serviceId)
        {
            ((CarExchangeStorageLib.IKWP2000Packet)packet).SID = serviceId;
        }

        internal static void SetPacketData(object packet, object data)
        {
            ((CarExchangeStorageLib.IKWP2000Packet)packet).data = data;
        }

        /// <summary>
        /// The packet is cast to IPacket, so any object that does not implement it fails here.
        /// </summary>
        internal static void SetRequest(object exchangeData, object packet)
        {
            ((CarExchangeStorageLib.IGeneralExchangeData)exchangeData).Request = (IPacket)packet;
        }

        internal static object CreatePositiveResponse(object packet)
        {
            return ((CarExchangeStorageLib.IKWP2000Packet)packet).CreateEmptyPositiveResponse();
        }

        internal static void SetResponse(object exchangeData, object packet)
        {
            ((CarExchangeStorageLib.IGeneralExchangeData)exchangeData).Response = (IPacket)packet;
        }

        /// <summary>
        /// This call is compiled in only because TRACE is defined at the top of the file.
        /// </summary>
        internal static void WriteTrace(object message)
        {
            Trace.WriteLine((string)message);
        }
    }
}
