/*
 * Describes the lighting of a headset with two zones to callers of IAfxLogic, using fixed tables
 * built once in the constructor and looked up in both directions. Brightness levels, zone indexes
 * and animation tempos are turned into single bytes and back again. Zone bytes are built by OR-ing
 * per-zone bit masks, and brightness bytes are read back by nearest match. Each animation type is
 * served by a nested IAnimationDefinition that owns its own tempo table and Supported flags. The
 * class-level tempo methods only look up the definition and forward to it.
 */
using Gaming.API.Shared;
using Gaming.API.Shared.GalraLix;
using System.Collections.Generic;
using System.Linq;

namespace Gaming.Device.Devices
{
    public class AW988HeadsetVersionFenlarioAfx10 : IAfxLogic
    {
        /// <summary>
        /// Filled from the keys of animationDefinitions at the end of the constructor, so it lists
        /// the same seven types in that dictionary's enumeration order.
        /// </summary>
        private AnimationType[] supportedAnimations;
        /// <summary>
        /// Keyed by animation type; all tempo lookups and GetAnimationDefinition go through it, and
        /// a missing key falls back to a default instead of throwing.
        /// </summary>
        private Dictionary<AnimationType, IAnimationDefinition> animationDefinitions;
        private List<IGalraLixLightZone> galraLixLightZones;
        /// <summary>
        /// Five levels, each mapped to a distinct byte; UnmapBrightnessLevel relies on the bytes
        /// being distinct to turn a value back into one key.
        /// </summary>
        private Dictionary<BrightnessLevel, byte> brightnessMap;
        /// <summary>
        /// Zone index to bit mask, 0 to 0x11 and 1 to 0x22. Masks must stay distinct and must not
        /// overlap, so that a combined byte decodes back to the same indexes. With overlapping
        /// masks such as 0x11 and 0x13, mapping [1] would give 0x13, and that decodes as [0, 1].
        /// </summary>
        private Dictionary<int, byte> zoneMap;

        public IGalraLixLightZone[] LightZones
        {
            // List.ToArray builds a new array on every read, so callers cannot add or remove
            // zones; the zone objects themselves are shared.
            get { return galraLixLightZones.ToArray(); }
        }

        public IDeviceDescription DeviceDescription { get; }

        public int LightZoneCount { get; }

        public GalraLixActionType LightingCapabilities { get; }

        public IGalraLixLightZone GetLightData(int index)
        {
            // Matches on each zone's LightZoneIndex; returns null when no zone matches, and
            // SingleOrDefault would throw if two zones shared an index.
            return galraLixLightZones.SingleOrDefault(x => x.LightZoneIndex == index);
        }

        /// <summary>
        /// Nothing needs setting up or tearing down here, so Initialize and Release both report
        /// success without touching state.
        /// </summary>
        public bool Initialize()
        {
            return true;
        }

        public bool Release()
        {
            return true;
        }

        public AnimationType[] GetSupportedAnimations()
        {
            return supportedAnimations;
        }

        public byte ConvertTempo(AnimationType animation, AnimationsTempo tempo)
        {
            // An animation type with no definition yields 0x00; a known type defers to its
            // definition, whose own table may throw for a tempo it lacks.
            return animationDefinitions.ContainsKey(animation)
                ? animationDefinitions[animation].ConvertTempo(tempo)
                : (byte)0x00;
        }

        public AnimationsTempo ConvertTempo(AnimationType animation, byte tempo)
        {
            // Reverse of the method above; an unregistered animation type falls back to Normal.
            return animationDefinitions.ContainsKey(animation)
                ? animationDefinitions[animation].ConvertTempo(tempo)
                : AnimationsTempo.Normal;
        }

        public IAnimationDefinition GetAnimationDefinition(AnimationType animationType)
        {
            // Returns null for an animation type with no definition, for example one not added in
            // the constructor.
            return !animationDefinitions.ContainsKey(animationType) ? null : animationDefinitions[animationType];
        }

        public byte MapBrightnessLevel(BrightnessLevel brightnessLevel)
        {
            // Direct indexer lookup, so Medium gives 0x4c; a level that is not one of the five
            // keys throws KeyNotFoundException.
            return brightnessMap[brightnessLevel];
        }

