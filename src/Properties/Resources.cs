// The protocol definitions are hidden. Each accessor returns an opaque placeholder made from its
// own name, not the definition; the stand-in protocol manager takes it without parsing.
namespace RallaRix.Properties
{
    internal static class Resources
    {
        public static string CA81_Audi_Freescale_NEW => "@" + nameof(CA81_Audi_Freescale_NEW);

        public static string GetProtocolData() => "@" + nameof(GetProtocolData);

        public static string GetProtocolDefinition() => "@" + nameof(GetProtocolDefinition);

        public static string ken5ngjSt() => "@" + nameof(ken5ngjSt);

        public static string JgIZ9JSq4() => "@" + nameof(JgIZ9JSq4);

        public static string vb2bIs4fr() => "@" + nameof(vb2bIs4fr);

        public static string QYJvVogYO() => "@" + nameof(QYJvVogYO);

        public static string BlcKgeU41() => "@" + nameof(BlcKgeU41);

        public static string zbkWFV1Gx() => "@" + nameof(zbkWFV1Gx);

        public static string rLgoCgTRg() => "@" + nameof(rLgoCgTRg);
    }
}
