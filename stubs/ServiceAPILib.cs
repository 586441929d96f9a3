// ServiceAPILib stands in for the vendor's service library.
// - CoLogHelper is a replacement of its log helper: every instance posts into one shared service
//   log, and ExportToFile writes all posted strings and data items to an XML file.
// - CoSenselockUtilityClass is a stand-in for the licence dongle and always refuses: no dongle is
//   found, no module is licensed, no licence file is on it and no update file is trusted.
using System;
using System.Collections.Generic;
using System.Xml;

namespace ServiceAPILib
{
    public enum LogStringType
    {
        LogString,
        LOGSTR_ERROR,
        LOG_STRING_TYPE_DIAGNOSTIC_DEVICE
    }

    public enum LicenseFileStateInfo
    {
        licenseNotTransfered,
        licensePending,
        licenseRefused,
        licenseExpired,
        licenseOK,
        licenseNotTrusted
    }

    public interface IXMLDOMNode
    {
        string xml { get; }
    }

    public interface ILogHelper
    {
        void PostString(LogStringType type, string text);

        void PostData(string name, object data);

        void ExportToFile(string fileName);
    }

    public class CoLogHelper : ILogHelper
    {
        // One log for the whole process, as one service log would be.
        static readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        public void PostString(LogStringType type, string text)
        {
            lock (entries)
                entries.Add(new KeyValuePair<string, object>(type.ToString(), text));
        }

        public void PostData(string name, object data)
        {
            lock (entries)
                entries.Add(new KeyValuePair<string, object>(name, (byte[])data));
        }

        /// <summary>Strings as String elements, data as Data elements holding base64, in posting order.</summary>
        public void ExportToFile(string fileName)
        {
            var document = new XmlDocument();
            XmlElement root = document.CreateElement("Log");
            document.AppendChild(root);
            lock (entries)
            {
                foreach (KeyValuePair<string, object> entry in entries)
                {
                    bool isData = entry.Value is byte[];
                    XmlElement element = document.CreateElement(isData ? "Data" : "String");
                    element.SetAttribute(isData ? "name" : "type", entry.Key);
                    element.InnerText = isData ? Convert.ToBase64String((byte[])entry.Value) : (string)entry.Value;
                    root.AppendChild(element);
                }
            }
            document.Save(fileName);
        }
    }

    public class CoLogHelperClass : CoLogHelper
    {
    }

    /// <summary>Licence dongle stand-in: it finds no dongle and licenses nothing, whatever it is asked.</summary>
    public class CoSenselockUtilityClass
    {
        public LicenseFileStateInfo LicenseFileState => LicenseFileStateInfo.licenseNotTransfered;

        public object LicenseFileUpdateIndex => 0;

        public object deviceSerial => new byte[0];

        public bool Open(object serial)
        {
            return false;
        }

        public bool CheckLicense(object moduleIndex)
        {
            return false;
        }

        public LicenseFileStateInfo CheckUpdateFile(IXMLDOMNode updateFile)
        {
            return LicenseFileStateInfo.licenseNotTrusted;
        }

        public void UploadUpdate(IXMLDOMNode updateFile)
        {
        }

        public void Close()
        {
        }
    }
}
