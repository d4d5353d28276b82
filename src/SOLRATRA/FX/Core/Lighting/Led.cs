/*
 * Immutable LED record with ID, name, LedCapabilities and PseudoDeviceIndex, all fixed by the
 * constructor; pseudoDeviceIndex is the third argument and capabilities the last.
 */
namespace SOLRATRA.FX.Core.Lighting
{
    public sealed class Led
    {
        public Led(int id, string name, int pseudoDeviceIndex, LedCapabilities capabilities)
        {
            this.ID = id;
            this.Name = name;
            this.Capabilities = capabilities;
            this.PseudoDeviceIndex = pseudoDeviceIndex;
        }

        public int ID { get; }
        public string Name { get; }
        public LedCapabilities Capabilities { get; }
        public int PseudoDeviceIndex { get;}
    }
}
