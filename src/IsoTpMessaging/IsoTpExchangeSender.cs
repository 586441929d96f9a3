/*
 * Records ISO-TP request/response pairs in an exchange storage. The packet type and target address
 * type are fixed at construction. Source and target addresses are optional: each setter stores the
 * address and marks it as set, and only marked addresses are written into packets. Send forwards
 * to SendWithVerificationMask with no mask. That method gets an exchange from BuildExchangeData,
 * may wrap it in a scriptable container, and adds the result to the storage. The response packet
 * is derived from the fully configured request packet.
 */
using CarExchangeStorageLib;


namespace IsoTpMessaging
{
	class IsoTpExchangeSender
    {
        /// <summary>
        /// Applied to every request packet this instance builds.
        /// </summary>
        readonly ISOTPPacket_PacketType packetType;
		readonly ISOTPPacket_TargetAddressType targetAddressType;

		/// <summary>
		/// Paired with hasSourceAddress, so a set address of 0 can be told apart from no address at
		/// all.
		/// </summary>
		ushort sourceAddress;
		/// <summary>
		/// Becomes true only through SetSourceAddress and is never reset, so once set, every later
		/// exchange carries a source address.
		/// </summary>
		bool hasSourceAddress;

        /// <summary>
        /// A public field: assigning it directly does not set hasTargetAddress, so the value
        /// reaches packets only after SetTargetAddress has been called at least once.
        /// </summary>
        public ushort TargetAddress;
        bool hasTargetAddress;

		/// <summary>
		/// Returns 0 when no address has been set, the same as a set address of 0; only the private
		/// flag tells these apart.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
		public ushort GetSourceAddress()
        {
            return this.sourceAddress;
        }

        /// <summary>
        /// Storing the address also marks it as set. For example, SetSourceAddress(0) makes every
        /// later packet carry source address 0, while never calling it leaves the packet's source
        /// address unwritten.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetSourceAddress(ushort address)
        {
			this.sourceAddress = address;
            this.hasSourceAddress = true;
        }

		/// <summary>
		/// Reads the public field, so it returns direct assignments even when hasTargetAddress is
		/// still false.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public ushort GetTargetAddress()
        {
            return this.TargetAddress;
        }

        /// <summary>
        /// Marks the target address as set; together with the field it is the only way the address
        /// reaches packets.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetTargetAddress(ushort address)
        {
            this.TargetAddress = address;
            this.hasTargetAddress = true;
        }

		/// <summary>
		/// Both addresses start out unset, so packets carry no address until a setter is called.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IsoTpExchangeSender(ISOTPPacket_PacketType packetType, ISOTPPacket_TargetAddressType targetAddressType)
        {
            this.packetType = packetType;
			this.targetAddressType = targetAddressType;
        }

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool Send(IExchangeStorage storage, byte sid, byte[] requestData, byte[] responseData, bool scriptable)
		{
			// A null mask means the response packet gets no data verification mask.
			return this.SendWithVerificationMask(storage, sid, requestData, responseData, null, scriptable);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public bool SendWithVerificationMask(IExchangeStorage storage, byte sid, byte[] requestData, byte[] responseData, byte[] verificationMask, bool scriptable)
		{
			// When scriptable, the storage receives a scriptable container holding the exchange
			// instead of the bare exchange.
			if (scriptable)
			{
				CoScriptableExchangeData scriptableData = new CoScriptableExchangeDataClass();
				SetExchangeData(scriptableData, this.BuildExchangeData(sid, requestData, responseData, verificationMask));
				AddExchangeItem(storage, scriptableData);
			}
			else
			{
				AddExchangeItem(storage, this.BuildExchangeData(sid, requestData, responseData, verificationMask));
			}
			// Every path that completes returns true; this method has no false result.
			return true;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public IExchangeData BuildExchangeData(byte sid, byte[] requestData, byte[] responseData, byte[] verificationMask)
		{
			CoExchangeData exchangeData = new CoExchangeDataClass();

			CoISOTPPacket request = new CoISOTPPacketClass();
			SetIsoTpPacketType(request, this.packetType);
			SetTargetAddressType(request, this.targetAddressType);
			// Only addresses marked as set are written; otherwise the packet keeps its own default
			// address.
			if (this.hasSourceAddress)
			{
				SetPacketSourceAddress(request, this.sourceAddress);
			}
			if (this.hasTargetAddress)
			{
				SetPacketTargetAddress(request, this.TargetAddress);
			}
			// Addressing and SID are set before the response is derived from this request.
			SetSid(request, sid);
			// With null requestData the request packet is still built and used to create the
			// response, but it is not attached as the exchange's request.
			if (requestData != null)
			{
				SetData(request, requestData);
				SetRequest(exchangeData, request);
			}
			// With null responseData the exchange has no response; if both arrays are null the
			// returned exchange has neither packet.
			if (responseData != null)
			{
				CoISOTPPacket response = (CoISOTPPacket)CreatePositiveResponse(request);
				SetData(response, responseData);
				// The mask is applied only to the response packet, and only when response data
				// exists.
				if (verificationMask != null)
				{
					SetDataVerificationMask(response, verificationMask);
				}
				SetResponse(exchangeData, response);
			}
			return exchangeData;
		}

		/// <summary>
		/// Each helper takes object parameters and casts them, so an argument of the wrong type
		/// throws InvalidCastException at the cast.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void AddExchangeItem(object storage, object exchangeData)
		{
			((IExchangeStorage)storage).AddItem((IExchangeData)exchangeData);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetExchangeData(object scriptableData, object exchangeData)
		{
			((IScriptableExchangeData)scriptableData).exchangeData = (IExchangeData)exchangeData;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetIsoTpPacketType(object packet, ISOTPPacket_PacketType packetType)
		{
			((IISOTPPacket)packet).ISOTPPacketType = packetType;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetTargetAddressType(object packet, ISOTPPacket_TargetAddressType targetAddressType)
		{
			((IISOTPPacket)packet).TargetAddressType = targetAddressType;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetPacketTargetAddress(object packet, ushort address)
		{
			((IISOTPPacket)packet).TargetAddress = address;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetPacketSourceAddress(object packet, ushort address)
		{
			((IISOTPPacket)packet).SourceAddress = address;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetSid(object packet, byte sid)
		{
			((IISOTPPacket)packet).SID = sid;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetData(object packet, object data)
		{
			((IISOTPPacket)packet).data = data;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetRequest(object exchangeData, object packet)
		{
			((IGeneralExchangeData)exchangeData).Request = (IPacket)packet;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object CreatePositiveResponse(object packet)
		{
			// The response comes from the configured request packet, so anything it takes from the
			// request depends on the setup steps above running first.
			return ((IISOTPPacket)packet).CreateEmptyPositiveResponse();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetDataVerificationMask(object packet, object mask)
		{
			((IISOTPPacket)packet).IsEqualOption_DataVerificationMask = mask;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetResponse(object exchangeData, object packet)
		{
			((IGeneralExchangeData)exchangeData).Response = (IPacket)packet;
		}
	}
}
