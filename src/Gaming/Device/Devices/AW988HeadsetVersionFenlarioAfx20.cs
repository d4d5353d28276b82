/*
 * Converts generic lighting settings into this headset's byte values: brightness percentages and
 * levels, packed colors, per-animation tempos and zone bitmasks. It also maps effects and
 * predefined animation IDs to animation types. The predefined animation list is built from the
 * shared device metadata the first time PredefinedAnimations is read, then reused. Apart from that
 * cache, the mapping methods use only the two lookup tables filled in the constructor.
 */
using System;
using System.Collections.Generic;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Lighting;
using Gaming.API.Shared;
using Gaming.API.Shared.GalraLix;
using Gaming.API.Shared.RenreRa;
using Gaming.Device.Devices.AFX2;
using AnimationCapabilities = SOLRATRA.FX.Core.Lighting.AnimationCapabilities;

namespace Gaming.Device.Devices
{
    public class AW988HeadsetVersionFenlarioAfx20 : IAfx20Logic
    {
        /// <summary>
        /// Built once, on first access, from the metadata as it is at that moment; later metadata
        /// changes are not seen.
        /// </summary>
        private readonly Lazy<IList<PredefinedAnimation>> predefinedAnimationsCache;
        private Dictionary<BrightnessLevel, byte> brightnessMap;
        private Dictionary<int, byte> zoneMap;

        public AW988HeadsetVersionFenlarioAfx20()
        {
            this.predefinedAnimationsCache = new Lazy<IList<PredefinedAnimation>>(() => ToPredefinedAnimations(GetStaticInfo));

            // Maps SOLRATRA brightness to device brightness values.
            this.brightnessMap = new Dictionary<BrightnessLevel, byte>();
            // Device brightness values for Level1 to Level5. MapBrightnessLevel indexes this map
            // directly, so a level missing here throws KeyNotFoundException.
            this.brightnessMap.Add(BrightnessLevel.Level1, 25);
            // These equal the MapBrightness outputs 0x19, 0x33, 0x4C, 0x7F and 0xFF, so both
            // brightness paths yield the same device bytes.
            this.brightnessMap.Add(BrightnessLevel.Level2, 51);
            this.brightnessMap.Add(BrightnessLevel.Level3, 76);
            this.brightnessMap.Add(BrightnessLevel.Level4, 127);
            this.brightnessMap.Add(BrightnessLevel.Level5, 255);

            // Maps SOLRATRA zone indexes to device zone values.
            this.zoneMap = new Dictionary<int, byte>();
            // 0x11 and 0x22 share no bits, so MapLightIndexes can OR them; both together give
            // 0x33, the headset's AllZones value.
            this.zoneMap.Add(1, 0x11);
            this.zoneMap.Add(2, 0x22);
        }

        /// <summary>
        /// Read on each access rather than stored, so it returns whatever the singleton holds at
        /// that moment.
        /// </summary>
        public DeviceMetadata GetStaticInfo { get { return DeviceMetadataReader.Instance.metaData; } }
        public IList<PredefinedAnimation> PredefinedAnimations { get { return this.predefinedAnimationsCache.Value; } }

        /// <summary>
        /// Steps up by percentage: 0 gives 0, up to 10 gives 0x19, up to 20 gives 0x33, up to 30
        /// gives 0x4C, up to 50 gives 0x7F and above 50 gives 0xFF. Example: 45 gives 0x7F.
        /// Negative values fall into the first step and give 0x19.
        /// </summary>
        public byte MapBrightness(int brightnessPct)
        {
            if (brightnessPct == 0)
            {
                return 0;
            }
            else if (brightnessPct <= 10)
            {
                return 0x19;
            }
            else if (brightnessPct <= 20)
            {
                return 0x33;
            }
            else if (brightnessPct <= 30)
            {
                return 0x4C;
            }
            else if (brightnessPct <= 50)
            {
                return 0x7F;
            }
            else
            {
                return 0xFF;
            }
        }

        public LedColor MapColor(uint value, int brightnessPct)
        {
            byte alpha = MapBrightness(brightnessPct);
            // Bits 16-23, 8-15 and 0-7 of value become the first three bytes, and bits 24-31 are
            // dropped. The fourth byte is the brightness from MapBrightness. Example: 0xFF8000 at
            // 40 gives (255, 128, 0, 0x7F).
            return new LedColor((byte)((value >> 16) & 0xFF), (byte)((value >> 8) & 0xFF), (byte)(value & 0xFF), alpha);
        }

        /// <summary>
        /// Tempos 0 to 2 run from fastest to slowest and map to falling bytes; any other tempo gets
        /// the middle byte. Static and Monochrome always give 0, whatever the tempo.
        /// </summary>
        public byte MapTempo(AnimationType animation, int tempo)
        {
            // Handle the fact that Static and Monochrome are in the less-than-3-tempo-values category
            if (animation == AnimationType.Static || animation == AnimationType.Monochrome)
            {
                return 0x00;
            }
            else if (animation == AnimationType.Spectrum)
            {
                switch (tempo)
                {
                    // Quick
                    case 0:
                        return 0x4B;
                    // Medium
                    case 1:
                        return 0x2D;
                    // Slow
                    case 2:
                        return 0x0F;
                    // Medium (as default)
                    default:
                        return 0x2D;
                }
            }
            else if (animation == AnimationType.Pulse)
            {
                switch (tempo) {
                    case 0:
                        return 0x19;
                    case 1:
                        return 0x0F;
                    case 2:
                        return 0x05;
                    default:
                        return 0x0F;
                }
            }
            else
            {
                switch (tempo)
                {
                    // Fast
                    case 0:
                        return 0x32;
                    // Normal
                    case 1:
                        return 0x1E;
                    // Slow
                    case 2:
                        return 0x0A;
                    // Normal (as default)
                    default:
                        return 0x1E;
                }
            }
        }

