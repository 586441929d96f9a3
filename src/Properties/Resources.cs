// The protocol definitions are hidden. Each accessor returns an opaque placeholder made from its
// own name, not the definition; the stand-in protocol manager takes it without parsing.
namespace RallaRix.Properties
{
    internal static class Resources
    {
        public static string CA81_Audi_Freescale_NEW => "@" + nameof(CA81_Audi_Freescale_NEW);

        public static string GetProtocolData() => "@" + nameof(GetProtocolData);

        public static string GetProtocolDefinition() => "@" + nameof(GetProtocolDefinition);

        public static string Me17_9_7Protocol() => "@" + nameof(Me17_9_7Protocol);

        public static string Ems3132Protocol() => "@" + nameof(Ems3132Protocol);

        public static string M7_9_8Protocol() => "@" + nameof(M7_9_8Protocol);

        public static string M74_5Protocol() => "@" + nameof(M74_5Protocol);

        public static string M74_5CanProtocol() => "@" + nameof(M74_5CanProtocol);

        public static string RepairProtocol() => "@" + nameof(RepairProtocol);

        public static string M74Protocol() => "@" + nameof(M74Protocol);
    }
}
