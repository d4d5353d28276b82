/*
 * Turns keyboard lighting requests into KeyboardDevice calls for single LEDs, zones, macro keys
 * and the whole keyboard. The constructor registers a check callback and a processor callback per
 * request type with the DeviceManager's SynchronizedQueue, and the public methods only wrap their
 * arguments into an entry and invoke the delegate that registration returned. A check compares a
 * new entry with a given array of entries and answers a bool, while a processor turns one entry
 * into device calls. The animation processors build a LightData per LED, pad other LEDs dark when
 * needed, sort by LED ID and, outside configuration 3, send each entry twice, once for static and
 * once for key-press behaviour.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using NorlaLia_Common;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Lighting;
using NorlaLia.Core.Lighting;
using NorlaLia.Core.Common;
using NorlaLia.Core.Device.Common;
using SOLRATRA.FX.Core.Share.Interface;

namespace NorlaLia.Core.Device
{
    /// <summary>
    /// Keeps no device state of its own apart from the last accepted macro colours; every hardware
    /// call goes through the DeviceManager passed to the constructor.
    /// </summary>
    class LightingDevice
    {
        private DeviceManager _deviceManager;
        private Action<AnimationWithProfileId> _playAnimationQueuer;
        private Action<PredefinedAnimationWithProfileId> _predefinedAnimationQueuer;
        private Action<MacroModesColorsWithProfileId> _macroModesColorsQueuer;
        private Action<bool> _setDeviceLightsQueuer;
        /// <summary>
        /// Last macro-key colour triple accepted by the macro check; each new First-profile request
        /// is compared with it element by element at indexes 0 to 2.
        /// </summary>
        private uint[] _lastMacroColors = new uint[3];

        /// <summary>
        /// Each RegisterCallBack call pairs the check callback and the processor callback for one
        /// entry type and returns the delegate stored in the matching field; nothing is sent to the
        /// device here.
        /// </summary>
        public LightingDevice(DeviceManager deviceManager)
        {
            _deviceManager = deviceManager;

            _playAnimationQueuer = _deviceManager.SynchronizedQueue.RegisterCallBack<AnimationWithProfileId>(playAnimationDuplicateEntryFinderCallBack , playAnimationEntryProcessorCallBack);
            _predefinedAnimationQueuer = _deviceManager.SynchronizedQueue.RegisterCallBack<PredefinedAnimationWithProfileId>(predefinedAnimationDuplicateEntryFinderCallBack , predefinedAnimationEntryProcessorCallBack);
            _macroModesColorsQueuer = _deviceManager.SynchronizedQueue.RegisterCallBack<MacroModesColorsWithProfileId>(macroModesColorsDuplicateEntryFinderCallBack ,macroModesColorsEntryProcessorCallBack);
            _setDeviceLightsQueuer = _deviceManager.SynchronizedQueue.RegisterCallBack<bool>(setDeviceLightsDuplicateEntryFinderCallBack , setDeviceLightsEntryProcessorCallBack);
            }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        #region API
        /// <summary>
        /// Returns Result.Success as soon as the entry is handed to the queue delegate, so the
        /// result says nothing about what the device did. The int profile ID is narrowed to a byte
        /// before the cast, so in the default unchecked context 257 becomes 1.
        /// </summary>
        public Result PlayAnimation(Animation animation, int profileId)
        {
           _playAnimationQueuer.Invoke(new AnimationWithProfileId() { animation = animation, profileId = (KeyboardDevice.ProfileId)(byte)profileId});
            return Result.Success;
        }

        /// <summary>
        /// Same hand-off as PlayAnimation, with the same byte narrowing of the profile ID and the
        /// same unconditional Success.
        /// </summary>
        public Result PlayCustomizedPredifinedAnimation(PredefinedAnimation animation, int profileId)
        {
            _predefinedAnimationQueuer.Invoke(new PredefinedAnimationWithProfileId() {  animation = animation, profileId = (KeyboardDevice.ProfileId)(byte)profileId} );
            return Result.Success;
        }

        /// <summary>
        /// The array reference itself goes into the entry; the macro check and processor read
        /// indexes 0 to 2, so an array with fewer than three elements throws there.
        /// </summary>
        public void SetColorsForMacroModes(uint[] newColors, int profileId)
        {
            _macroModesColorsQueuer.Invoke(new MacroModesColorsWithProfileId() { colors = newColors , profileId = (KeyboardDevice.ProfileId)(byte)profileId});
        }

        /// <summary>
        /// Carries only the flag; the processor ignores profiles and always targets
        /// ProfileId.First.
        /// </summary>
        public void SetDeviceLights(bool goDark)
        {
            _setDeviceLightsQueuer.Invoke(goDark);
        }

        #endregion

        #region Automatically Queued API

        /// <summary>
        /// Answers true when the entry lights no LEDs or when a compared entry for the same profile
        /// covers exactly the same LED set, and false otherwise; entries for any profile other than
        /// First always get false. Sets are compared with two Except calls, so order and repeats
        /// are ignored: LEDs {3,5,5} against {5,3} leave both differences empty and give true.
        /// allValues is not read.
        /// </summary>
        private bool playAnimationDuplicateEntryFinderCallBack(AnimationWithProfileId animationWithProfileId , AnimationWithProfileId[] animationsToCompareArray , IEnumerable<object> allValues)
        {
            if (animationWithProfileId.profileId != KeyboardDevice.ProfileId.First)
            {
                return false;
            }
           // A null or empty Sequence falls to the else branch and answers true.
           if (animationWithProfileId.animation.Sequence?.Count > 0)
            {
                List<int> ledsToCheck = new List<int>();
                foreach (var sequenceOfAnimation in animationWithProfileId.animation.Sequence)
                {
                    foreach (var led in sequenceOfAnimation.LEDs)
                    {
                        ledsToCheck.Add(led);
                    }
                }

                // Sequences exist but none lists an LED, which gets the same answer as an empty
                // animation.
                if(ledsToCheck.Count == 0)
                {
                    return true;
                }
                if (animationsToCompareArray.Length == 0)
                {
                    return false;
                }
                foreach (var animationOfArray in animationsToCompareArray)
                {
                    if (animationWithProfileId.profileId == animationOfArray.profileId)
                    {
                        List<int> ledsOfCompareArray = new List<int>();
                        // A compared entry with a null Sequence contributes no LEDs, so it can
                        // only match an empty set, which the earlier check has already ruled out.
                        foreach (var sequenceOfAnimation in animationOfArray.animation.Sequence ?? new List<Sequence>())
                        {
                            foreach (var led in sequenceOfAnimation.LEDs)
                            {
                                ledsOfCompareArray.Add(led);
                            }
                        }
                        var exceptFromFirstSecond = ledsOfCompareArray.Except(ledsToCheck).ToList();
                        var exceptFromSecondFirst = ledsToCheck.Except(ledsOfCompareArray).ToList();
                        if (!exceptFromFirstSecond.Any() && !exceptFromSecondFirst.Any())
                        {
                            return true;
                        }
                    }
                }

            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Converts every sequence that has actions into one LightData per LED known to GetLeds,
        /// taking colour, timing, tempo and mode from the sequence's first action only; LED IDs
        /// that GetLeds does not report are skipped. A sequence listing as many LEDs as the
        /// keyboard count is represented by a single LightData built with 255 instead of one per
        /// LED.
        /// </summary>
        private void playAnimationEntryProcessorCallBack(AnimationWithProfileId animationWithProfileId)
        {
            bool foundIllumination = false;
            List<Tuple<int , KeyboardDevice.LightData>> compressedLightData = new List<Tuple<int , KeyboardDevice.LightData>>();
            IList<Led> leds;
            _deviceManager.LightingManager.GetLeds(out leds);
            // The cast to the concrete LightingManager throws InvalidCastException for any other
            // manager type; only whether the level equals -1 is used below.
            int globalBrightness = ((LightingManager)_deviceManager.LightingManager).GlobalBrightnessLevel;
            foreach (var sequenceOfAnimation in animationWithProfileId.animation.Sequence ?? new List<Sequence>())
            {
                if (sequenceOfAnimation.Actions?.Count > 0)
                {
                    // LED 28 is removed from the sequence's own LED collection before the loop, so
                    // it never gets an entry and the full-keyboard comparison counts without it.
                    sequenceOfAnimation.LEDs.Remove(28);
                    foreach (var ledId in sequenceOfAnimation.LEDs)
                    {
                        if (leds.Any(l => l.ID == ledId))
                        {
                            KeyboardDevice.LightData lightData;

                            // Full-keyboard size is the whole GetLeds count on TKL and one fewer
                            // otherwise. With 88 LEDs on a non-TKL board, ledCount is 87, so a
                            // sequence listing the 87 LEDs other than 28 counts as full.
                            int ledCount = _deviceManager.SettingsDevice.KeyboardType == KeyboardType.TKL ? leds.Count : leds.Count - 1;
                            if (sequenceOfAnimation.LEDs.Count == ledCount)
                            {
                                lightData = new KeyboardDevice.LightData(255);
                                foundIllumination = true;
                            }
                            else
                            {
                                lightData = new KeyboardDevice.LightData(ledId);
                            }


                            // No colours leaves the constructor's values, one colour sets only
                            // _color0, and two or more use the first two. Brightness is divided by
                            // 100.0, so 40 becomes a factor of 0.4 for AdjustBrightness.
                            if (sequenceOfAnimation.Actions[0].Color.Length == 1)
                            {
                                lightData._color0 = ColorSpec.AdjustBrightness(sequenceOfAnimation.Actions[0].Color[0], sequenceOfAnimation.Actions[0].Brightness / 100.0);
                            }
                            else if (sequenceOfAnimation.Actions[0].Color.Length >= 2)
                            {
                                lightData._color0 = ColorSpec.AdjustBrightness(sequenceOfAnimation.Actions[0].Color[0], sequenceOfAnimation.Actions[0].Brightness / 100.0);
                                lightData._color1 = ColorSpec.AdjustBrightness(sequenceOfAnimation.Actions[0].Color[1], sequenceOfAnimation.Actions[0].Brightness / 100.0);
                            }

                            // Duration matters only for key-event sequences: 0 maps to Low, 1 to
                            // Medium, and any other value, such as 2 or 7, to High; every other
                            // play mode gets Disable.
                            if (sequenceOfAnimation.PlayOnEvent == PlayOnEvent.KEY_EVENT)
                            {
                                if (sequenceOfAnimation.Actions[0].Duration == 0)
                                {
                                    lightData._ledActionDuration = KeyboardDevice.LedActionDuration.Low;
                                }
                                else if (sequenceOfAnimation.Actions[0].Duration == 1)
                                {
                                    lightData._ledActionDuration = KeyboardDevice.LedActionDuration.Medium;
                                }
                                else
                                {
                                    lightData._ledActionDuration = KeyboardDevice.LedActionDuration.High;
                                }
                            }
                            else
                            {
                                lightData._ledActionDuration = KeyboardDevice.LedActionDuration.Disable;
                            }

                            // Only PlayOnEvent.NONE counts as static; every other value is treated
                            // as key press, which decides in which of the two send passes below
                            // the mode is applied.
                            lightData._ledAnimations = sequenceOfAnimation.PlayOnEvent == PlayOnEvent.NONE ? KeyboardDevice.LedAnimations.Static : KeyboardDevice.LedAnimations.KeyPress;


                            // The global level only picks between two fixed device levels here;
                            // the action's own brightness has already been folded into the colours
                            // above.
                            if (globalBrightness != -1)
                            {
                                lightData._ledBrightness = KeyboardDevice.LedBrightness.Level2;
                            }
                            else
                            {
                                lightData._ledBrightness = KeyboardDevice.LedBrightness.Level9;
                            }

                            // Runs after the colour step, so a zero brightness forces both colours
                            // to 0 whatever AdjustBrightness returned.
                            if (sequenceOfAnimation.Actions[0].Brightness == 0)
                            {
                                lightData._color0 = 0;
                                lightData._color1 = 0;
                            }


                            // SINGLE_STATIC and PULSING use a single colour and any other effect
                            // uses morphing; for the mode, SINGLE_STATIC gives Color, MORPHING
                            // gives Morphing and any other effect falls through to Pulsing.
                            if (sequenceOfAnimation.Actions[0].Effect == Effect.SINGLE_STATIC || sequenceOfAnimation.Actions[0].Effect == Effect.PULSING)
                            {
                                lightData._ledColorMode = KeyboardDevice.LedColorMode.Single;
                            }
                            else
                            {
                                lightData._ledColorMode = KeyboardDevice.LedColorMode.Morphing;
                            }

                            if (sequenceOfAnimation.Actions[0].Effect == Effect.SINGLE_STATIC)
                            {
                                lightData._ledMode = KeyboardDevice.LedMode.Color;
                            }
                            else if (sequenceOfAnimation.Actions[0].Effect == Effect.MORPHING)
                            {
                                lightData._ledMode = KeyboardDevice.LedMode.Morphing;
                            }
                            else
                            {
                                lightData._ledMode = KeyboardDevice.LedMode.Pulsing;
                            }

                            // Tempo follows the same pattern as duration: 0 gives Low, 1 gives
                            // Medium and anything else gives High.
                            if (sequenceOfAnimation.Actions[0].Tempo == 0)
                            {
                                lightData._ledTempo = KeyboardDevice.LedTempo.Low;
                            }
                            else if (sequenceOfAnimation.Actions[0].Tempo == 1)
                            {
                                lightData._ledTempo = KeyboardDevice.LedTempo.Medium;
                            }
                            else
                            {
                                lightData._ledTempo = KeyboardDevice.LedTempo.High;
                            }

                            lightData._profileId = animationWithProfileId.profileId;
                            compressedLightData.Add(new Tuple<int, KeyboardDevice.LightData>(ledId , lightData));
                            // For a full-keyboard sequence the first known LED has already
                            // produced the 255 entry, so the rest of its LEDs are skipped; later
                            // sequences are still processed.
                            if (sequenceOfAnimation.LEDs.Count == ledCount)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // When entries exist but none represents the whole keyboard, every other LED from
            // GetLeds except 28 is added with colours 0 and mode NoChange. With no entries at all,
            // nothing is padded and nothing is sent.
            if (!foundIllumination && compressedLightData.Count > 0)
            {
                foreach (Led led in leds)
                {
                    if (led.ID != 28 && !compressedLightData.Any(l => l.Item1 == led.ID))
                    {
                        KeyboardDevice.LightData lightData = new KeyboardDevice.LightData(led.ID);
                        lightData._color0 = 0;
                        lightData._color1 = 0;
                        lightData._ledActionDuration = KeyboardDevice.LedActionDuration.Disable;
                        lightData._ledAnimations = KeyboardDevice.LedAnimations.Static;
                        lightData._ledBrightness = KeyboardDevice.LedBrightness.Level9;
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Single;
                        lightData._ledMode = KeyboardDevice.LedMode.NoChange;
                        lightData._ledTempo = KeyboardDevice.LedTempo.Low;
                        lightData._profileId = animationWithProfileId.profileId;
                        compressedLightData.Add(new Tuple<int, KeyboardDevice.LightData>(led.ID, lightData));
                    }
                }
            }

            // Entries go out in ascending LED ID order; OrderBy is stable, so entries sharing an
            // ID keep their insertion order.
            var orderedCompressedLightData = compressedLightData.OrderBy(o => o.Item1).ToList();

            // Switches the device to the First profile before sending, and only when there is
            // something to send for that profile.
            if(orderedCompressedLightData.Count > 0 && animationWithProfileId.profileId == KeyboardDevice.ProfileId.First)
            {
                _deviceManager.SettingsDevice.SetProfileId(KeyboardDevice.ProfileId.First);
            }

            // Any configuration other than 3 gets per-LED SetLed calls in two passes;
            // configuration 3 gets a single SetZones call instead.
            if (_deviceManager.CurrentConfiguration != 3)
            {
                // First pass, tagged Static: entries with mode NoChange or a KeyPress animation
                // send NoChange, the rest send their own mode. The second pass reverses this for
                // KeyPress entries, so each LED's mode is applied once, in the pass matching its
                // animation, while colours and the other settings go out in both passes.
                foreach (var lightData in orderedCompressedLightData)
                {
                    KeyboardDevice.SetLed(_deviceManager,
                        (KeyboardDevice.ProfileId)lightData.Item2._profileId ,
                        lightData.Item2._ledMode == KeyboardDevice.LedMode.NoChange ? KeyboardDevice.LedMode.NoChange : lightData.Item2._ledAnimations == KeyboardDevice.LedAnimations.KeyPress ? KeyboardDevice.LedMode.NoChange :  lightData.Item2._ledMode,
                        lightData.Item2._color0,
                        lightData.Item2._color1,
                        lightData.Item2._ledTempo,
                        lightData.Item2._ledBrightness,
                        lightData.Item2._ledActionDuration,
                        lightData.Item2._ledColorMode,
                        KeyboardDevice.LedAnimations.Static,
                        lightData.Item2._zones);
                }


                foreach (var lightData in orderedCompressedLightData)
                {
                    KeyboardDevice.SetLed(_deviceManager,
                        (KeyboardDevice.ProfileId)lightData.Item2._profileId,
                        lightData.Item2._ledMode == KeyboardDevice.LedMode.NoChange ? KeyboardDevice.LedMode.NoChange : lightData.Item2._ledAnimations == KeyboardDevice.LedAnimations.KeyPress ? lightData.Item2._ledMode : KeyboardDevice.LedMode.NoChange,
                        lightData.Item2._color0,
                        lightData.Item2._color1,
                        lightData.Item2._ledTempo,
                        lightData.Item2._ledBrightness,
                        lightData.Item2._ledActionDuration,
                        lightData.Item2._ledColorMode,
                        KeyboardDevice.LedAnimations.KeyPress,
                        lightData.Item2._zones);
                }
            }
            else
            {
                if (orderedCompressedLightData.Count > 0)
                {
                    // Only _color0 reaches the zones; _color1, tempo and modes are not used on
                    // this path, and the first entry's profile is used for the whole call.
                    List<Tuple<byte, uint>> zones = new List<Tuple<byte, uint>>();
                    KeyboardDevice.ProfileId profileId = orderedCompressedLightData[0].Item2._profileId;
                    // A single entry whose zone number is 0 is spread over the zone of every LED
                    // except 28, each taking that entry's colour; otherwise each entry supplies
                    // its own zone and colour.
                    if (orderedCompressedLightData.Count == 1 && orderedCompressedLightData[0].Item2._zoneNo == 0)
                    {
                        foreach (Led led in leds)
                        {
                            if (led.ID != 28)
                            {
                                KeyboardDevice.LightData lightData = new KeyboardDevice.LightData(led.ID);
                                zones.Add(new Tuple<byte, uint>(lightData._zoneNo, orderedCompressedLightData[0].Item2._color0));
                            }
                        }
                    }
                    else { 
                        foreach (var lightData in orderedCompressedLightData)
                        {
                            zones.Add(new Tuple<byte, uint>(lightData.Item2._zoneNo, lightData.Item2._color0));
                        }
                    }

                    KeyboardDevice.SetZones(_deviceManager, profileId, zones);
                }
            }
    }

        /// <summary>
        /// Same rules as the custom animation check, reading the animation's LED list directly:
        /// other profiles give false, a null or empty list gives true, and an exact set match with
        /// a compared same-profile entry gives true.
        /// </summary>
        private bool predefinedAnimationDuplicateEntryFinderCallBack(PredefinedAnimationWithProfileId animationWithProfileId, PredefinedAnimationWithProfileId[] animationsToCompareArray, IEnumerable<object> allValues)
        {
            if (animationWithProfileId.profileId != KeyboardDevice.ProfileId.First)
            {
                return false;
            }

            if (animationWithProfileId.animation.LEDs?.Count() > 0)
            {
                if (animationsToCompareArray.Length == 0)
                {
                    return false;
                }
                var ledsToCheck = animationWithProfileId.animation.LEDs;
                foreach (var animationOfArray in animationsToCompareArray)
                {
                    if (animationWithProfileId.profileId == animationOfArray.profileId)
                    {
                        var ledsOfCompareArray = animationOfArray.animation.LEDs;
                        var exceptFromFirstSecond = ledsOfCompareArray.Except(ledsToCheck).ToList();
                        var exceptFromSecondFirst = ledsToCheck.Except(ledsOfCompareArray).ToList();
                        if (!exceptFromFirstSecond.Any() && !exceptFromSecondFirst.Any())
                        {
                            return true;
                        }
                    }
                }

            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds LightData as the custom converter does but from the animation's own fields, and
        /// picks colour mode and LED mode from the animation ID. It has no configuration-3 zone
        /// path and always sends the two SetLed passes.
        /// </summary>
        private void predefinedAnimationEntryProcessorCallBack(PredefinedAnimationWithProfileId animationWithProfileId)
        {
            bool foundIllumination = false;
            PredefinedAnimation animation = animationWithProfileId.animation;
            List<Tuple<int, KeyboardDevice.LightData>> compressedLightData = new List<Tuple<int, KeyboardDevice.LightData>>();


            IList<Led> leds;
            _deviceManager.LightingManager.GetLeds(out leds);
            int globalBrightness = ((LightingManager)_deviceManager.LightingManager).GlobalBrightnessLevel;

            // Removes LED 28 from the animation's own list before the loop, as in the custom
            // converter.
            animation.LEDs.Remove(28);
            foreach (var ledId in animation.LEDs)
            {
                if (leds.Any(l => l.ID == ledId))
                {
                    KeyboardDevice.LightData lightData;
                    int ledCount = _deviceManager.SettingsDevice.KeyboardType == KeyboardType.TKL ? leds.Count : leds.Count - 1;
                    // Fifteen listed animation IDs, or a list covering the whole keyboard, produce
                    // one LightData built with 255; the break further down then stops after that
                    // first entry.
                    if (animation.ID == (int)PredefinedAnimationType.Normal || animation.ID == (int)PredefinedAnimationType.Power || animation.ID == (int)PredefinedAnimationType.Ripple || animation.ID == (int)PredefinedAnimationType.Reactive0 || animation.ID == (int)PredefinedAnimationType.Reactive1 || animation.ID == (int)PredefinedAnimationType.Reactive2 || animation.ID == (int)PredefinedAnimationType.Reactive3 || animation.ID == (int)PredefinedAnimationType.Reactive4 || animation.ID == (int)PredefinedAnimationType.Reactive5 || animation.ID == (int)PredefinedAnimationType.Reactive6 || animation.ID == (int)PredefinedAnimationType.Flow || animation.ID == (int)PredefinedAnimationType.RevFlow || animation.ID == (int)PredefinedAnimationType.RevFlowColors || animation.ID == (int)PredefinedAnimationType.AdvLights || animation.ID == (int)PredefinedAnimationType.RainbowWave || animation.LEDs.Count == ledCount)
                    {
                        lightData = new KeyboardDevice.LightData(255);
                        foundIllumination = true;
                    }
                    else
                    {
                        lightData = new KeyboardDevice.LightData(ledId);
                    }


                    // A null Colors array leaves the constructor's colours; otherwise the same
                    // one-or-two colour rule and division of Brightness by 100.0 apply.
                    if (animation.Colors != null)
                    {
                        if (animation.Colors.Length == 1)
                        {
                            lightData._color0 = ColorSpec.AdjustBrightness(animation.Colors[0], animation.Brightness / 100.0);
                        }
                        else if (animation.Colors.Length >= 2)
                        {
                            lightData._color0 = ColorSpec.AdjustBrightness(animation.Colors[0], animation.Brightness / 100.0);
                            lightData._color1 = ColorSpec.AdjustBrightness(animation.Colors[1], animation.Brightness / 100.0);
                        }
                    }


                    if (animation.PlayOnEvent == PlayOnEvent.KEY_EVENT)
                    {
                        if (animation.Duration == 0)
                        {
                            lightData._ledActionDuration = KeyboardDevice.LedActionDuration.Low;
                        }
                        else if (animation.Duration == 1)
                        {
                            lightData._ledActionDuration = KeyboardDevice.LedActionDuration.Medium;
                        }
                        else
                        {
                            lightData._ledActionDuration = KeyboardDevice.LedActionDuration.High;
                        }
                    }
                    else
                    {
                        lightData._ledActionDuration = KeyboardDevice.LedActionDuration.Disable;
                    }

                    lightData._ledAnimations = animation.PlayOnEvent == PlayOnEvent.NONE ? KeyboardDevice.LedAnimations.Static : KeyboardDevice.LedAnimations.KeyPress;
                    if (globalBrightness != -1)
                    {
                        lightData._ledBrightness = KeyboardDevice.LedBrightness.Level2;
                    }
                    else
                    {
                        lightData._ledBrightness = KeyboardDevice.LedBrightness.Level9;
                    }
                    // Zeroing runs before the ID switch, so Normal, which sets _color0 again from
                    // a fixed constant scaled by Brightness / 100.0, is not forced to 0 by this
                    // step.
                    if (animation.Brightness == 0)
                    {
                        lightData._color0 = 0;
                        lightData._color1 = 0;
                    }

                    // Each handled ID sets a colour mode and LED mode pair; Matrix and Rainbow are
                    // the only handled IDs outside the single-entry list above, so they produce
                    // per-LED entries. An ID matching none of these keeps the modes the LightData
                    // constructor gave it.
                    if (animation.ID == (int)PredefinedAnimationType.Matrix)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Single;
                        lightData._ledMode = KeyboardDevice.LedMode.Breathing;
                    }
                    else if (animation.ID == (int)PredefinedAnimationType.Rainbow)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Rainbow;
                        lightData._ledMode = KeyboardDevice.LedMode.Spectrum;
                    }
                    else if (animation.ID == (int)PredefinedAnimationType.Normal)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Single;
                        lightData._ledMode = KeyboardDevice.LedMode.Color;
                        lightData._color0 = ColorSpec.AdjustBrightness(0xFF00F0F0u, animation.Brightness / 100.0);
                    }
                    else if (animation.ID == (int)PredefinedAnimationType.Power)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Single;
                        lightData._ledMode = KeyboardDevice.LedMode.Raindrops;
                    }
                    else if (animation.ID == (int)PredefinedAnimationType.Ripple)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Morphing;
                        lightData._ledMode = KeyboardDevice.LedMode.Raindrops;
                    }
                    else if (animation.ID == (int)PredefinedAnimationType.Reactive0)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Rainbow;
                        lightData._ledMode = KeyboardDevice.LedMode.Raindrops;
                    }
                    else if (animation.ID == (int)PredefinedAnimationType.Reactive1)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Single;
                        lightData._ledMode = KeyboardDevice.LedMode.Arrows;
                    }
                    else if (animation.ID == (int)PredefinedAnimationType.Reactive2)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Morphing;
                        lightData._ledMode = KeyboardDevice.LedMode.Arrows;
                    }
                    else if (animation.ID == (int)PredefinedAnimationType.Reactive3)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Rainbow;
                        lightData._ledMode = KeyboardDevice.LedMode.Arrows;
                    }
                    else if (animation.ID == (int)PredefinedAnimationType.Reactive4)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Single;
                        lightData._ledMode = KeyboardDevice.LedMode.Fireworks;
                    }
                    else if (animation.ID == (int)PredefinedAnimationType.Reactive5)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Morphing;
                        lightData._ledMode = KeyboardDevice.LedMode.Fireworks;
                    }
                    else if (animation.ID == (int)PredefinedAnimationType.Reactive6)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Rainbow;
                        lightData._ledMode = KeyboardDevice.LedMode.Fireworks;
                    }
                    else if (animation.ID == (int)PredefinedAnimationType.Flow)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Single;
                        lightData._ledMode = KeyboardDevice.LedMode.Kinghtrifers;
                    }
                    else if (animation.ID == (int)PredefinedAnimationType.RevFlow)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Morphing;
                        lightData._ledMode = KeyboardDevice.LedMode.Kinghtrifers;
                    }
                    else if (animation.ID == (int)PredefinedAnimationType.RevFlowColors)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Rainbow;
                        lightData._ledMode = KeyboardDevice.LedMode.Kinghtrifers;
                    }
                    else if (animation.ID == (int)PredefinedAnimationType.AdvLights)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Single;
                        lightData._ledMode = KeyboardDevice.LedMode.Sithlord;
                    }
                    else if (animation.ID == (int)PredefinedAnimationType.RainbowWave)
                    {
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Rainbow;
                        lightData._ledMode = KeyboardDevice.LedMode.RainbowWave;
                    }

                    if (animation.Tempo == 0)
                    {
                        lightData._ledTempo = KeyboardDevice.LedTempo.Low;
                    }
                    else if (animation.Tempo == 1)
                    {
                        lightData._ledTempo = KeyboardDevice.LedTempo.Medium;
                    }
                    else
                    {
                        lightData._ledTempo = KeyboardDevice.LedTempo.High;
                    }

                    lightData._profileId = animationWithProfileId.profileId;
                    compressedLightData.Add(new Tuple<int, KeyboardDevice.LightData>(ledId, lightData));
                    // foundIllumination is never reset inside the loop, so the first full-keyboard
                    // entry ends the whole LED loop.
                    if (foundIllumination)
                    {
                        break;
                    }

                }
            }

            // Padding with dark NoChange entries follows the same rule as in the custom converter.
            if (!foundIllumination && compressedLightData.Count > 0)
            {
                foreach (Led led in leds)
                {
                    if (led.ID != 28 && !compressedLightData.Any(l => l.Item1 == led.ID))
                    {
                        KeyboardDevice.LightData lightData = new KeyboardDevice.LightData(led.ID);
                        lightData._color0 = 0;
                        lightData._color1 = 0;
                        lightData._ledActionDuration = KeyboardDevice.LedActionDuration.Disable;
                        lightData._ledAnimations = KeyboardDevice.LedAnimations.Static;
                        lightData._ledBrightness = KeyboardDevice.LedBrightness.Level9;
                        lightData._ledColorMode = KeyboardDevice.LedColorMode.Single;
                        lightData._ledMode = KeyboardDevice.LedMode.NoChange;
                        lightData._ledTempo = KeyboardDevice.LedTempo.Low;
                        lightData._profileId = animationWithProfileId.profileId;
                        compressedLightData.Add(new Tuple<int, KeyboardDevice.LightData>(led.ID, lightData));
                    }
                }
            }

            var orderedCompressedLightData = compressedLightData.OrderBy(o => o.Item1).ToList();

            if (orderedCompressedLightData.Count > 0 && animationWithProfileId.profileId == KeyboardDevice.ProfileId.First)
            {
                _deviceManager.SettingsDevice.SetProfileId(KeyboardDevice.ProfileId.First);
            }

            // Same two SetLed passes as the custom converter, with no check of
            // CurrentConfiguration.
            foreach (var lightData in orderedCompressedLightData)
            {
                KeyboardDevice.SetLed(_deviceManager,
                    (KeyboardDevice.ProfileId)lightData.Item2._profileId,
                    lightData.Item2._ledMode == KeyboardDevice.LedMode.NoChange ? KeyboardDevice.LedMode.NoChange : lightData.Item2._ledAnimations == KeyboardDevice.LedAnimations.KeyPress ? KeyboardDevice.LedMode.NoChange : lightData.Item2._ledMode,
                    lightData.Item2._color0,
                    lightData.Item2._color1,
                    lightData.Item2._ledTempo,
                    lightData.Item2._ledBrightness,
                    lightData.Item2._ledActionDuration,
                    lightData.Item2._ledColorMode,
                    KeyboardDevice.LedAnimations.Static,
                    lightData.Item2._zones);
            }


            foreach (var lightData in orderedCompressedLightData)
            {
                KeyboardDevice.SetLed(_deviceManager,
                    (KeyboardDevice.ProfileId)lightData.Item2._profileId,
                    lightData.Item2._ledMode == KeyboardDevice.LedMode.NoChange ? KeyboardDevice.LedMode.NoChange : lightData.Item2._ledAnimations == KeyboardDevice.LedAnimations.KeyPress ? lightData.Item2._ledMode : KeyboardDevice.LedMode.NoChange,
                    lightData.Item2._color0,
                    lightData.Item2._color1,
                    lightData.Item2._ledTempo,
                    lightData.Item2._ledBrightness,
                    lightData.Item2._ledActionDuration,
                    lightData.Item2._ledColorMode,
                    KeyboardDevice.LedAnimations.KeyPress,
                    lightData.Item2._zones);
            }
        }

        /// <summary>
        /// Other profiles always give false. For First, a triple equal to the last accepted one
        /// gives true; a different triple gives false and becomes the new reference only when the
        /// compare array is empty, otherwise true. With last colours {1,2,3}, a request of {1,2,4}
        /// and nothing to compare is accepted and stored, while the same request with one compared
        /// entry gives true and leaves {1,2,3} stored.
        /// </summary>
        private bool macroModesColorsDuplicateEntryFinderCallBack(MacroModesColorsWithProfileId colorsWithProfileId , MacroModesColorsWithProfileId[] colorsCompareArray , IEnumerable<object> allValues)
        {
            if (colorsWithProfileId.profileId != KeyboardDevice.ProfileId.First)
            {
                return false;
            }

            if (_lastMacroColors[0] != colorsWithProfileId.colors[0] || _lastMacroColors[1] != colorsWithProfileId.colors[1] || _lastMacroColors[2] != colorsWithProfileId.colors[2])
            {
                if(colorsCompareArray.Length == 0)
                {
                    // A copy of the accepted array becomes the reference for later comparisons, so a
                    // caller changing its array afterwards still has the new colours sent.
                    _lastMacroColors = colorsWithProfileId.colors.ToArray();
                    return false;
                }
                
                return true;

            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Switches to the First profile only for First requests, then sends the colours at indexes
        /// 0 to 2 for the request's own profile.
        /// </summary>
        private void macroModesColorsEntryProcessorCallBack(MacroModesColorsWithProfileId colorsWithProfileId)
        {
            if (colorsWithProfileId.profileId == KeyboardDevice.ProfileId.First)
            {
                _deviceManager.SettingsDevice.SetProfileId(KeyboardDevice.ProfileId.First);
            }

            KeyboardDevice.SetMacroKeyLed(_deviceManager , colorsWithProfileId.profileId , colorsWithProfileId.colors[0], colorsWithProfileId.colors[1], colorsWithProfileId.colors[2]);
        }

        /// <summary>
        /// Always answers false, whatever the flag and the compared entries.
        /// </summary>
        private bool setDeviceLightsDuplicateEntryFinderCallBack(bool goDark, bool[] goDarkCompareArray, IEnumerable<object> allValues)
        {
            return false;
        }

        /// <summary>
        /// Always switches to and targets ProfileId.First, whichever profile the lighting or macro
        /// requests used.
        /// </summary>
        private void setDeviceLightsEntryProcessorCallBack(bool goDark)
        {
            _deviceManager.SettingsDevice.SetProfileId(KeyboardDevice.ProfileId.First);
            KeyboardDevice.SetWholeKeyboardLEDControl(_deviceManager, KeyboardDevice.ProfileId.First , goDark);
        }
        /// <summary>
        /// Queue entry types: each pairs a payload with the profile ID already narrowed to
        /// KeyboardDevice.ProfileId, so the check and processor callbacks receive both in one
        /// object. Being classes, they hold the caller's animation or colour array by reference.
        /// </summary>
        private class AnimationWithProfileId
        {
            public KeyboardDevice.ProfileId profileId;
            public Animation animation;
        }

        private class PredefinedAnimationWithProfileId
        {
            public KeyboardDevice.ProfileId profileId;
            public PredefinedAnimation animation;
        }

        private class MacroModesColorsWithProfileId
        {
            public KeyboardDevice.ProfileId profileId;
            public uint[] colors;
        }
        #endregion

    }
}
