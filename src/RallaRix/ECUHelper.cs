using System;
using System.Collections.Generic;

namespace RallaRix
{
    /// <summary>
    /// Base of every ECU helper: the unit type, the functions it offers, its protocol data and the
    /// read and write sequences it builds.
    /// </summary>
    public abstract class ECUHelper
    {
        /// <summary>
        /// Members take implicit values from 0 in declaration order, so inserting one renumbers
        /// every later member. GROUP_ members are headers: CreateEcuHelper returns null for them.
        /// </summary>
        public enum ECUType
        {
            GROUP_M_opE_17_9_7_op1,
            ME17_9_7_VAZ,
            ME17_9_7_UAZ_M_E3,
            ME17_9_7_UAZ_ME_E3,
            ME17_9_7_UAZ_M_ME_E4,
            ME17_9_71,
            M7_9_7,
            EMS3132,
            M7_9_8,
            GROUP_M74_op5_opCAN,
            M74_orCAN,
            M74_5,
            M74_5_CAN,
            M74_5_Repair,
            GROUP_M75,
            M75,
            M75_Repair,
            GROUP_Mikas12,
            Mikas12,
            Mikas12_Repair,
            GROUP_M86,
            M86_NoProtect,
            M86_Protect,
            M86_Protect_Repair,
            GROUP_Delphi,
            Delphi_MR140,
            Delphi_HV240,
            Delphi_MR140_Repair,
            Delphi_HV240_Repair,
            Delphi_MT05_opdot2
        }

        public enum ECUFunctions
        {
            Read,
            Write
        }

        protected ECUType ecuType;

        public event EventHandler<ErrorEventArgs> OnError;

        public ECUHelper(ECUType ecuType)
        {
            this.ecuType = ecuType;
        }

        /// <summary>
        /// The functions this unit type offers.
        /// </summary>
        public abstract ECUFunctions[] ecuFunctions { get; }

        public abstract string GetProtocolData();

        /// <summary>
        /// The base returns false, so a unit type whose helper does not override this reports that
        /// it cannot build a read sequence.
        /// </summary>
        public virtual bool GenerateReadSequence(ref List<CarExchangeStorageLib.IExchangeStorage> storages, object fileName)
        {
            return false;
        }

        /// <summary>
        /// The base returns false unless a subclass overrides it.
        /// </summary>
        public virtual bool GenerateWriteSequence(ref List<CarExchangeStorageLib.IExchangeStorage> storages, byte[] data, object fileName)
        {
            return false;
        }

        public bool LoadProtocol(CarAPIUtilities.CarAPIUtilities utilities)
        {
            // Only loads the protocol definition and does not connect; Initialize does both.
            return utilities.protocolManager.LoadProtocol(GetProtocolData());
        }

        /// <summary>
        /// Loads the protocol and connects; false when either step fails.
        /// </summary>
        public bool Initialize(CarAPIUtilities.CarAPIUtilities utilities)
        {
            if (!LoadProtocol(utilities))
            {
                return false;
            }
            // Each cast throws InvalidCastException if the object does not implement that
            // interface.
            return ((CarAPILib.IConnectionControl)((CarAPILib.IPrioritySender)utilities.protocolManager.PrioritySender).ConnectionControl).Connect();
        }

        /// <summary>
        /// The default accepts any connection with an empty message. Overrides can return false and
        /// set a message to refuse.
        /// </summary>
        public virtual bool OnECUConnected(out string message)
        {
            message = "";
            return true;
        }

        public void FireOnError(ErrorEventArgs e)
        {
            // The null-conditional call makes raising with no subscribers a no-op.
            OnError?.Invoke(this, e);
        }

        /// <summary>
        /// Byte number index of value, 0 being the lowest.
        /// </summary>
        public static byte GetByte(uint value, int index)
        {
            // A uint shift uses only the low five bits of its count. So 0x12345678 gives 0x56 at
            // index 1, and index 4 shifts by 32&31 = 0, which gives 0x78 again.
            return (byte)(value >> (8 * index));
        }
    }
}
