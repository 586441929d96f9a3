// Replacement for the vendor's CarExchangeStorageLib COM library: exchange storages that hold
// their items in order, exchange data with request and response packets, scriptable items with
// named script events, KWP2000 and ISO-TP packets, and the export of a storage to XML. A storage
// is also a CarAPILib.IExchangeStorage, since the program casts between the two.
using System;
using System.Collections.Generic;
using System.Xml;

namespace CarExchangeStorageLib
{
    /// <summary>
    /// In-memory packet, exchange-data and storage types. CoExchangeData takes its type from
    /// Request, else from Response, else Unknown. CreateEmptyPositiveResponse makes a response
    /// whose SID is the request's plus 0x40, so 0x31 gives 0x71, and the ISO-TP one swaps source
    /// and target. ExportToXML writes the storage's ScriptEvent elements first, then one Item per
    /// item. A scriptable item contributes its own events and is then replaced by the exchange it
    /// wraps. That exchange's Request and Response become child elements with SID as two hex
    /// digits, data and any mask as hex, and either the KWP2000 additionalLength flag or the ISO-TP
    /// addresses as three hex digits.
    /// </summary>
    public enum Packet_PacketType
    {
        PacketType_Unknown,
        PacketType_KWP2000,
        PacketType_ISOTP,
        PacketType_Script
    }

    public enum KWP2000Packet_PacketType
    {
        KWP2000Packet_PacketType_Request,
        KWP2000Packet_PacketType_Response
    }

    public enum ISOTPPacket_PacketType
    {
        ISOTPPacket_PacketType_Request,
        ISOTPPacket_PacketType_Response
    }

    public enum ISOTPPacket_TargetAddressType
    {
        ISOTPPacket_TargetAddressType_Physical
    }

    public interface IXMLDOMNode
    {
        string xml { get; }
    }

    public interface IPacket
    {
        Packet_PacketType Type { get; }

        byte SID { get; set; }

        object data { get; set; }
    }

    public interface IKWP2000Packet : IPacket, CarAPILib.IKWP2000Packet
    {
        KWP2000Packet_PacketType KWP2000Type { get; set; }

        bool UseAdditionalLength { get; set; }

        object CreateEmptyPositiveResponse();
    }

    public interface IISOTPPacket : IPacket
    {
        ISOTPPacket_PacketType ISOTPPacketType { get; set; }

        ISOTPPacket_TargetAddressType TargetAddressType { get; set; }

        ushort TargetAddress { get; set; }

        ushort SourceAddress { get; set; }

        object IsEqualOption_DataVerificationMask { get; set; }

        object CreateEmptyPositiveResponse();
    }

    public interface IExchangeData
    {
        Packet_PacketType Type { get; }
    }

    public interface IGeneralExchangeData : IExchangeData, CarAPILib.IGeneralExchangeData
    {
        IPacket Request { get; set; }

        IPacket Response { get; set; }
    }

    public interface IScriptableExchangeData : IExchangeData
    {
        IExchangeData exchangeData { get; set; }

        void SetScriptEventByName(string name, string script);
    }

    public interface IExchangeStorage
    {
        uint count { get; }

        IExchangeData get_Items(uint index);

        void AddItem(IExchangeData item);

        void SetScriptEventByName(string name, string script);

        object ExportToXML();
    }

    /// <summary>What every packet has: service id, data and the response's verification mask.</summary>
    public abstract class PacketBase
    {
        public byte SID { get; set; }

        public object data { get; set; } = new byte[0];

        public object IsEqualOption_DataVerificationMask { get; set; }

        public abstract Packet_PacketType Type { get; }

        internal virtual XmlElement ToXml(XmlDocument document, string name)
        {
            XmlElement element = document.CreateElement(name);
            element.SetAttribute("type", Type.ToString());
            element.SetAttribute("SID", SID.ToString("X2"));
            element.SetAttribute("data", Hex(data));
            if (IsEqualOption_DataVerificationMask != null)
            {
                element.SetAttribute("mask", Hex(IsEqualOption_DataVerificationMask));
            }
            return element;
        }

        static string Hex(object bytes)
        {
            return BitConverter.ToString((byte[])bytes).Replace("-", "");
        }
    }

    public class CoKWP2000Packet : PacketBase, IKWP2000Packet
    {
        public KWP2000Packet_PacketType KWP2000Type { get; set; }

        public bool UseAdditionalLength { get; set; }

        public override Packet_PacketType Type => Packet_PacketType.PacketType_KWP2000;

        /// <summary>A positive response answers with the request's service id plus 0x40.</summary>
        public object CreateEmptyPositiveResponse()
        {
            return new CoKWP2000PacketClass
            {
                KWP2000Type = KWP2000Packet_PacketType.KWP2000Packet_PacketType_Response,
                SID = (byte)(SID + 0x40),
                UseAdditionalLength = UseAdditionalLength
            };
        }

