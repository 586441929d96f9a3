/*
 * Opens, tracks and closes a pair of diagnostics devices: a main device used for diagnostics and a
 * security device that is either a shared reference to the main device or a separately attached
 * device. Each private open method builds one device class, attaches it to a port and opens a
 * protocol functionality. On failure it clears or detaches both handles, so DeviceOpened reads
 * false afterwards. CloseDevice calls DetachProtocol before detaching the devices.
 * CheckPowerSupply reads the supply voltage through powerManager, which among the open methods
 * only openScanMasterCAN assigns.
 */
using System;
using CarAPILib;
using ServiceAPILib;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace CarAPIUtilities
{
    public partial class CarAPIUtilities
    {
        // Interface to the Diagnostics device (VAS, Scanmaster, etc.)
        public IDiagnosticsDevice diagDevice;
        /// <summary>
        /// Second device handle; openVas and openScanMasterCAN point it at the main device when it
        /// is null, while openScanMaster and openElm327 attach a separate device to it.
        /// </summary>
        public IDiagnosticsDevice securityDiagDevice;

        // The PROTOCOL MANAGER object (ISOTP, KWP2000, UDS, RemoteProgramming, SAEJ1939, etc.)
        public CoProtocolManager protocolManager = new CoProtocolManager();

        // The power management object
        public IPowerManagment powerManager;
        /// <summary>
        /// Last voltage written to the log. Starting at -1 makes any real reading differ by more
        /// than 0.2, so the first reading is always logged; for example 12.6 gives |12.6 - (-1)| =
        /// 13.6.
        /// </summary>
        private double lastVoltage = -1;

        // Log object
        CoLogHelper logObj = new CoLogHelper();

        /**
        * This method will make sure that the device was opened
        * before and return true if it was opened.
        * */
        /*********************************************************/
        public bool DeviceOpened()
		{
			// Only the main device decides this; securityDiagDevice is not checked.
			if( this.diagDevice != null )
				return true;
			else
				return false;
        }

        /*********************************************************/
        public void CloseDevice()
        {
            // The protocol is detached before the devices it runs on are detached.
            DetachProtocol();
            CloseDiagDevices();
        }

        /*********************************************************/
        private void CloseDiagDevices()
        {
            // Each handle is detached and set to null, so a second call does nothing. When both
            // fields hold the same object, DetachDevice is called on that object twice.
            if (diagDevice != null)
            {
                diagDevice.DetachDevice();
                diagDevice = null;
            }

            if (securityDiagDevice != null)
            {
                securityDiagDevice.DetachDevice();
                securityDiagDevice = null;
            }
        }

        /*********************************************************/
        private bool openVas(string vasPort, string securityVasPort)
        {
            try
            {
            //************* DEVICE OPENING *************

                //Create the diagnostics device
                this.diagDevice = new CoDiagnosticsDevice_SMClass();
                // With no security device yet, the main device also serves as the security device.
                if (this.securityDiagDevice == null)
                    this.securityDiagDevice = this.diagDevice;

                // Attach the device to the port
                if (!this.diagDevice.AttachDevice(DeviceType.DEVICE_TYPE_SCAN_MASTER, vasPort, securityVasPort))
                {
                    // Attach failed, so both fields are cleared without DetachDevice; a security
                    // device that existed before the call is dropped as well.
                    this.diagDevice = null;
                    this.securityDiagDevice = null;
                    return false;
                }

                //...check availability for opening the DF_ISO_14230
                if (this.diagDevice.IsDeviceFunctionalityAvailableForOpening(DeviceFunctionality.DF_ISO_14230))
                {
                    //...open the device functionality
                    this.diagDevice.OpenDeviceFunctionality(DeviceFunctionality.DF_ISO_14230);
                }
                else
                {
                    // The functionality cannot be opened, so both devices are detached and
                    // cleared.
                    CloseDiagDevices();
                    return false;
                }
            }
            catch (System.Exception)
            {
                CloseDiagDevices();
                return false;
            }

            return true;
        }

        /*********************************************************/
        private bool openScanMaster(string vasPort, string securityVasPort)
        {
            try
            {
                // The security device is created and attached only when none exists, so later
                // calls reuse it.
                if (this.securityDiagDevice == null)
                {
                    this.securityDiagDevice = new CoDiagnosticsDevice_SMClass();

                    if (!this.securityDiagDevice.AttachDevice(DeviceType.DEVICE_TYPE_SCAN_MASTER, "com7", "com7"))
                    {
                        this.securityDiagDevice = null;
                        MessageBox.Show("Could not open device: security - com7");
                        return false;
                    }
                }

                // The main device is a separate object on vasPort with an empty security port;
                // securityVasPort is not used in this method.
                this.diagDevice = new CoDiagnosticsDevice_COMClass();

                if (this.diagDevice.AttachDevice(DeviceType.DEVICE_TYPE_COM, vasPort, ""))
                {
                    if (this.diagDevice.IsDeviceFunctionalityAvailableForOpening(DeviceFunctionality.DF_ISO_14230))
                    {
                        this.diagDevice.OpenDeviceFunctionality(DeviceFunctionality.DF_ISO_14230);
                    }
                    else
                    {
                        this.CloseDiagDevices();
                        return false;
                    }
                }
                else
                {
                    this.CloseDiagDevices();
                    return false;
                }
            }

            catch (System.Exception)
            {
                this.CloseDiagDevices();
                return false;
            }

            return true;
        }


        /*********************************************************/
        private bool openElm327(string vasPort, string securityVasPort)
        {
            try
            {
                if (this.securityDiagDevice == null)
                {
                    this.securityDiagDevice = new CoDiagnosticsDevice_SMClass();

                    if (!this.securityDiagDevice.AttachDevice(DeviceType.DEVICE_TYPE_SCAN_MASTER, "com7", "com7"))
                    {
                        this.securityDiagDevice = null;
                        MessageBox.Show("Could not open device: security - com7");
                        return false;
                    }
                }

                // Same sequence as openScanMaster, but this device type opens DF_ELM327 instead of
                // DF_ISO_14230.
                this.diagDevice = new CoDiagnosticsDevice_ELM327Class();

                if (this.diagDevice.AttachDevice(DeviceType.DEVICE_TYPE_ELM327, vasPort, ""))
                {
                    if (this.diagDevice.IsDeviceFunctionalityAvailableForOpening(DeviceFunctionality.DF_ELM327))
                    {
                        this.diagDevice.OpenDeviceFunctionality(DeviceFunctionality.DF_ELM327);
                    }
                    else
                    {
                        this.CloseDiagDevices();
                        return false;
                    }
                }
                else
                {
                    this.CloseDiagDevices();
                    return false;
                }
            }
            catch (System.Exception)
            {
                this.CloseDiagDevices();
                return false;
            }

            return true;
        }

        /*********************************************************/
        private bool openScanMasterCAN(string vasPort, string securityVasPort)
        {
            try
            {
                // Returns without touching any field unless vasPort is exactly "COM7"; the
                // comparison is case-sensitive, so "com7" is rejected.
                if (vasPort != "COM7")
                {
                    return false;
                }

                this.diagDevice = new CoDiagnosticsDevice_ScanMasterCANClass();
                if (this.securityDiagDevice == null)
                {
                    this.securityDiagDevice = this.diagDevice;
                }

				// No functionality is opened here; on success the internal DF_ISO_15765 object is
				// cast to IPowerManagment. If that object does not implement the interface, the
				// cast throws and the catch closes the devices.
				if(this.diagDevice.AttachDevice(DeviceType.DEVICE_TYPE_SCAN_MASTER_CAN, vasPort, securityVasPort))
				{
					this.powerManager = (IPowerManagment)this.diagDevice.CatchInternalDevicePointer(DeviceFunctionality.DF_ISO_15765);
				}
				else
				{
					this.diagDevice = null;
					this.securityDiagDevice = null;
					return false;
				}
            }
            catch (System.Exception)
            {
                this.CloseDiagDevices();
                return false;
            }

            return true;
        }

        /*********************************************************/
        public string CheckPowerSupply()
        {
            object adcValue;
            double powerValue;
            string status = "";

            // An empty string means no device is open or no reading was available.
            if (!DeviceOpened())
                return "";

            adcValue = powerManager.GetADCValue("ADC_4");

            if (adcValue == null)
                return "";

            // The unboxing cast succeeds only if the boxed value is a double; any other type
            // throws, and this method does not catch it.
            powerValue = (double)adcValue;
            status = powerValue.ToString() + "V";

            // Logs only when the reading moves more than 0.2 V from the last logged value. With
            // 12.5 logged, a reading of 12.6 is skipped and 12.5 is kept; a reading of 12.8 is
            // logged and stored.
            if (Math.Abs(powerValue - lastVoltage) > 0.2)
            {
                logObj.PostString(LogStringType.LOG_STRING_TYPE_DIAGNOSTIC_DEVICE, "Battery: " + status);
                lastVoltage = powerValue;
            }

            // Below 12 V is low, above 14 V is high, and 12 to 14 V inclusive is OK; for example
            // 11.8 yields "Low Battery! 11.8V".
            if (12 > powerValue)
                status = "Low Battery! " + status;
            else if (14 < powerValue)
                status = "High Battery! " + status;
            else
                status = "Battery OK! " + status;

            return status;
        }
    }
}
