using CarAPILib;

namespace CarAPIUtilities
{
    public partial class CarAPIUtilities
    {
        /*********************************************************/
        public bool OpenDevice(DeviceType deviceType, string port, string securityPort)
        {
            // Any device type without a case here returns false, so a new DeviceType opens nothing
            // until a case is added. DEVICE_TYPE_SCAN_MASTER is routed to openVas.
            switch (deviceType)
            {
                case DeviceType.DEVICE_TYPE_SCAN_MASTER:
                    return openVas(port, securityPort);
                case DeviceType.DEVICE_TYPE_COM:
                    return openScanMaster(port, securityPort);
                case DeviceType.DEVICE_TYPE_ELM327:
                    return openElm327(port, securityPort);
                case DeviceType.DEVICE_TYPE_SCAN_MASTER_CAN:
                    return openScanMasterCAN(port, securityPort);
            }
            return false;
        }

        /*********************************************************/
        void DetachProtocol()
        {
            // After this the protocol manager has no connection; this method does not close the
            // device itself.
            protocolManager.DetachConnection();
        }

        public object LastError
        {
            // The value is read from the protocol manager on every access.
            get { return protocolManager.LastError; }
        }
    }
}
