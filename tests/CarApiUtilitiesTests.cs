/*
 * Checks that CarAPIUtilities opens each device kind on a port and reports it open. After
 * CloseDevice it must report the device closed and securityDiagDevice null. CheckPowerSupply must
 * sort the ScanMasterCAN battery voltage into low, OK and high.
 */
using CarAPILib;
using Xunit;

namespace RallaRix.Tests
{
    public class CarApiUtilitiesTests
    {
        /// <summary>
        /// A ScanMasterCAN on the lower-case "com7" must fail to open, where "COM7" opens.
        /// </summary>
        [Theory]
        [InlineData(DeviceType.DEVICE_TYPE_SCAN_MASTER, "COM1", true)]
        [InlineData(DeviceType.DEVICE_TYPE_COM, "COM1", true)]
        [InlineData(DeviceType.DEVICE_TYPE_ELM327, "COM1", true)]
        [InlineData(DeviceType.DEVICE_TYPE_SCAN_MASTER_CAN, "COM7", true)]
        [InlineData(DeviceType.DEVICE_TYPE_SCAN_MASTER_CAN, "com7", false)]
        public void OpenDevice_OpensEachDeviceKind_AndCloseDeviceClosesIt(DeviceType type, string port, bool opens)
        {
            var api = new CarAPIUtilities.CarAPIUtilities();
            Assert.Equal(opens, api.OpenDevice(type, port, port));
            Assert.Equal(opens, api.DeviceOpened());
            api.CloseDevice();
            Assert.False(api.DeviceOpened());
            Assert.Null(api.securityDiagDevice);
        }

        [Theory]
        [InlineData(11.5, "Low Battery! 11.5V")]
        [InlineData(12.0, "Battery OK! 12V")]
        [InlineData(14.0, "Battery OK! 14V")]
        [InlineData(14.5, "High Battery! 14.5V")]
        public void CheckPowerSupply_OnTheScanMasterCan(double volts, string expected)
        {
            var api = new CarAPIUtilities.CarAPIUtilities();
            // With no device open the check gives an empty string. 12 and 14 volts still give OK,
            // so only voltages outside that closed range warn.
            Assert.Equal("", api.CheckPowerSupply());
            Assert.True(api.OpenDevice(DeviceType.DEVICE_TYPE_SCAN_MASTER_CAN, "COM7", "COM7"));
            CoDiagnosticsDevice_ScanMasterCANClass.BatteryVoltage = volts;
            // BatteryVoltage is static, so it is set back to 12.6 and the device closed even when
            // the assertion throws.
            try { Assert.Equal(expected, api.CheckPowerSupply()); }
            finally { CoDiagnosticsDevice_ScanMasterCANClass.BatteryVoltage = 12.6; api.CloseDevice(); }
        }
    }
}
