// CarAPILib: a plain stand-in for the vendor's diagnostic stack — the diagnostic devices, the
// protocol manager and the ECU on the wire. Devices attach to any port and offer their own
// functionality; the ScanMaster CAN device hands out a power manager whose ADC_4 reading is the
// battery voltage. The protocol manager takes a helper's protocol data without parsing it (the
// definitions are hidden) and gives one connection control that is KWP2000, ISO 15765/ISO-TP and
// script at once. The ECU accepts every request.
using System;
using System.Threading;

namespace CarAPILib
{
    public enum DeviceType
    {
        DEVICE_TYPE_SCAN_MASTER,
        DEVICE_TYPE_COM,
        DEVICE_TYPE_ELM327,
        DEVICE_TYPE_SCAN_MASTER_CAN
    }

    public enum DeviceFunctionality
    {
        DF_ISO_14230,
        DF_ELM327,
        DF_ISO_15765
    }

    public enum ConnectionState
    {
        Idle,
        Connecting,
        ConnectionOK,
        Connected_AutoDetected,
        Connected_ManualPort,
        ConnectionFailed,
        DisconnectedAutomatically,
        DisconnectedManually
    }

    public enum ProtocolType
    {
        ProtocolType_KWP2000,
        ProtocolType_CAN,
        ProtocolType_ISOTP,
        ProtocolType_Script
    }

    public delegate void _IConnectionControlEvents_OnChangeConnectionStateEventHandler(ConnectionState state, double progress);

    public delegate void _ISequenceExecutorEvents_OnSequenceStepEventHandler(IExchangeStorage storage, object exchangedType, uint sequenceIndex, uint sequenceSize);

    public delegate void _ISequenceExecutorEvents_OnSequenceCompleteEventHandler(IExchangeStorage storage, object exchangedType, bool succeeded);

    /// <summary>A storage as the diagnostic stack takes it (CarExchangeStorageLib's storages are ones).</summary>
    public interface IExchangeStorage
    {
    }

    public interface IGeneralExchangeData
    {
        object response { get; }
    }

    public interface IKWP2000Packet
    {
        object IsEqualOption_DataVerificationMask { get; set; }
    }

    public interface IDiagnosticsDevice
    {
        bool AttachDevice(DeviceType deviceType, string port, string securityPort);

        void DetachDevice();

        bool IsDeviceFunctionalityAvailableForOpening(DeviceFunctionality functionality);

        void OpenDeviceFunctionality(DeviceFunctionality functionality);

        object CatchInternalDevicePointer(DeviceFunctionality functionality);
    }

    public interface IPowerManagment
    {
        object GetADCValue(string channel);
    }

    public interface IProtocolManager
    {
        object PrioritySender { get; }

        object Protocol { get; }

        object LastError { get; }

        bool LoadProtocol(string protocolData);

        void DetachConnection();
    }

    public interface IPrioritySender
    {
        object ConnectionControl { get; }
    }

    public interface IConnectionControl
    {
        object Exchange { get; }

        ConnectionState ConnectionState { get; }

        ProtocolType ProtocolType { get; }

        bool isConnected { get; }

        bool Connect();

        bool Disconnect();
    }

    public interface _IConnectionControlEvents_Event
    {
        event _IConnectionControlEvents_OnChangeConnectionStateEventHandler OnChangeConnectionState;
    }

    public interface IExchange
    {
        object SequenceExecutor { get; }

        object exchangeStorage { get; }
    }

    public interface ISequenceExecutor
    {
        object ScriptHost { get; }
    }

    public interface _ISequenceExecutorEvents_Event
    {
        event _ISequenceExecutorEvents_OnSequenceStepEventHandler OnSequenceStep;

        event _ISequenceExecutorEvents_OnSequenceCompleteEventHandler OnSequenceComplete;
    }

    public interface IKWP2000
    {
        byte ecuID { get; }

        byte TesterID { get; }
    }

    public interface IKWP2000Exchange
    {
        bool ProcessSequence(IExchangeStorage storage, object errorText, bool flag, byte ecuId, byte testerId);
    }

    public interface IISO15765
    {
        ushort ecuID { get; }

        ushort TesterID { get; }
    }

    public interface IISOTP
    {
        bool ProcessSequence(IExchangeStorage storage, object errorText, bool flag, ushort ecuId, ushort testerId);
    }

    public interface IScriptExchange
    {
        bool ProcessSequence(IExchangeStorage storage, object errorText, bool flag);
    }

