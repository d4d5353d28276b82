/*
 * Exposes device lighting through the lighting-manager interface by two routes: read methods that
 * turn the DeviceManager's metadata into SOLRATRA.FX.Core.Lighting objects, and command methods
 * that pack their arguments into a named RequestMessage and send it through the DeviceManager's
 * ApiClient. Every read method takes the lighting section from MetaData, switching from
 * LigthingInfo to LigthingInfo2 when CurrentConfiguration is Secondary. GetGroups builds on
 * GetLeds. Each Result-returning method wraps its main work in a try block that logs the exception
 * message with the method name and returns Failure. The only instance state is the DeviceManager
 * given to the internal constructor, so every result follows the metadata and configuration it
 * holds at the moment of the call.
 */
using Gaming.API.Shared.RenreRa;
using Gaming.IPC.Message;
using Gaming.IPC.PipeClient;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gaming.API.RenreRa
{
    /// <summary>
    /// Created only through the internal constructor, which keeps the DeviceManager reference; the
    /// class holds no cache, so repeated calls rebuild their lists from metadata each time.
    /// </summary>
    public class LightingManager :
        SOLRATRA.FX.Core.Lighting.ILightingManager, IDisposable
    {
        /// <summary>
        /// One static logger shared by all instances; the catch blocks log only the exception
        /// message, not the stack trace.
        /// </summary>
        private static Logger logger = LogManager.GetLogger("LightingManager");

        /// <summary>
        /// Source of metadata, the current configuration and the ApiClient used for sending; every
        /// method dereferences it, so it must be set before any call.
        /// </summary>
        private readonly DeviceManager _deviceManager;

        /// <summary>
        /// Builds one Group per group entry in the selected lighting section, each holding the Led
        /// objects produced by GetLeds whose IDs the group lists; Failure with null groups when
        /// metadata, the LED list or the group list is missing, or when anything throws.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result GetGroups(
            out IList<SOLRATRA.FX.Core.Lighting.Group> groups)
        {
            groups = null;

            var metaData = _deviceManager.MetaData;

            if (null == metaData)
            {
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            // Chooses the primary lighting section, then overrides it with the secondary one in
            // Secondary configuration; the same three-step choice is repeated in every read
            // method, so a change here must be made in all of them.
            var info = metaData?.LigthingInfo;

            if (_deviceManager.CurrentConfiguration ==
                DeviceManager.ConfigurationType.Secondary)
            {
                info = metaData?.LigthingInfo2;
            }

            try
            {
                IList<SOLRATRA.FX.Core.Lighting.Led> leds;
                // GetLeds reads MetaData and CurrentConfiguration again on its own, so groups and
                // LEDs come from the same section only if neither changes between the two reads.
                var result = GetLeds(out leds);

                // A Failure from GetLeds is passed straight back to the caller with groups still
                // null.
                if (result != SOLRATRA.FX.Core.Constant.Result.Success|| leds == null)
                {
                    return result;
                }

                var groupInfos = info?.Groups;

                if (groupInfos == null)
                {
                    return SOLRATRA.FX.Core.Constant.Result.Failure;
                }

                groups = new List<SOLRATRA.FX.Core.Lighting.Group>();

                foreach (var grp in groupInfos)
                {
                    // Join walks the LED list in order and keeps each LED whose ID appears in the
                    // group, so results follow the LED list order, not the group's order; for
                    // example LEDs with IDs 1, 2, 3 and a group listing 3, 1, 9 give LEDs 1 then
                    // 3, with 9 dropped, and an ID listed twice in the group yields that LED
                    // twice.
                    var ledsInGroup = leds.Join(
                        grp.LEDs,
                        led => led.ID,
                        ledInGroup => ledInGroup,
                        (led, ledInGroup) => led)
                        .ToList();

                    groups.Add(
                        new SOLRATRA.FX.Core.Lighting.Group(
                            grp.ID, grp.Description, ledsInGroup));
                }
            }
            catch (Exception ex)
            {
                logger.Error($"GetGroups failed: {ex.Message}");
                // Clears the partly filled list so callers never see a half-built result alongside
                // Failure.
                groups = null;
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            return SOLRATRA.FX.Core.Constant.Result.Success;
        }

        /// <summary>
        /// Maps each LED entry of the selected lighting section to a Led with its ID, description,
        /// PseudoDeviceIndex and a LedCapabilities of the three flags, in source order; Failure
        /// with null leds when metadata or the LED list is missing or any entry throws.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result GetLeds(
            out IList<SOLRATRA.FX.Core.Lighting.Led> leds)
        {
            leds = null;

            var metaData = _deviceManager.MetaData;

            if (null == metaData)
            {
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            var info = metaData?.LigthingInfo;

            if (_deviceManager.CurrentConfiguration ==
                DeviceManager.ConfigurationType.Secondary)
            {
                info = metaData?.LigthingInfo2;
            }

            try
            {
                var ledInfos = info?.Leds;

                if (ledInfos == null)
                {
                    return SOLRATRA.FX.Core.Constant.Result.Failure;
                }

                leds = new List<SOLRATRA.FX.Core.Lighting.Led>();

                foreach (var l in ledInfos)
                {
                    leds.Add(
                        new SOLRATRA.FX.Core.Lighting.Led(
                            l.ID,
                            l.Description,
                            l.PseudoDeviceIndex,
                            new SOLRATRA.FX.Core.Lighting.LedCapabilities(
                                l.CanBeTurnedOff,
                                l.IsMacroModeAttached,
                                l.IsPowerStatusLED)));
                }
            }
            catch (Exception ex)
            {
                logger.Error($"GetLeds failed: {ex.Message}");
                leds = null;
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            return SOLRATRA.FX.Core.Constant.Result.Success;
        }

        /// <summary>
        /// Converts the section's capability record into a LightingCapabilities; Failure with a
        /// null out value if metadata or the record is missing, or if Tempo, Duration, Brightness
        /// or Angle is null, since reading them then throws inside the try.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result GetLightingCapabilites(
            out SOLRATRA.FX.Core.Lighting.LightingCapabilities
                lightingCapabilites)
        {
            lightingCapabilites = null;

            var metaData = _deviceManager.MetaData;

            if (null == metaData)
            {
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            var info = metaData?.LigthingInfo;

            if (_deviceManager.CurrentConfiguration ==
                DeviceManager.ConfigurationType.Secondary)
            {
                info = metaData?.LigthingInfo2;
            }

            try
            {
                var caps = info?.LightingCapabilities;

                if (null == caps)
                {
                    return SOLRATRA.FX.Core.Constant.Result.Failure;
                }

                // Tempo and Duration are copied entry by entry into key/value pairs of text and
                // integer so they can be wrapped in TextValueLists, keeping the source enumeration
                // order.
                var tempoPairs = new List<KeyValuePair<string, int>>();

                foreach (var t in caps.Tempo)
                {
                    tempoPairs.Add(new KeyValuePair<string, int>(t.Key, t.Value));
                }

                var tempos = new SOLRATRA.FX.Core.Common.TextValueList(tempoPairs);

                var durationPairs = new List<KeyValuePair<string, int>>();

                foreach (var t in caps.Duration)
                {
                    durationPairs.Add(new KeyValuePair<string, int>(t.Key, t.Value));
                }

                var durations = new SOLRATRA.FX.Core.Common.TextValueList(durationPairs);

                // Brightness and angle ranges are each rebuilt as MinMaxValues from their Min, Max
                // and Step in that argument order.
                var brightnesses = new SOLRATRA.FX.Core.Common.MinMaxValues(
                    caps.Brightness.Min,
                    caps.Brightness.Max,
                    caps.Brightness.Step);

                var angles = new SOLRATRA.FX.Core.Common.MinMaxValues(
                    caps.Angle.Min,
                    caps.Angle.Max,
                    caps.Angle.Step);

                // The integer fields are cast straight to the library enums; C# casts keep the
                // numeric value without checking that it names a defined member, so unknown flags
                // pass through unchanged.
                lightingCapabilites =
                    new SOLRATRA.FX.Core.Lighting.LightingCapabilities(
                        (SOLRATRA.FX.Core.Constant.Effect)caps.SupportedEffects,
                        tempos,
                        durations,
                        (SOLRATRA.FX.Core.Constant.BrightnessControlLevel)
                            caps.BrightnessControlLevel,
                        brightnesses,
                        (SOLRATRA.FX.Core.Constant.Direction)caps.Directions,
                        angles,
                        caps.OnKeyPressSupported,
                        caps.CanChangeBootupAnimation,
                        (SOLRATRA.FX.Core.Constant.CustomAnimationSupportLevel)
                            caps.CustomAnimationsSupport);
            }
            catch (Exception ex)
            {
                logger.Error($"GetLightingCapabilites failed: {ex.Message}");
                lightingCapabilites = null;
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            return SOLRATRA.FX.Core.Constant.Result.Success;
        }

        /// <summary>
        /// Converts each animation entry into a PredefinedAnimation with its capabilities,
        /// sequences and actions, in source order; Failure with null animations when metadata or
        /// the animation list is missing or when any nested field read throws.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result GetPredefinedAnimations(
            out IList<SOLRATRA.FX.Core.Lighting.PredefinedAnimation> animations)
        {
            animations = null;

            var metaData = _deviceManager.MetaData;

            if (null == metaData)
            {
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            var info = metaData?.LigthingInfo;

            if (_deviceManager.CurrentConfiguration ==
                DeviceManager.ConfigurationType.Secondary)
            {
                info = metaData?.LigthingInfo2;
            }

            try
            {
                var anims = info?.Animations;

                if (null == anims)
                {
                    return SOLRATRA.FX.Core.Constant.Result.Failure;
                }

                animations = new List<SOLRATRA.FX.Core.Lighting.PredefinedAnimation>();

                foreach (var anim in anims)
                {
                    // A null Capabilities entry throws on the next read, which sends the whole
                    // call to the catch block and discards every animation built so far.
                    var capabilities = anim.Capabilities;

                    // The last constructor argument is passed as null for every animation.
                    var animCapabilities = new SOLRATRA.FX.Core.Lighting.AnimationCapabilities(
                        (SOLRATRA.FX.Core.Constant.SupportLevel)capabilities.SupportLevel,
                        (SOLRATRA.FX.Core.Constant.WorkingMode)capabilities.WorkingMode,
                        capabilities.SupportsBrightnessCtrl,
                        capabilities.SupportsTempoCtrl,
                        capabilities.SupportsDurationCtrl,
                        capabilities.NumberOfColorSupported,
                        (SOLRATRA.FX.Core.Constant.Direction)capabilities.SupportedDirections,
                        capabilities.SupportsAngleCtrl,
                        null);

                    var seqs = new List<SOLRATRA.FX.Core.Lighting.Sequence>();

                    // A missing Sequences list gives the animation an empty sequence list instead
                    // of failing; a missing Actions or LEDs list inside a sequence, by contrast,
                    // throws and fails the whole call.
                    if (anim.Sequences != null)
                    {
                        foreach (var seq in anim.Sequences)
                        {
                            var actions = new List<SOLRATRA.FX.Core.Lighting.LightingAction>();

                            foreach (var act in seq.Actions)
                            {
                                actions.Add(
                                    new SOLRATRA.FX.Core.Lighting.LightingAction()
                                {
                                    Effect = (SOLRATRA.FX.Core.Constant.Effect)act.Effect,
                                    Duration = act.Duration,
                                    Tempo = act.Tempo,
                                    Color = act.Colors,
                                });
                            }

                            // The sequence's LED IDs are copied into a new List, and the
                            // constructor throws if seq.LEDs is null.
                            var seqLEDs = new List<int>(seq.LEDs);

                            var sequence =
                                new SOLRATRA.FX.Core.Lighting.Sequence()
                                {
                                    PlayOnEvent = (SOLRATRA.FX.Core.Constant.PlayOnEvent)seq.PlayOnEvent,
                                    IsLooped = seq.IsLooped,
                                    LEDs = seqLEDs,
                                    Actions = actions,
                                };

                            seqs.Add(sequence);
                        }
                    }

                    // Direction is cast from the raw value like the capability enums; Tempo,
                    // Duration, Brightness and Colors are set after construction through the
                    // initializer.
                    var animation = new SOLRATRA.FX.Core.Lighting.PredefinedAnimation(
                        anim.ID,
                        anim.Description,
                        animCapabilities,
                        (SOLRATRA.FX.Core.Constant.Direction)anim.Direction,
                        anim.Angle,
                        seqs)
                    {
                        Tempo = anim.Tempo,
                        Duration = anim.Duration,
                        Brightness = anim.Brightness,
                        Colors = anim.Colors,
                    };

                    animations.Add(animation);
                }
            }
            catch (Exception ex)
            {
                logger.Error($"GetPredefinedAnimations failed: {ex.Message}");
                animations = null;
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            return SOLRATRA.FX.Core.Constant.Result.Success;
        }

        /// <summary>
        /// Sends the animation under the message name PlayAnimation unless it would light nothing,
        /// and returns Success in both cases, so Success means only that SendMessage returned
        /// without throwing.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result PlayAnimation(
            SOLRATRA.FX.Core.Lighting.Animation animation)
        {
            // The message data is built before the try block, so an exception from Add here is not
            // caught by the handler below.
            var datas = new MessageDatas();
            datas.Add(animation);

            try
            {
                // The send is skipped only when the animation and its Sequence list are non-null
                // and either the list is empty or every sequence is non-null with an LED list of
                // count zero; a null LED list makes the comparison false, so such a sequence is
                // sent. For example, two sequences with empty LED lists are skipped, but one with
                // LEDs [4] is sent.
                if (!(animation != null &&
                    animation.Sequence != null &&
                    (animation.Sequence.Count == 0 ||
                    animation.Sequence.All(
                        seq => seq != null && seq.LEDs?.Count == 0))))
                {
                    var request = new RequestMessage(
                        @"PlayAnimation", datas);

                    _deviceManager.ApiClient.SendMessage(request);
                }
                else
                {
                    logger.Trace("Quickly ignoring animation with no effect");
                }
            }
            catch (Exception ex)
            {
                logger.Error($"PlayAnimation failed: {ex.Message}");
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            return SOLRATRA.FX.Core.Constant.Result.Success;
        }

        /// <summary>
        /// Sends the animation ID under the name StartAnimation; like the other command methods,
        /// Success only means SendMessage did not throw.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result StartAnimation(
            int animationId)
        {
            var datas = new MessageDatas();
            datas.Add(animationId);

            try
            {
                var request = new RequestMessage(
                    @"StartAnimation",
                    datas);

                _deviceManager.ApiClient.SendMessage(request);
            }
            catch (Exception ex)
            {
                logger.Error($"StartAnimation failed: {ex.Message}");
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            return SOLRATRA.FX.Core.Constant.Result.Success;
        }

        /// <summary>
        /// Sends a StopAnimation message with no data.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result StopAnimation()
        {
            try
            {
                var request = new RequestMessage(
                    @"StopAnimation");

                _deviceManager.ApiClient.SendMessage(request);
            }
            catch (Exception ex)
            {
                logger.Error($"StopAnimation failed: {ex.Message}");
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            return SOLRATRA.FX.Core.Constant.Result.Success;
        }

        /// <summary>
        /// Sends the whole animation object under the name SetDefaultCustomAnimation, with no check
        /// of its contents.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result SetDefaultCustomAnimation(
            SOLRATRA.FX.Core.Lighting.Animation animation)
        {
            var datas = new MessageDatas();
            datas.Add(animation);

            try
            {
                var request = new RequestMessage(
                    @"SetDefaultCustomAnimation",
                    datas);

                _deviceManager.ApiClient.SendMessage(request);
            }
            catch (Exception ex)
            {
                logger.Error($"SetDefaultCustomAnimation failed: {ex.Message}");
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            return SOLRATRA.FX.Core.Constant.Result.Success;
        }

        /// <summary>
        /// Sends the predefined animation under the name SetDefaultPredefinedAnimation, with no
        /// check of its contents.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result SetDefaultPredefinedAnimation(
            SOLRATRA.FX.Core.Lighting.PredefinedAnimation animation)
        {
            var datas = new MessageDatas();
            datas.Add(animation);

            try
            {
                var request = new RequestMessage(
                    @"SetDefaultPredefinedAnimation",
                    datas);

                _deviceManager.ApiClient.SendMessage(request);
            }
            catch (Exception ex)
            {
                logger.Error($"SetDefaultPredefinedAnimation failed: {ex.Message}");
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            return SOLRATRA.FX.Core.Constant.Result.Success;
        }

        /// <summary>
        /// Sends the predefined animation unless it targets no LEDs, returning Success either way
        /// when nothing throws.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result PlayCustomizedPredifinedAnimation(
            SOLRATRA.FX.Core.Lighting.PredefinedAnimation animation)
        {
            var datas = new MessageDatas();
            datas.Add(animation);

            try
            {
                // Skipped only when the animation is non-null and its LED list exists and is
                // empty; a null animation or a null LED list is still sent.
                if (!(
                       animation != null &&
                       animation.LEDs?.Count == 0))
                {
                    var request = new RequestMessage(
                        @"PlayCustomizedPredifinedAnimation",
                        datas);

                    _deviceManager.ApiClient.SendMessage(request);
                }
                else
                {
                    logger.Trace("Quickly ignoring cutomized predefined animation with no effect");
                }
            }
            catch (Exception ex)
            {
                logger.Error($"PlayCustomizedPredifinedAnimation failed: {ex.Message}");
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            return SOLRATRA.FX.Core.Constant.Result.Success;
        }

        /// <summary>
        /// Sends the animation ID under the name SetBootupAnimation.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result SetBootupAnimation(
            int animationId)
        {
            var datas = new MessageDatas();
            datas.Add(animationId);

            try
            {
                var request = new RequestMessage(
                    @"SetBootupAnimation",
                    datas);

                _deviceManager.ApiClient.SendMessage(request);
            }
            catch (Exception ex)
            {
                logger.Error($"SetBootupAnimation failed: {ex.Message}");
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            return SOLRATRA.FX.Core.Constant.Result.Success;
        }

        /// <summary>
        /// Sends the whole color array as a single data item; it is added as given, including null.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result SetColorsForMacroModes(
            uint[] newColors)
        {
            var datas = new MessageDatas();
            datas.Add(newColors);

            try
            {
                var request = new RequestMessage(
                    @"SetColorsForMacroModes",
                    datas);

                _deviceManager.ApiClient.SendMessage(request);
            }
            catch (Exception ex)
            {
                logger.Error($"SetColorsForMacroModes failed: {ex.Message}");
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            return SOLRATRA.FX.Core.Constant.Result.Success;
        }

        /// <summary>
        /// Sends the brightness value followed by the includePowerStatus flag, which defaults to
        /// false.
        /// </summary>
        public SOLRATRA.FX.Core.Constant.Result SetGlobalBrightnessLevel(
            int brightness,
            bool includePowerStatus = false)
        {
            var datas = new MessageDatas();
            // The receiver sees the values in this order, so brightness must be added before the
            // flag.
            datas.Add(brightness);
            datas.Add(includePowerStatus);

            try
            {
                var request = new RequestMessage(
                    @"SetGlobalBrightnessLevel",
                    datas);

                _deviceManager.ApiClient.SendMessage(request);
            }
            catch (Exception ex)
            {
                logger.Error($"SetGlobalBrightnessLevel failed: {ex.Message}");
                return SOLRATRA.FX.Core.Constant.Result.Failure;
            }

            return SOLRATRA.FX.Core.Constant.Result.Success;
        }

        #region Internal Methods

        /// <summary>
        /// Internal so that only code in this assembly can create it; it only stores the
        /// DeviceManager and does no device work.
        /// </summary>
        internal LightingManager(DeviceManager deviceManager)
        {
            logger.Trace("Starting LightingManager");

            _deviceManager = deviceManager;
        }

        #endregion

        public void Dispose()
        {
        }
    }
}
