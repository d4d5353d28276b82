/*
 * Holds a custom lighting animation as an ID, a name and a list of sequences, and renders it as a
 * text dump. ToString walks each Sequence and each of its LightingAction entries, turning tempo
 * and duration numbers into words and colors into hex.
 */
namespace SOLRATRA.FX.Core.Lighting
{
    using System.Collections.Generic;
    using System.Linq;

    public sealed class Animation
    {
        /// <summary>
        /// Leaves Sequence null, so ToString's loop throws and returns an empty string until
        /// Sequence is assigned.
        /// </summary>
        public Animation(int id, string name)
        {
            this.ID = id;
            this.Name = name;
        }

        /// <summary>
        /// Name stays null here because it is get-only and is set only by the other constructor.
        /// </summary>
        public Animation()
        {
            this.Sequence = new List<Sequence>();
        }

        public int ID { get; set; }
        public string Name { get; }
        public IList<Sequence> Sequence { get; set; }

        public override string ToString()
        {
            string result = string.Empty;

            try
            {
                string animation = string.Format("Animation => ID={0} Description={1}", this.ID, this.Name);

                result += animation + System.Environment.NewLine;
                result += new string('-', animation.Length) + System.Environment.NewLine;

                foreach (var seq in this.Sequence)
                {
                    result += "Sequence:" + System.Environment.NewLine;
                    result += string.Format("\tIsLooped={0}", seq.IsLooped) + System.Environment.NewLine;
                    result += string.Format("\tPlayOnEvent={0}", seq.PlayOnEvent) + System.Environment.NewLine;
                    // Each LED ID is followed by a space, e.g. [3, 5] gives "3 5 "; a null list
                    // yields null, which the next line replaces.
                    string leds = seq.LEDs?.Aggregate(string.Empty, (current, l) => current + (l + " "));
                    leds = leds ?? string.Empty;
                    result += string.Format("\tLEDs:{0}", leds) + System.Environment.NewLine;
                    result += System.Environment.NewLine;

                    foreach (var action in seq.Actions)
                    {
                        string tempo = action.Tempo == 0 ? "SLOW" : "FAST";
                        // 0 is LOW, 1 is MED, and every other value, negatives included, is HIGH;
                        // the tempo check above treats only 0 as SLOW.
                        string duration = action.Duration == 0 ? "LOW" : action.Duration == 1 ? "MED" : "HIGH";

                        result += "\tAction:" + System.Environment.NewLine;
                        result += string.Format("\t\tEffect:{0}", action.Effect) + System.Environment.NewLine;
                        result += string.Format("\t\tDuration:{0}", duration) + System.Environment.NewLine;
                        result += string.Format("\t\tTempo:{0}", tempo) + System.Environment.NewLine;

                        string colors = string.Empty;
                        foreach (uint color in action.Color)
                        {
                            // Eight uppercase hex digits, zero-padded, e.g. 255 prints as
                            // 0x000000FF.
                            colors += string.Format("0x{0:X8} ", color);
                        }

                        result += string.Format("\t\tColors:{0}", colors) + System.Environment.NewLine;
                        result += System.Environment.NewLine;
                    }
                }
            }
            catch
            {
                // Any exception, such as a null Actions or Color list, discards the partial text.
                result = string.Empty;
            }

            return result;
        }
    }
}
