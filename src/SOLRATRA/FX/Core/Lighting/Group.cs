/*
 * Immutable named group of LEDs with an ID; the LED list is kept by reference as passed to the
 * constructor.
 */
namespace SOLRATRA.FX.Core.Lighting
{
    using System.Collections.Generic;

    public sealed class Group
    {
        public Group(int id, string name, IList<Led> leds)
        {
            this.ID = id;
            this.Name = name;
            this.LEDs = leds;
        }

        public int ID { get; }
        public string Name { get; }
        public IList<Led> LEDs { get; }
    }
}
