/*
 * A Profile bundles a name, an image byte array, a lighting part, a macro part and macro mode
 * colors under one ID. LightingProfile has slots for a custom Animation and a PredefinedAnimation.
 * MacroProfile holds the per-key actions.
 */
namespace SOLRATRA.FX.Core.Profile
{
    using System.Collections.Generic;

    using SOLRATRA.FX.Core.Lighting;
    using SOLRATRA.FX.Core.Macro;

    public sealed class Profile
    {
        /// <summary>
        /// Only ID is read-only; every other value can be replaced after construction.
        /// </summary>
        public Profile(int id, string name, byte[] image, LightingProfile lightingProfile, MacroProfile macroProfile, uint[] macroModesColors)
        {
            this.ID = id;
            this.Name = name;
            this.LightingProfile = lightingProfile;
            this.MacroProfile = macroProfile;
            this.Image = image;
            this.MacroModesColors = macroModesColors;
        }

        public int ID { get; }
        public string Name { get; set; }
        public byte[] Image { get; set; }
        public LightingProfile LightingProfile { get; set; }
        public MacroProfile MacroProfile { get; set; }
        public uint[] MacroModesColors { get; set; }
    }

    public sealed class LightingProfile
    {
        public Animation Animation { get; set; }
        public PredefinedAnimation PredefinedAnimation { get; set; }
    }

    public sealed class MacroProfile
    {
        public IList<ActionPerKey> KeyActions { get; set; }
    }
}