    /// <summary>A device that attaches to any port and offers one functionality.</summary>
    public abstract class DiagnosticsDevice : IDiagnosticsDevice
    {
        readonly DeviceFunctionality functionality;
        bool attached;

        protected DiagnosticsDevice(DeviceFunctionality functionality)
        {
            this.functionality = functionality;
        }

        public bool AttachDevice(DeviceType deviceType, string port, string securityPort)
        {
            attached = true;
            return true;
        }

        public void DetachDevice()
        {
            attached = false;
        }

        public bool IsDeviceFunctionalityAvailableForOpening(DeviceFunctionality functionality)
        {
            return attached && functionality == this.functionality;
        }

        public void OpenDeviceFunctionality(DeviceFunctionality functionality)
        {
        }

        public virtual object CatchInternalDevicePointer(DeviceFunctionality functionality)
        {
            return null;
        }
    }

    public class CoDiagnosticsDevice_SMClass : DiagnosticsDevice
    {
        public CoDiagnosticsDevice_SMClass() : base(DeviceFunctionality.DF_ISO_14230)
        {
        }
    }

    public class CoDiagnosticsDevice_COMClass : DiagnosticsDevice
    {
        public CoDiagnosticsDevice_COMClass() : base(DeviceFunctionality.DF_ISO_14230)
        {
        }
    }

    public class CoDiagnosticsDevice_ELM327Class : DiagnosticsDevice
    {
        public CoDiagnosticsDevice_ELM327Class() : base(DeviceFunctionality.DF_ELM327)
        {
        }
    }

    public class CoDiagnosticsDevice_ScanMasterCANClass : DiagnosticsDevice, IPowerManagment
    {
        /// <summary>The battery voltage the device measures on ADC_4.</summary>
        public static double BatteryVoltage { get; set; } = 12.6;

        public CoDiagnosticsDevice_ScanMasterCANClass() : base(DeviceFunctionality.DF_ISO_15765)
        {
        }

        public override object CatchInternalDevicePointer(DeviceFunctionality functionality)
        {
            return functionality == DeviceFunctionality.DF_ISO_15765 ? this : null;
        }

        public object GetADCValue(string channel)
        {
            return channel == "ADC_4" ? (object)BatteryVoltage : null;
        }
    }

    public class CoProtocolManager : IProtocolManager, IPrioritySender
    {
        ConnectionControl connection;
        StandInProtocol protocol;
        internal volatile string lastError = "";

        public object PrioritySender => this;

        public object ConnectionControl => connection;

        public object Protocol => protocol;

        public object LastError => lastError;

        /// <summary>Takes the protocol data as it is; the definitions are hidden, so nothing is parsed.</summary>
        public bool LoadProtocol(string protocolData)
        {
            if (string.IsNullOrEmpty(protocolData))
            {
                lastError = "No protocol data.";
                return false;
            }
            DetachConnection();
            protocol = new StandInProtocol();
            connection = new ConnectionControl(this);
            return true;
        }

        public void DetachConnection()
        {
            connection?.Stop();
            connection = null;
        }
    }

    /// <summary>The protocol as the stand-in holds it: no parameter groups, a script host that evaluates nothing.</summary>
    class StandInProtocol : ECUConfiguratorLib.IProtocol, ECUConfiguratorLib.IParameters, ECUConfiguratorLib.IExchangeGroupsList, ECUConfiguratorLib.IScript
    {
        public object Parameters => this;

        public object Script => this;

        public object GroupsList => this;

        public object ScriptHost => StandInScriptHost.Instance;

        public object GetGroupByName(string name)
        {
            return null;
        }
    }

    class StandInScriptHost : ScriptAPILib.IScriptHost
    {
        internal static readonly StandInScriptHost Instance = new StandInScriptHost();

        public object Evaluate(string expression, double timeout)
        {
            return null;
        }
    }

    /// <summary>
    /// Connect reports Connecting (0), then ConnectionOK (100), then ConnectionOK (100) about once a
    /// second while connected, from a worker thread. Disconnect sets Idle at once and reports
    /// DisconnectedManually on the caller's thread; nothing is reported after it.
    /// </summary>
    class ConnectionControl : IConnectionControl, _IConnectionControlEvents_Event, IKWP2000, IISO15765, ECUConfiguratorLib.IScript
    {
        readonly SequenceExchange exchange;
        readonly object gate = new object();
        volatile ConnectionState state = ConnectionState.Idle;
        int generation;

        public event _IConnectionControlEvents_OnChangeConnectionStateEventHandler OnChangeConnectionState;

