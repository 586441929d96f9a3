// DiscoAPILib: a plain stand-in for the diagnostic adapter's access library. InitEx opens the
// adapter, GUID gives the stand-in's serial bytes and Uninit closes it.
namespace DiscoAPILib
{
    public enum DeviceOpenMode
    {
        opExclusive
    }

    public enum DeviceUpdateMode
    {
        None,
        upWantMessages
    }

    public interface IDevice
    {
        object GUID { get; }

        bool InitEx(ref string guid, ref string message, DeviceOpenMode openMode, DeviceUpdateMode updateMode);

        void Uninit();
    }

    public class CoDiscoAPIClass : IDevice
    {
        bool opened;

        public object GUID => opened ? new byte[] { 0x52, 0x58, 0x00, 0x01 } : null;

        public bool InitEx(ref string guid, ref string message, DeviceOpenMode openMode, DeviceUpdateMode updateMode)
        {
            opened = true;
            return true;
        }

        public void Uninit()
        {
            opened = false;
        }
    }
}
