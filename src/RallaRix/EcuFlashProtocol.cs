using EcuProtocolScripts;

namespace RallaRix
{
    /// <summary>
    /// Delphi MR140 and HV240 and their repair types: EcuProtocolHandler, which serves the Delphi
    /// group, builds their sequences from the memory map it gives each type.
    /// </summary>
    internal class EcuFlashProtocol : EcuProtocolHandler
    {
        public EcuFlashProtocol(ECUHelper.ECUType ecuType) : base(ecuType)
        {
        }
    }
}