        internal override XmlElement ToXml(XmlDocument document, string name)
        {
            XmlElement element = base.ToXml(document, name);
            element.SetAttribute("additionalLength", UseAdditionalLength ? "1" : "0");
            return element;
        }
    }

    public class CoKWP2000PacketClass : CoKWP2000Packet
    {
    }

    public class CoISOTPPacket : PacketBase, IISOTPPacket
    {
        public ISOTPPacket_PacketType ISOTPPacketType { get; set; }

        public ISOTPPacket_TargetAddressType TargetAddressType { get; set; }

        public ushort TargetAddress { get; set; }

        public ushort SourceAddress { get; set; }

        public override Packet_PacketType Type => Packet_PacketType.PacketType_ISOTP;

        /// <summary>The response comes back from the request's target to its source.</summary>
        public object CreateEmptyPositiveResponse()
        {
            return new CoISOTPPacketClass
            {
                ISOTPPacketType = ISOTPPacket_PacketType.ISOTPPacket_PacketType_Response,
                TargetAddressType = TargetAddressType,
                SID = (byte)(SID + 0x40),
                SourceAddress = TargetAddress,
                TargetAddress = SourceAddress
            };
        }

        internal override XmlElement ToXml(XmlDocument document, string name)
        {
            XmlElement element = base.ToXml(document, name);
            element.SetAttribute("source", SourceAddress.ToString("X3"));
            element.SetAttribute("target", TargetAddress.ToString("X3"));
            return element;
        }
    }

    public class CoISOTPPacketClass : CoISOTPPacket
    {
    }

    public class CoExchangeData : IGeneralExchangeData
    {
        public IPacket Request { get; set; }

        public IPacket Response { get; set; }

        object CarAPILib.IGeneralExchangeData.response => Response;

        public Packet_PacketType Type => (Request ?? Response)?.Type ?? Packet_PacketType.PacketType_Unknown;
    }

    public class CoExchangeDataClass : CoExchangeData
    {
    }

    public class CoScriptableExchangeData : IScriptableExchangeData
    {
        internal readonly Dictionary<string, string> scriptEvents = new Dictionary<string, string>();

        public IExchangeData exchangeData { get; set; }

        public Packet_PacketType Type => Packet_PacketType.PacketType_Script;

        public void SetScriptEventByName(string name, string script)
        {
            scriptEvents[name] = script;
        }
    }

    public class CoScriptableExchangeDataClass : CoScriptableExchangeData
    {
    }

    public class CoExchangeStorageClass : IExchangeStorage, CarAPILib.IExchangeStorage
    {
        readonly List<IExchangeData> items = new List<IExchangeData>();
        readonly Dictionary<string, string> scriptEvents = new Dictionary<string, string>();

        public uint count => (uint)items.Count;

        public IExchangeData get_Items(uint index)
        {
            return items[(int)index];
        }

        public void AddItem(IExchangeData item)
        {
            items.Add(item);
        }

        public void SetScriptEventByName(string name, string script)
        {
            scriptEvents[name] = script;
        }

        /// <summary>The storage's script events and items, each with its packets and script events.</summary>
        public object ExportToXML()
        {
            var document = new XmlDocument();
            XmlElement root = document.CreateElement("ExchangeStorage");
            document.AppendChild(root);
            AppendScriptEvents(root, scriptEvents);
            foreach (IExchangeData item in items)
            {
                XmlElement element = document.CreateElement("Item");
                element.SetAttribute("type", item.Type.ToString());
                root.AppendChild(element);
                IExchangeData exchange = item;
                if (item is CoScriptableExchangeData scriptable)
                {
                    AppendScriptEvents(element, scriptable.scriptEvents);
                    exchange = scriptable.exchangeData;
                }
                if (exchange is IGeneralExchangeData general)
                {
                    if (general.Request != null)
                        element.AppendChild(((PacketBase)general.Request).ToXml(document, "Request"));
                    if (general.Response != null)
                        element.AppendChild(((PacketBase)general.Response).ToXml(document, "Response"));
                }
            }
            return new MSXML2.XMLDOMNode(root);
        }

        static void AppendScriptEvents(XmlElement parent, Dictionary<string, string> events)
        {
            foreach (KeyValuePair<string, string> scriptEvent in events)
            {
                XmlElement element = parent.OwnerDocument.CreateElement("ScriptEvent");
                element.SetAttribute("name", scriptEvent.Key);
                element.InnerText = scriptEvent.Value;
                parent.AppendChild(element);
            }
        }
    }
}
