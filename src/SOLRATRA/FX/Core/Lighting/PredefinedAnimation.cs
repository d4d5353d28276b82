/*
 * Describes a predefined animation, as returned by GetPredefinedAnimations and passed to
 * PlayCustomizedPredifinedAnimation or SetDefaultPredefinedAnimation. ID, name and capabilities
 * are fixed at construction. Event, LEDs, brightness, tempo, duration, colors, direction, angle
 * and preview all remain settable. ToString renders most of the settable values as text.
 */
namespace SOLRATRA.FX.Core.Lighting
{
    using System.Collections.Generic;
    using System.Linq;
    using SOLRATRA.FX.Core.Constant;

    public sealed class PredefinedAnimation
    {
        /// <summary>
        /// Only six values come through the constructor; PlayOnEvent, LEDs, Brightness, Tempo,
        /// Duration and Colors start at their defaults: Static, null, 0, 0, 0 and null.
        /// </summary>
        public PredefinedAnimation
        (
            int id,
            string name,
            AnimationCapabilities capabilities,
            Direction direction,
            int angle,
            IList<Sequence> preview
        )
        {
            this.ID = id;
            this.Name = name;
            this.Capabilities = capabilities;
            this.Direction = direction;
            this.Angle = angle;
            this.Preview = preview;
        }

        public int ID { get; }
        public string Name { get; }
        public AnimationCapabilities Capabilities { get; }
        public PlayOnEvent PlayOnEvent { get; set; }
        public IList<int> LEDs { get; set; }
        public int Brightness { get; set; }
        public int Tempo { get; set; }
        public int Duration { get; set; }
        public uint[] Colors { get; set; }
        public Direction Direction { get; set; }
        public int Angle { get; set; }
        public IList<Sequence> Preview { get; set; }

        public override string ToString()
        {
            string result = string.Empty;

            try
            {
                // Same mapping as Animation.ToString: tempo 0 is SLOW and any other value FAST;
                // duration 0 is LOW, 1 is MED and anything else HIGH.
                string tempo = this.Tempo == 0 ? "SLOW" : "FAST";
                string duration = this.Duration == 0 ? "LOW" : this.Duration == 1 ? "MED" : "HIGH";
                // Space-separated LED IDs with a trailing space, or an empty string when LEDs is
                // null.
                string leds = this.LEDs?.Aggregate(string.Empty, (current, l) => current + (l + " "));
                leds = leds ?? string.Empty;

                string animation = string.Format("Animation => ID={0} Description={1}", this.ID, this.Name);

                result += animation + System.Environment.NewLine;
                result += new string('-', animation.Length) + System.Environment.NewLine;
                // Colors and Preview are not included in this text.
                result += string.Format("PlayOnEvent: {0}", this.PlayOnEvent) + System.Environment.NewLine;
                result += string.Format("LEDs: {0}", leds) + System.Environment.NewLine;
                result += string.Format("Brightness: {0}", this.Brightness) + System.Environment.NewLine;
                result += string.Format("Tempo: {0}", tempo) + System.Environment.NewLine;
                result += string.Format("Duration: {0}", duration) + System.Environment.NewLine;
                result += string.Format("Direction: {0}", this.Direction) + System.Environment.NewLine;
                result += string.Format("Angle: {0}", this.Angle) + System.Environment.NewLine;
            }
            catch
            {
                // Any exception discards the partial text and returns an empty string.
                result = string.Empty;
            }

            return result;
        }
    }
}