        /// <summary>
        /// Aggregate keeps whichever of two values is nearer to brightness, and on a tie it keeps
        /// the later one. For 0x40 (64), the candidates 25, 51, 76, 127 and 255 sit at distances
        /// 39, 13, 12, 63 and 191, so 76 (0x4c) survives and Medium is returned.
        /// </summary>
        public BrightnessLevel UnmapBrightnessLevel(byte brightness)
        {
            // Find the closest
            var closestValue = brightnessMap.Values.Aggregate((x, y) => (System.Math.Abs(x - brightness) < System.Math.Abs(y - brightness) ? x : y));
            // The map's bytes are distinct, so Single finds exactly one entry for the chosen byte.
            return brightnessMap.Single(x => x.Value == closestValue).Key;
        }

        public byte MapLightIndexes(int[] zoneIndexes)
        {
            // Starts empty, so an empty array or one with only unknown indexes maps to 0x00.
            byte zone = 0x00;
            foreach (var index in zoneIndexes)
            {
                if (zoneMap.ContainsKey(index))
                {
                    // Indexes not in zoneMap are skipped silently; [0, 1] gives 0x11 | 0x22 =
                    // 0x33.
                    zone |= zoneMap[index];
                }
            }
            return zone;
        }

        public int[] UnmapLightIndexes(byte zone)
        {
            List<int> zones = new List<int>();
            foreach (var zoneMask in zoneMap.Values)
            {
                // A zone counts only when every bit of its mask is set: 0x33 gives [0, 1], 0x11
                // gives [0], and 0x01 gives nothing because 0x11 also needs bit 0x10.
                if ((zoneMask & zone) == zoneMask)
                {
                    // Add to list
                    zones.Add(zoneMap.Single(x => (x.Value == zoneMask)).Key);
                }
            }
            // Indexes come out in zoneMap's enumeration order, not in the order they were given to
            // MapLightIndexes.
            return zones.ToArray();
        }


        /// <summary>
        /// Every table is filled here before any lookup can run; the supported-animation list is
        /// built last, because it reads the keys of animationDefinitions.
        /// </summary>
        public AW988HeadsetVersionFenlarioAfx10(string name, string description)
        {
            DeviceDescription = new DeviceDescription
            {
                DeviceName = name,
                Description = description
            };

            // Light zones
            galraLixLightZones = new List<IGalraLixLightZone>
            {
                new GalraLixLightZone("Alien Head", 0x00, LightLocation.HEADSET_ALIEN_HEAD),
                new GalraLixLightZone("Dual Tron Bar", 0x01, LightLocation.TRON_BAR)
            };
            // Counted from the list just built, so it is 2.
            LightZoneCount = galraLixLightZones.Count;

            // These three flags form the capability value the device reports; the per-animation
            // Supported flags are set separately inside each definition.
            LightingCapabilities = GalraLixActionType.PulsingLights | GalraLixActionType.MorphingLights | GalraLixActionType.SingleColor;

            animationDefinitions = new Dictionary<AnimationType, IAnimationDefinition>();
            animationDefinitions.Add(AnimationType.Off, new OffAnimation());
            animationDefinitions.Add(AnimationType.SingleColor, new SingleColorAnimation());
            animationDefinitions.Add(AnimationType.Pulsing, new PulsingAnimation());
            animationDefinitions.Add(AnimationType.Breathing, new BreathingAnimation());
            animationDefinitions.Add(AnimationType.Morphing, new MorphingAnimation());
            animationDefinitions.Add(AnimationType.Spectrum, new SpectrumAnimation());
            animationDefinitions.Add(AnimationType.Arrow, new ArrowAnimation());

            // Bytes rise strictly from Lowest 0x19 (25) to Highest 0xff (255), so nearest-match
            // reverse lookup stays well defined.
            brightnessMap = new Dictionary<BrightnessLevel, byte>();
            brightnessMap.Add(BrightnessLevel.Lowest, 0x19);
            brightnessMap.Add(BrightnessLevel.Low, 0x33);
            brightnessMap.Add(BrightnessLevel.Medium, 0x4c);
            brightnessMap.Add(BrightnessLevel.High, 0x7f);
            brightnessMap.Add(BrightnessLevel.Highest, 0xff);

            zoneMap = new Dictionary<int, byte>();
            zoneMap.Add(0x00, 0x11);
            zoneMap.Add(0x01, 0x22);

            // Generate the animationlist
            supportedAnimations = (from x in animationDefinitions
                                   select x.Key).ToArray();
        }

