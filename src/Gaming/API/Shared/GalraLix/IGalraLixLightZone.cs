/*
 * A read-only view of a light zone, with its location as an integer.
 */
namespace Gaming.API.Shared.GalraLix
{
    public interface IGalraLixLightZone
    {
        string Description { get; }
        int LightZoneIndex { get; }
        int Location { get; }
    }
}
