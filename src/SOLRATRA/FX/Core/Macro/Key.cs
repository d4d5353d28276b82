/*
 * Immutable key record with ID, name, an integer Flags value and KeyCapabilities; Flags is a plain
 * int, not one of the enums in Constant.
 */
namespace SOLRATRA.FX.Core.Macro
{
    public sealed class Key
    {
        public Key(int id, string name, int flags, KeyCapabilities capabilities)
        {
            this.ID = id;
            this.Name = name;
            this.Flags = flags;
            this.Capabilities = capabilities;
        }

        public int ID { get; }
        public string Name { get; }
        public int Flags { get; }
        public KeyCapabilities Capabilities { get; }
    }
}