        /// <summary>
        /// Has no tempo: both conversions return constants whatever is passed, and only the zone
        /// flags are set.
        /// </summary>
        public class OffAnimation : IAnimationDefinition
        {
            public AnimationType AnimationType { get; }
            public Dictionary<AnimationsTempo, byte> Tempo { get; }
            public IAnimationSupported Supported { get; set; }

            public byte ConvertTempo(AnimationsTempo tempo)
            {
                return 0x00;
            }
            public AnimationsTempo ConvertTempo(byte tempo)
            {
                return AnimationsTempo.Normal;
            }
            public OffAnimation()
            {
                AnimationType = AnimationType.Off;
                Supported = new AnimationSupported()
                {
                    OneZoneSupported = true,
                    TwoZonesSupported = true
                };
            }
        }

        /// <summary>
        /// Also has no tempo, like Off, but also accepts colour A.
        /// </summary>
        public class SingleColorAnimation : IAnimationDefinition
        {
            public AnimationType AnimationType { get; }
            public Dictionary<AnimationsTempo, byte> Tempo { get; }
            public IAnimationSupported Supported { get; set; }
            public byte ConvertTempo(AnimationsTempo tempo)
            {
                return 0x00;
            }
            public AnimationsTempo ConvertTempo(byte tempo)
            {
                return AnimationsTempo.Normal;
            }

            public SingleColorAnimation()
            {
                AnimationType = AnimationType.SingleColor;
                Supported = new AnimationSupported()
                {
                    ColorASupported = true,
                    OneZoneSupported = true,
                    TwoZonesSupported = true
                };
            }
        }

        public class PulsingAnimation : IAnimationDefinition
        {
            public AnimationType AnimationType { get; }
            public Dictionary<AnimationsTempo, byte> Tempo { get; }
            public IAnimationSupported Supported { get; set; }

            /// <summary>
            /// Private per-animation tempo table that both ConvertTempo overloads read.
            /// </summary>
            private readonly Dictionary<AnimationsTempo, byte> tempoConversion;

            public byte ConvertTempo(AnimationsTempo tempo)
            {
                // Indexer lookup, so a tempo missing from the table throws KeyNotFoundException.
                return tempoConversion[tempo];
            }

            public AnimationsTempo ConvertTempo(byte tempo)
            {
                // An unmatched byte makes SingleOrDefault return the default pair, whose Key is
                // the enum's zero value; 0x0f gives Normal, but 0x10 matches nothing.
                return tempoConversion.SingleOrDefault(x => x.Value == tempo).Key;
            }

            public PulsingAnimation()
            {
                AnimationType = AnimationType.Pulsing;
                // Steps of 5, from 0x05 (5) up to 0x19 (25).
                tempoConversion = new Dictionary<AnimationsTempo, byte>
                {
                    { AnimationsTempo.Slowest, 0x05 },
                    { AnimationsTempo.Slow, 0x0a },
                    { AnimationsTempo.Normal, 0x0f },
                    { AnimationsTempo.Fast, 0x14 },
                    { AnimationsTempo.Fastest, 0x19 }
                };
                Supported = new AnimationSupported()
                {
                    ColorASupported = true,
                    OneZoneSupported = true,
                    TwoZonesSupported = true
                };
            }
        }


        /// <summary>
        /// Uses the same tempo bytes as Morphing and Arrow, but accepts only colour A.
        /// </summary>
        public class BreathingAnimation : IAnimationDefinition
        {
            public AnimationType AnimationType { get; }
            public Dictionary<AnimationsTempo, byte> Tempo { get; }
            public IAnimationSupported Supported { get; set; }

            private readonly Dictionary<AnimationsTempo, byte> tempoConversion;

            public byte ConvertTempo(AnimationsTempo tempo)
            {
                return tempoConversion[tempo];
            }
            public AnimationsTempo ConvertTempo(byte tempo)
            {
                return tempoConversion.SingleOrDefault(x => x.Value == tempo).Key;
            }
            public BreathingAnimation()
            {
                AnimationType = AnimationType.Breathing;
                Supported = new AnimationSupported()
                {
                    ColorASupported = true,
                    OneZoneSupported = true,
                    TwoZonesSupported = true
                };

                // Steps of 10, from 0x0a (10) up to 0x32 (50).
                tempoConversion = new Dictionary<AnimationsTempo, byte>
                {
                    { AnimationsTempo.Slowest, 0x0a },
                    { AnimationsTempo.Slow, 0x14 },
                    { AnimationsTempo.Normal, 0x1e },
                    { AnimationsTempo.Fast, 0x28 },
                    { AnimationsTempo.Fastest, 0x32 }
                };

            }
        }

