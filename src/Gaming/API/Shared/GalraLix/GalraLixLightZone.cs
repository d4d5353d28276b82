/*
 * An immutable light zone that fixes its description, index and location when it is built.
 */
namespace Gaming.API.Shared.GalraLix
{
    public class GalraLixLightZone : IGalraLixLightZone
    {
        public string Description { get; }
        public int LightZoneIndex { get; }
        public int Location { get; }

        public GalraLixLightZone(string description, int lightZoneIndex, LightLocation location)
        {
            Description = description;
            LightZoneIndex = lightZoneIndex;
            // The cast keeps only the LightLocation's underlying number, so callers see an int.
            Location = (int)location;
        }
    }
}
