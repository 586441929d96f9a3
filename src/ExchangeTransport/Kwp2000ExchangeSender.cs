/*
 * Records KWP2000 request/response pairs in an exchange storage. Send forwards to
 * SendWithVerificationMask with no mask. That method gets an exchange from BuildExchangeData, may
 * wrap it in a scriptable container, and adds the result to the storage. BuildExchangeData fills a
 * request packet from the stored packet type, the SID and the additional-length flag, and derives
 * the response packet from that request. The static helpers each cast their object arguments to an
 * interface and write one property or call one method.
 */
using CarExchangeStorageLib;


namespace ExchangeTransport
{
	class Kwp2000ExchangeSender
	{
		/// <summary>
		/// Applied to every request packet this instance builds; fixed once the constructor has
		/// run.
		/// </summary>
		readonly KWP2000Packet_PacketType packetType;
		/// <summary>
		/// Stays false with the one-argument constructor; when false the packet's additional-length
		/// property is never written, so the packet keeps its own default.
		/// </summary>
		bool useAdditionalLength;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public Kwp2000ExchangeSender(KWP2000Packet_PacketType packetType)
		{
			this.packetType = packetType;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public Kwp2000ExchangeSender(KWP2000Packet_PacketType packetType, bool useAdditionalLength)
		{
			this.packetType = packetType;
			this.useAdditionalLength = useAdditionalLength;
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

			CoKWP2000Packet request = new CoKWP2000PacketClass();
			// Type and SID are set before the response is derived from this request further down.
			SetKwp2000PacketType(request, this.packetType);
			SetSid(request, sid);
			if (this.useAdditionalLength)
			{
				SetUseAdditionalLength(request, true);
			}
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
				CoKWP2000Packet response = (CoKWP2000Packet)CreatePositiveResponse(request);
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
		internal static void SetKwp2000PacketType(object packet, KWP2000Packet_PacketType packetType)
		{
			((IKWP2000Packet)packet).KWP2000Type = packetType;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetSid(object packet, byte sid)
		{
			((IKWP2000Packet)packet).SID = sid;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetUseAdditionalLength(object packet, bool useAdditionalLength)
		{
			((IKWP2000Packet)packet).UseAdditionalLength = useAdditionalLength;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetData(object packet, object data)
		{
			((IKWP2000Packet)packet).data = data;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetRequest(object exchangeData, object packet)
		{
			((IGeneralExchangeData)exchangeData).Request = (IPacket)packet;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static object CreatePositiveResponse(object packet)
		{
			// The new response comes from the request packet, not from a fresh constructor, so it
			// is built after the request's type and SID are set.
			return ((IKWP2000Packet)packet).CreateEmptyPositiveResponse();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetDataVerificationMask(object packet, object mask)
		{
			((IKWP2000Packet)packet).IsEqualOption_DataVerificationMask = mask;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal static void SetResponse(object exchangeData, object packet)
		{
			((IGeneralExchangeData)exchangeData).Response = (IPacket)packet;
		}
	}
}
