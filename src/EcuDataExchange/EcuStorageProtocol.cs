using EcuWriteSequences;
using RallaRix;

namespace EcuDataExchange
{
    /// <summary>
    /// ME17.9.71 ("Umspritzt (GM)"), a member of the ME17.9.7 family: WriteSequenceHelper builds its
    /// write sequence.
    /// </summary>
    internal class EcuStorageProtocol : WriteSequenceHelper
    {
        public EcuStorageProtocol(ECUHelper.ECUType ecuType) : base(ecuType)
        {
        }
    }
}
