// Replacement for the MSXML2 COM library: the document and node members the program calls,
// handed on to System.Xml. One node class serves as the IXMLDOMNode of every library
// (MSXML2, CarExchangeStorageLib, ServiceAPILib), since the program casts between them.
using System.Xml;

namespace MSXML2
{
    public interface IXMLDOMNode
    {
        string xml { get; }

        IXMLDOMNode appendChild(IXMLDOMNode newChild);
    }

    public interface IXMLDOMDocument : IXMLDOMNode
    {
        bool resolveExternals { set; }

        IXMLDOMNode documentElement { get; }

        IXMLDOMNode firstChild { get; }

        bool loadXML(string xml);

        bool load(object path);

        void save(object path);
    }

    /// <summary>A node of a System.Xml document.</summary>
    public class XMLDOMNode : IXMLDOMNode, CarExchangeStorageLib.IXMLDOMNode, ServiceAPILib.IXMLDOMNode
    {
        internal XmlNode node;

        internal XMLDOMNode(XmlNode node)
        {
            this.node = node;
        }

        internal static XMLDOMNode Wrap(XmlNode node)
        {
            return node == null ? null : new XMLDOMNode(node);
        }

        public string xml => node.OuterXml;

        /// <summary>A node of another document is imported first, as MSXML does.</summary>
        public IXMLDOMNode appendChild(IXMLDOMNode newChild)
        {
            XmlNode child = ((XMLDOMNode)newChild).node;
            XmlDocument owner = node as XmlDocument ?? node.OwnerDocument;
            if (child.OwnerDocument != owner)
            {
                child = owner.ImportNode(child, true);
            }
            return Wrap(node.AppendChild(child));
        }
    }

    public class DOMDocumentClass : XMLDOMNode, IXMLDOMDocument
    {
        public DOMDocumentClass() : base(new XmlDocument())
        {
        }

        XmlDocument Document => (XmlDocument)node;

        public bool resolveExternals
        {
            set => Document.XmlResolver = value ? new XmlUrlResolver() : null;
        }

        public IXMLDOMNode documentElement => Wrap(Document.DocumentElement);

        public IXMLDOMNode firstChild => Wrap(Document.FirstChild);

        public bool loadXML(string xml)
        {
            try
            {
                Document.LoadXml(xml);
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        public bool load(object path)
        {
            try
            {
                Document.Load((string)path);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public void save(object path)
        {
            Document.Save((string)path);
        }
    }
}
