// The program's strings are hidden. No decoder is written here: GetString returns an opaque
// placeholder made from the id (for example "#13558"), not the real text.
namespace StringResources
{
    public static class StringLookup
    {
        public static string GetString(int id) => "#" + id;

        public static string Get(int id) => GetString(id);
    }
}