        /// <summary>
        /// ORs the device bits of every known index; unknown indexes are skipped and an empty list
        /// gives 0. Example: [1, 2, 7] gives 0x11 | 0x22 = 0x33.
        /// </summary>
        public byte MapLightIndexes(IList<int> zoneIndexes)
        {
            byte output = 0;
            foreach (int index in zoneIndexes)
            {
                if (this.zoneMap.ContainsKey(index))
                {
                    output = (byte)(output | this.zoneMap[index]);
                }
            }
            return output;
        }

        public byte MapBrightnessLevel(BrightnessLevel brightnessLevel)
        {
            return this.brightnessMap[brightnessLevel];
        }

        public API.Shared.AnimationType MapEffectToAnimationType(Effect effect)
        {
            // Only these three effects map; any other effect value throws a plain Exception.
            switch (effect)
            {
                case Effect.Static:
                    return API.Shared.AnimationType.Monochrome;
                case Effect.Breathing:
                    return API.Shared.AnimationType.Blink;
                case Effect.Blinking:
                    return API.Shared.AnimationType.Pulse;
                default:
                    throw new Exception("Unknown effect " + effect);
            }
        }

        public API.Shared.AnimationType MapAnimationIDtoType(int predefinedAnimationId)
        {
            // The int is cast without a range check, so any value outside these seven cases,
            // whether defined in the enum or not, throws.
            switch ((PredefinedAnimationsIDsEnum)predefinedAnimationId)
            {
                case PredefinedAnimationsIDsEnum.Morph: return API.Shared.AnimationType.Blink;
                case PredefinedAnimationsIDsEnum.Pulse: return API.Shared.AnimationType.Pulse;
                case PredefinedAnimationsIDsEnum.Color: return API.Shared.AnimationType.Monochrome;
                case PredefinedAnimationsIDsEnum.Breathing: return API.Shared.AnimationType.Breathing;
                case PredefinedAnimationsIDsEnum.Spectrum: return API.Shared.AnimationType.Spectrum;
                case PredefinedAnimationsIDsEnum.Arrow: return API.Shared.AnimationType.Arrow;
                case PredefinedAnimationsIDsEnum.StaticDefaultBlue: return API.Shared.AnimationType.Monochrome;
                default:
                    throw new Exception("Unknown predefined animation " + predefinedAnimationId);
            }
        }

        /// <summary>
        /// Converts the metadata animations one to one, in order. Missing metadata, lighting info
        /// or animation list gives an empty list rather than an exception.
        /// </summary>
        private static IList<PredefinedAnimation> ToPredefinedAnimations(DeviceMetadata metadata)
        {
            var predefinedAnimations = new List<PredefinedAnimation>();

            var animations = metadata?.LigthingInfo?.Animations;

            if (animations == null)
            {
                return new List<PredefinedAnimation>();
            }

            foreach (var item in animations)
            {
                var coreCapabilities = item.Capabilities;
                // Core enum values are cast across by number, so the two enum sets have to keep
                // matching underlying values; the last argument is passed as null.
                var capabilities = new AnimationCapabilities(
                    (SupportLevel)coreCapabilities.SupportLevel,
                    (WorkingMode)coreCapabilities.WorkingMode,
                    coreCapabilities.SupportsBrightnessCtrl,
                    coreCapabilities.SupportsTempoCtrl,
                    coreCapabilities.SupportsDurationCtrl,
                    coreCapabilities.NumberOfColorSupported,
                    (Direction)coreCapabilities.SupportedDirections,
                    coreCapabilities.SupportsAngleCtrl,
                    null);

                var sequences = new List<Sequence>();
                PredefinedAnimation predefinedAnimation;
                // An animation without sequences still gets an entry, with an empty sequence list.
                if (item.Sequences != null)
                {
                    foreach (var sequenceInfo in item.Sequences)
                    {
                        var actions = new List<LightingAction>();
                        foreach (var actionInfo in sequenceInfo.Actions)
                        {
                            actions.Add(new LightingAction()
                            {
                                Effect = (Effect)actionInfo.Effect,
                                Duration = actionInfo.Duration,
                                Tempo = actionInfo.Tempo,
                                Color = actionInfo.Colors,
                            });
                        }

                        var sequence = new Sequence()
                        {
                            PlayOnEvent = (PlayOnEvent)sequenceInfo.PlayOnEvent,
                            IsLooped = sequenceInfo.IsLooped,
                            LEDs = new List<int>(sequenceInfo.LEDs),
                            Actions = actions,
                        };

                        sequences.Add(sequence);
                    }
                }

                predefinedAnimation = new PredefinedAnimation(
                                item.ID,
                                item.Description,
                                capabilities,
                                (Direction)item.Direction,
                                item.Angle,
                                sequences
                                );
                predefinedAnimation.Tempo = item.Tempo;
                predefinedAnimation.Duration = item.Duration;
                predefinedAnimation.Colors = item.Colors;
                predefinedAnimation.Brightness = item.Brightness;

                predefinedAnimations.Add(predefinedAnimation);
            }
            return predefinedAnimations;
        }
    }
}