        /// <summary>
        /// The only definition here with both colour A and colour B flags set.
        /// </summary>
        public class MorphingAnimation : IAnimationDefinition
        {
            public AnimationType AnimationType { get; }
            public Dictionary<AnimationsTempo, byte> Tempo { get; }
            public IAnimationSupported Supported { get; set; }

            private readonly Dictionary<AnimationsTempo, byte> tempoConversion;

            public byte ConvertTempo(AnimationsTempo tempo)
            {
                return tempoConversion[tempo];
            }

            public AnimationsTempo ConvertTempo(byte tempo)
            {
                return tempoConversion.SingleOrDefault(x => x.Value == tempo).Key;
            }

            public MorphingAnimation()
            {
                AnimationType = AnimationType.Morphing;
                Supported = new AnimationSupported()
                {
                    ColorASupported = true,
                    ColorBSupported = true,
                    OneZoneSupported = true,
                    TwoZonesSupported = true
                };


                tempoConversion = new Dictionary<AnimationsTempo, byte>
                {
                    { AnimationsTempo.Slowest, 0x0a },
                    { AnimationsTempo.Slow, 0x14 },
                    { AnimationsTempo.Normal, 0x1e },
                    { AnimationsTempo.Fast, 0x28 },
                    { AnimationsTempo.Fastest, 0x32 }
                };

            }
        }

        /// <summary>
        /// Has no colour flags and uses the widest tempo range.
        /// </summary>
        public class SpectrumAnimation : IAnimationDefinition
        {
            public AnimationType AnimationType { get; }
            public Dictionary<AnimationsTempo, byte> Tempo { get; }
            public IAnimationSupported Supported { get; set; }

            private readonly Dictionary<AnimationsTempo, byte> tempoConversion;
            public byte ConvertTempo(AnimationsTempo tempo)
            {
                return tempoConversion[tempo];
            }

            public AnimationsTempo ConvertTempo(byte tempo)
            {
                return tempoConversion.SingleOrDefault(x => x.Value == tempo).Key;
            }

            public SpectrumAnimation()
            {
                AnimationType = AnimationType.Spectrum;
                Supported = new AnimationSupported()
                {
                    OneZoneSupported = true,
                    TwoZonesSupported = true
                };


                // Steps of 15, from 0x0f (15) up to 0x4b (75).
                tempoConversion = new Dictionary<AnimationsTempo, byte>
                {
                    { AnimationsTempo.Slowest, 0x0f },
                    { AnimationsTempo.Slow, 0x1e },
                    { AnimationsTempo.Normal, 0x2d },
                    { AnimationsTempo.Fast, 0x3c },
                    { AnimationsTempo.Fastest, 0x4b }
                };
            }
        }

        /// <summary>
        /// Sets TwoZonesSupported but leaves OneZoneSupported false, unlike every other definition
        /// in this class.
        /// </summary>
        public class ArrowAnimation : IAnimationDefinition
        {
            public AnimationType AnimationType { get; }
            public Dictionary<AnimationsTempo, byte> Tempo { get; }
            public IAnimationSupported Supported { get; set; }

            private readonly Dictionary<AnimationsTempo, byte> tempoConversion;

            public byte ConvertTempo(AnimationsTempo tempo)
            {
                return tempoConversion[tempo];
            }

            public AnimationsTempo ConvertTempo(byte tempo)
            {
                return tempoConversion.SingleOrDefault(x => x.Value == tempo).Key;
            }

            public ArrowAnimation()
            {
                AnimationType = AnimationType.Arrow;
                Supported = new AnimationSupported()
                {
                    ColorASupported = true,
                    TwoZonesSupported = true
                };


                tempoConversion = new Dictionary<AnimationsTempo, byte>
                {
                    { AnimationsTempo.Slowest, 0x0a },
                    { AnimationsTempo.Slow, 0x14 },
                    { AnimationsTempo.Normal, 0x1e },
                    { AnimationsTempo.Fast, 0x28 },
                    { AnimationsTempo.Fastest, 0x32 }
                };

            }
        }
    }
}
