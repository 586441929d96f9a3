// ECUConfiguratorLib: the interfaces of the vendor's protocol configurator that the program names
// (protocol, script, parameter groups and response parameters). The stand-in protocol itself is in
// CarAPILib.cs; its definition is hidden, so it has no parameter groups.
namespace ECUConfiguratorLib
{
    public delegate void _IResponseParameterEvents_OnChangeValueEventHandler(int tag, object value, double progress);

    public interface IProtocol
    {
        object Parameters { get; }

        object Script { get; }
    }

    public interface IScript
    {
        object ScriptHost { get; }
    }

    public interface IParameters
    {
        object GroupsList { get; }
    }

    public interface IExchangeGroupsList
    {
        object GetGroupByName(string name);
    }

    public interface IExchangeGroup
    {
        object UnitsList { get; }
    }

    public interface IExchangeUnitsList
    {
        uint count { get; }

        object get_Items(uint index);
    }

    public interface IExchangeUnit
    {
        uint count { get; }

        object get_Items(uint index);
    }

    public interface IResponseParameter
    {
        int tag { get; set; }

        bool Listened { get; }

        object Abbreviation { get; }

        void AddListener(object listener);

        void RemoveListener(object listener);
    }

    public interface _IResponseParameterEvents_Event
    {
        event _IResponseParameterEvents_OnChangeValueEventHandler OnChangeValue;
    }
}
