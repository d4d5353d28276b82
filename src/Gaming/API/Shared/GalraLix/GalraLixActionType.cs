/*
 * Combinable bit flags for light effects; the three light names are aliases of the first three
 * flags.
 */
using System;

namespace Gaming.API.Shared.GalraLix
{
    [Flags]
    public enum GalraLixActionType
    {
        Morph = 1,
        Pulse = 2,
        Color = 4,
        MorphingLights = Morph,
        PulsingLights = Pulse,
        SingleColor = Color,
        Breathing = 8,
    }
}