        internal ConnectionControl(CoProtocolManager manager)
        {
            exchange = new SequenceExchange(manager);
        }

        public object Exchange => exchange;

        public ConnectionState ConnectionState => state;

        public ProtocolType ProtocolType => ProtocolType.ProtocolType_Script;

        public bool isConnected => state != ConnectionState.Idle;

        public object ScriptHost => StandInScriptHost.Instance;

        byte IKWP2000.ecuID => 0x10;

        byte IKWP2000.TesterID => 0xF1;

        ushort IISO15765.ecuID => 0x7E0;

        ushort IISO15765.TesterID => 0x7E8;

        public bool Connect()
        {
            if (state != ConnectionState.Idle)
            {
                return true;
            }
            state = ConnectionState.Connecting;
            int current = Interlocked.Increment(ref generation);
            new Thread(() => Run(current)) { IsBackground = true }.Start();
            return true;
        }

        public bool Disconnect()
        {
            Stop();
            OnChangeConnectionState?.Invoke(ConnectionState.DisconnectedManually, 0);
            return true;
        }

        internal void Stop()
        {
            lock (gate)
            {
                state = ConnectionState.Idle;
                Interlocked.Increment(ref generation);
            }
        }

        void Run(int current)
        {
            Thread.Sleep(100);
            Report(current, ConnectionState.Connecting, 0);
            lock (gate)
            {
                if (current != generation)
                {
                    return;
                }
                state = ConnectionState.ConnectionOK;
            }
            while (Report(current, ConnectionState.ConnectionOK, 100))
            {
                Thread.Sleep(1000);
            }
        }

        bool Report(int current, ConnectionState reported, double progress)
        {
            if (current != generation)
            {
                return false;
            }
            try
            {
                OnChangeConnectionState?.Invoke(reported, progress);
            }
            catch (Exception)
            {
                // A listener that fails (a closed window) does not stop the connection.
            }
            return true;
        }
    }

    /// <summary>The exchange of the one connection: every protocol's ProcessSequence runs the same way.</summary>
    class SequenceExchange : IExchange, IKWP2000Exchange, IISOTP, IScriptExchange
    {
        readonly CoProtocolManager manager;
        readonly CoSequenceExecutor executor = new CoSequenceExecutor();

        internal SequenceExchange(CoProtocolManager manager)
        {
            this.manager = manager;
        }

        public object SequenceExecutor => executor;

        public object exchangeStorage { get; private set; } = new CarExchangeStorageLib.CoExchangeStorageClass();

        public bool ProcessSequence(IExchangeStorage storage, object errorText, bool flag, byte ecuId, byte testerId)
        {
            return Start(storage, "KWP2000");
        }

        public bool ProcessSequence(IExchangeStorage storage, object errorText, bool flag, ushort ecuId, ushort testerId)
        {
            return Start(storage, "ISOTP");
        }

        public bool ProcessSequence(IExchangeStorage storage, object errorText, bool flag)
        {
            return Start(storage, "Script");
        }

        bool Start(IExchangeStorage storage, string type)
        {
            if (!executor.TryBegin())
            {
                manager.lastError = "A sequence is already running.";
                return false;
            }
            manager.lastError = "";
            exchangeStorage = storage;
            new Thread(() => executor.Run(storage, type)) { IsBackground = true }.Start();
            return true;
        }
    }

    /// <summary>Runs a storage's items in order; the ECU accepts each of them.</summary>
    public class CoSequenceExecutor : ISequenceExecutor, _ISequenceExecutorEvents_Event
    {
        int running;

        public event _ISequenceExecutorEvents_OnSequenceStepEventHandler OnSequenceStep;

        public event _ISequenceExecutorEvents_OnSequenceCompleteEventHandler OnSequenceComplete;

        public object ScriptHost => StandInScriptHost.Instance;

        internal bool TryBegin()
        {
            return Interlocked.CompareExchange(ref running, 1, 0) == 0;
        }

        internal void Run(IExchangeStorage storage, string type)
        {
            uint count = ((CarExchangeStorageLib.IExchangeStorage)storage).count;
            try
            {
                for (uint index = 1; index <= count; index++)
                {
                    OnSequenceStep?.Invoke(storage, type, index, count);
                }
            }
            catch (Exception)
            {
                // A listener that fails (a closed window) does not stop the sequence.
            }
            running = 0;
            try
            {
                OnSequenceComplete?.Invoke(storage, type, true);
            }
            catch (Exception)
            {
            }
        }
    }
}
