/*
 * Exposes methods tagged with ServerControllerMethod that turn lighting requests into headset
 * protocol commands, sent with SendHelper over Protocol, or into error CommandResults. The
 * attached device is set by SetDevice and cleared by RemoveDevice, and most requests also check
 * SystemState for headset presence. Custom and predefined animations go through DoPlayAnimation
 * and DoPlayCustomizedPredefinedAnimation, which validate the input and use Device.AFX20 to map
 * zones, tempo, colors and brightness into SetLedCommand or SetLedAnimationCommand. The percentage
 * stored by SetGlobalBrightnessLevel is kept in a field and later scales temporary color effects.
 * Presence changes from SystemState are forwarded to clients through RaiseEventDelegate, and most
 * methods log exceptions and return InternalError.
 */
using Gaming.API.Shared;
using Gaming.API.Shared.RenreRa;
using Gaming.Controllers.Shared;
using Gaming.Device.Devices;
using Gaming.IPC.Message;
using Gaming.IPC.Shared;
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using Gaming.Protocol.HeadsetProtocol.Commands;
using NLog;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using SOLRATRA.FX.Core.Constant;
using SOLRATRA.FX.Core.Lighting;
using Animation = SOLRATRA.FX.Core.Lighting.Animation;

namespace Gaming.Controllers.RenreRaController
{
    /// <summary>
    /// Device is null until SetDevice is called and again after RemoveDevice, and every animation
    /// path turns that null into Afx20NoHeadsetConnected before it reads Device.AFX20.
    /// </summary>
    public class RenreRaPipeServerController : IPipeServerController, IGamingCommunication, IDisposable
    {
        private static Logger logger = LogManager.GetLogger("RenreRaController");

        /// <summary>
        /// Set by whoever hosts this controller. While it is unset, presence events are dropped
        /// silently, because the handler invokes it with a null-conditional call.
        /// </summary>
        public Action<string, MessageDatas> RaiseEventDelegate { get; set; }
        public IGamingProtocol Protocol { get; private set; }
        public IGamingDevice Device { get; private set; }
        public ISystemState SystemState { get; private set; }
        /// <summary>
        /// Holds the last clamped percentage from SetGlobalBrightnessLevel, in the range 0 to 100.
        /// It starts at 100, so temporary color effects are unscaled until a level is set. Only
        /// DoPlayAnimation reads it, and only for in-game color actions.
        /// </summary>
        private int globalBrightnessPct=100;

        public RenreRaPipeServerController(IGamingProtocol protocol, ISystemState systemState)
        {
            Protocol = protocol;
            SystemState = systemState;
            // Subscribed once, here in the constructor, so presence events reach clients whether
            // or not a device is attached.
            SystemState.HeadsetPresenceChanged += SystemState_HeadsetPressenceChanged;
        }

        private void SystemState_HeadsetPressenceChanged(object sender, HeadsetPresenceChangedEventArgs eventArgs)
        {
            var msg = new MessageDatas();
            // The message carries one value, the new presence state, under the event name
            // HeadsetPresenceChanged.
            msg.Add(eventArgs.Pressence);

            RaiseEventDelegate?.Invoke("HeadsetPresenceChanged", msg);
        }

        public void SetDevice(IGamingDevice device)
        {
            // Replaces any previous device, so later requests at once use the new device's AFX20
            // mappings and AllZones.
            Device = device;
        }

        public void RemoveDevice()
        {
            Device = null;
        }
        
        // AFX2.0 GLOBAL BRIGHTNESS
        [ServerControllerMethod("SetGlobalBrightnessLevel")]
        public CommandResult SetGlobalBrightnessLevel(int brightnessPct, bool includePowerStatus)
        {
            logger.Trace("SetGlobalBrightnessLevel % " + brightnessPct);
            try
            {
                // A negative input is mirrored before the cap: -40 becomes 40, and 250 becomes
                // 100. Math.Abs(int.MinValue) throws OverflowException, which the catch returns as
                // InternalError.
                globalBrightnessPct = Math.Min(Math.Abs(brightnessPct), 100);
                // The field is updated before the command is sent, so a failed send still changes
                // the scale used by later in-game colors.
                byte brightness = Device.AFX20.MapBrightness(globalBrightnessPct);

                logger.Trace("SetBrightnessCommand " + brightness);

                return SendHelper.Send(new SetBrightnessCommand(brightness, false), Protocol);
            }
            catch (Exception e)
            {
                logger.Error(e);
                return CommandResult.CreateError(SendError.InternalError);
            }
        }

        [ServerControllerMethod("SetColorsForMacroModes")]
        public CommandResult SetColorsForMacroModes(uint[] newColors)
        {
            logger.Trace("SetColorsForMacroModes");
            try
            {
                if (Device == null)
                {
                    return CommandResult.CreateError(SendError.Afx20NoHeadsetConnected);
                }

                // With a device attached the result is always Afx20NotSupported. The null check
                // only decides whether the caller sees NoHeadsetConnected instead.
                return CommandResult.CreateError(SendError.Afx20NotSupported);

            }
            catch (Exception e)
            {
                logger.Error(e);
                return CommandResult.CreateError(SendError.InternalError);
            }
        }

        // AFX2.0 BOOTUP
        [ServerControllerMethod("SetBootupAnimation")]
        public CommandResult SetBootupAnimation(int id)
        {
            logger.Trace("SetBootupAnimation " + id);

            try
            {
                if (Device == null)
                {
                    return CommandResult.CreateError(SendError.Afx20NoHeadsetConnected);
                }

                // The checks run in a fixed order: device, then presence, then the fixed
                // Afx20NotSupported result. The caller therefore gets the first condition that
                // fails.
                if (SystemState.HeadsetPresence == HeadsetPresence.NotPresent)
                {
                    return CommandResult.CreateError(SendError.Afx20HeadsetNotPresent);
                }

                return CommandResult.CreateError(SendError.Afx20NotSupported);

            }
            catch (Exception e)
            {
                logger.Error(e);
                return CommandResult.CreateError(SendError.InternalError);
            }
        }

        // AFX2.0 MANUAL ANIMATION
        [ServerControllerMethod("SetDefaultCustomAnimation")]
        public CommandResult SetDefaultCustomAnimation(Animation animation)
        {
            logger.Trace("SetDefaultCustomAnimation " + animation);

            // Passes temporary=false, so DoPlayAnimation always sends SetLedAnimationCommand and
            // never applies the global brightness.
            return DoPlayAnimation(animation, false);
        }

        // AFX2.0 MANUAL ANIMATION
        [ServerControllerMethod("SetDefaultPredefinedAnimation")]
        public CommandResult SetDefaultPredefinedAnimation(PredefinedAnimation animation)
        {
            logger.Trace("SetDefaultPredefinedAnimation " + animation);

            // temporary=false is passed on unchanged into SetLedAnimationCommand; predefined
            // animations have no in-game path.
            return DoPlayCustomizedPredefinedAnimation(animation, false);
        }

        // AFX2.0 MANUAL ANIMATION
        [ServerControllerMethod("PlayAnimation")]
        public CommandResult PlayAnimation(Animation animation)
        {
            logger.Trace("PlayAnimation " + animation);

            // With temporary=true, Color actions take the in-game SetLedCommand path scaled by the
            // global brightness. Other effects still go out as SetLedAnimationCommand with
            // temporary set.
            return DoPlayAnimation(animation, true);
        }

        // AFX2.0 MANUAL ANIMATION
        [ServerControllerMethod("PlayCustomizedPredifinedAnimation")]
        public CommandResult PlayCustomizedPredifinedAnimation(PredefinedAnimation animation)
        {
            logger.Trace("PlayCustomizedPredifinedAnimation: " + animation);

            return DoPlayCustomizedPredefinedAnimation(animation, true);
        }
        
        // AFX2.0 ANIMATION ID
        [ServerControllerMethod("StartAnimation")]
        public CommandResult StartAnimation(int animationId)
        {
            logger.Trace("StartAnimation " + animationId);

            try
            {
                if (Device == null)
                {
                    return CommandResult.CreateError(SendError.Afx20NoHeadsetConnected);
                }

                // Same order as SetBootupAnimation: the animation ID is only logged, and a present
                // headset yields Afx20NotSupported.
                if (SystemState.HeadsetPresence == HeadsetPresence.NotPresent)
                {
                    return CommandResult.CreateError(SendError.Afx20HeadsetNotPresent);
                }

                return CommandResult.CreateError(SendError.Afx20NotSupported);

            }
            catch (Exception e)
            {
                logger.Error(e);
                return CommandResult.CreateError(SendError.InternalError);
            }
        }

        [ServerControllerMethod("StopAnimation")]
        public CommandResult StopAnimation()
        {
            logger.Trace("StopAnimation");

            try
            {
                if (Device == null)
                {
                    return CommandResult.CreateError(SendError.Afx20NoHeadsetConnected);
                }

                if (SystemState.HeadsetPresence == HeadsetPresence.NotPresent)
                {
                    return CommandResult.CreateError(SendError.Afx20HeadsetNotPresent);
                }

                return CommandResult.CreateError(SendError.Afx20NotSupported);
            }
            catch (Exception e)
            {
                logger.Error(e);
                return CommandResult.CreateError(SendError.InternalError);
            }
        }

        [ServerControllerMethod("GetStaticInfo")]
        public CommandResult GetStaticInfo()
        {
            
            logger.Trace("GetStaticInfo");

            if (Device == null)
            {
                return CommandResult.CreateError(SendError.Afx20NoHeadsetConnected);
            }
            
            // Has no presence check and no try/catch, so it answers even when SystemState reports
            // the headset as not present.
            return CommandResult.CreateSuccess(Device.AFX20.GetStaticInfo);
        }

        /// <summary>
        /// Validates the whole animation first, then sends one command per sequence. Only the first
        /// action of each sequence is used, which the validation makes sure is the only one.
        /// </summary>
        public CommandResult DoPlayAnimation(Animation animation, bool temporary)
        {
            try
            {
                if (Device == null)
                {
                    return CommandResult.CreateError(SendError.Afx20NoHeadsetConnected);
                }

                if (SystemState.HeadsetPresence == HeadsetPresence.NotPresent)
                {
                    return CommandResult.CreateError(SendError.Afx20HeadsetNotPresent);
                }
                // Rejects a null animation, a null or empty sequence list, or any sequence whose
                // actions are null or empty, so the later Actions[0] and Sequence reads cannot
                // fail.
                if (animation == null || animation.Sequence == null || animation.Sequence.Count == 0 || animation.Sequence.Any(seq =>seq.Actions == null || seq.Actions.Count == 0 ))
                {
                    logger.Error("Animation empty or without sequence/action entries");
                    return CommandResult.CreateError(SendError.Afx20InvalidAnimationFile);
                }
                // Several sequences are allowed only when every action in every sequence is a
                // Color effect; any other effect limits the animation to one sequence.
                if (animation.Sequence.Count > 1)
                {
                    if (!animation.Sequence.SelectMany(seq => seq.Actions).All(a => a.Effect == Effect.Color))
                    {
                        logger.Error("custom animations sequences must have length 1 unless all are using color animations");
                        return CommandResult.CreateError(SendError.Afx20InvalidAnimationFile);
                    }
                }

                // Every sequence must loop, play on no event (Nil) and hold exactly one action.
                if (!animation.Sequence.All(seq => seq.IsLooped && seq.PlayOnEvent == PlayOnEvent.Nil && seq.Actions.Count==1))
                {
                    logger.Error("custom sequences must be looped, static and have actions of length 1");
                    return CommandResult.CreateError(SendError.Afx20InvalidAnimationFile);
                }

                CommandResult result = CommandResult.CreateSuccess(null);

                // Sequences are sent in order. The loop stops after the first send whose
                // ProtocolResult reports an error and returns that result, so earlier sequences
                // may already be applied.
                for (int i = 0; i < animation.Sequence.Count && result.ProtocolResult.Error == SendError.None; i++)
                {
                    var seq = animation.Sequence[i];
                    var action = seq.Actions[0];
                    AnimationType animationType = Device.AFX20.MapEffectToAnimationType(action.Effect);
                    // In-game means temporary plus a Color effect. Only then is a plain
                    // SetLedCommand sent and the brightness scaled.
                    var isIngame = temporary && action.Effect == Effect.Color;
                    // Null LEDs means every zone; otherwise AFX20 folds the light indexes into one
                    // zone byte.
                    byte zones = seq.LEDs != null ? Device.AFX20.MapLightIndexes(seq.LEDs) : Device.AllZones;
                    logger.Trace("using LEDs: " + (seq.LEDs != null ? string.Join(",", seq.LEDs.Select(x => x.ToString()).ToArray()) : "all") + " resulting in zone " + zones);

                    if (zones == 0)
                    {
                        logger.Trace("Ignoring zoneless animation");
                        // At this point result is always a success, either the initial one or the
                        // last send. Later sequences are skipped even though earlier ones were
                        // sent.
                        return result;
                    }

                    byte tempo = Device.AFX20.MapTempo(animationType, action.Tempo);
                    uint[] colors = action.Color;
                    // Example: brightness 80 with a global 50 gives 80 * 0.5 = 40, and 55 with 50
                    // gives 27.5, truncated to 27. Actions that are not in-game use
                    // action.Brightness as it is.
                    int brightness = isIngame ? (int)(action.Brightness * (globalBrightnessPct / 100d)) : action.Brightness;
                    logger.Trace("using brightness% : " + brightness);

                    LedColor ledColorA;
                    LedColor ledColorB;
                    // A single color is paired with black at the same mapped brightness; with no
                    // colors, both slots are black at that brightness.
                    if (colors != null && colors.Length != 0)
                    {
                        ledColorA = Device.AFX20.MapColor(colors[0], brightness);
                        ledColorB = colors.Length > 1 ? Device.AFX20.MapColor(colors[1], brightness) : new LedColor(0, 0, 0, Device.AFX20.MapBrightness(brightness));
                    }
                    else
                    {
                        ledColorA = new LedColor(0, 0, 0, Device.AFX20.MapBrightness(brightness));
                        ledColorB = new LedColor(0, 0, 0, Device.AFX20.MapBrightness(brightness));
                    }

                    BaseStm8GamingSetCommand cmd;
                    if (isIngame)
                    {
                        logger.Trace("Sending (in-game) led command(" + zones + "," + ledColorA + ")");
                        // Only zones and ledColorA go into SetLedCommand.
                        cmd = new SetLedCommand(zones, ledColorA, true);
                    }
                    else
                    {
                        logger.Trace("Sending led animation(" + zones + "," + tempo + "," + animationType + "," + ledColorA + "," + ledColorB + "," + temporary + ")");
                        cmd = new SetLedAnimationCommand(zones, tempo, animationType, ledColorA, ledColorB, temporary);
                    }

                    result = SendHelper.Send(cmd, Protocol);
                }

                return result;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return CommandResult.CreateError(SendError.InternalError);
            }
        }

        /// <summary>
        /// Looks the animation up among the device's predefined entries by ID, then sends a single
        /// SetLedAnimationCommand built from the caller's LEDs, tempo, brightness and, where
        /// allowed, colors.
        /// </summary>
        public CommandResult DoPlayCustomizedPredefinedAnimation(PredefinedAnimation animation, bool temporary)
        {
            logger.Trace("PlayCustomizedPredifinedAnimation: " + animation);

            try
            {
                if (Device == null)
                {
                    return CommandResult.CreateError(SendError.Afx20NoHeadsetConnected);
                }

                if (SystemState.HeadsetPresence == HeadsetPresence.NotPresent)
                {
                    return CommandResult.CreateError(SendError.Afx20HeadsetNotPresent);
                }

                // SingleOrDefault throws if the device lists the same ID twice, and the catch
                // returns that as InternalError. An unknown ID gives Afx20InvalidAnimationFile.
                PredefinedAnimation predefinedAnimation = Device.AFX20.PredefinedAnimations.SingleOrDefault(a => a.ID == animation.ID);
                if (predefinedAnimation == null)
                {
                    return CommandResult.CreateError(SendError.Afx20InvalidAnimationFile);
                }
                AnimationType animationType = Device.AFX20.MapAnimationIDtoType(animation.ID);
                byte zones = animation.LEDs != null ? Device.AFX20.MapLightIndexes(animation.LEDs) : Device.AllZones;
                // As in DoPlayAnimation, an empty zone mask sends nothing and reports success.
                if (zones == 0)
                {
                    logger.Trace("Ignoring zoneless animation");
                    return CommandResult.CreateSuccess(null);
                }
                logger.Trace("using LEDs: " + (animation.LEDs != null ? string.Join(",", animation.LEDs.Select(x => x.ToString()).ToArray()) : "all") + " resulting in zone " + zones);

                byte tempo = Device.AFX20.MapTempo(animationType, animation.Tempo);


                LedColor ledColorA;
                LedColor ledColorB;
                // Brightness is used as given. globalBrightnessPct is not applied to predefined
                // animations.
                var brightness = animation.Brightness;
                logger.Trace("using brightness% : " + brightness);

                var colors = animation.Colors;
                // StaticDefaultBlue always takes the device's own colors and ignores any colors
                // from the caller. Other IDs fall back to the device's colors only when the
                // caller's are null or empty.
                if (predefinedAnimation.ID == (int)PredefinedAnimationsIDsEnum.StaticDefaultBlue || colors == null || colors.Length == 0)
                {
                    colors = predefinedAnimation.Colors;
                }

                if (colors != null && colors.Length != 0)
                {
                    ledColorA = Device.AFX20.MapColor(colors[0], brightness);
                    // As in DoPlayAnimation, a missing second color becomes black at the mapped
                    // brightness.
                    ledColorB = colors.Length > 1 ? Device.AFX20.MapColor(colors[1], brightness) : new LedColor(0, 0, 0, Device.AFX20.MapBrightness(brightness));
                }
                else
                {
                    ledColorA = new LedColor(0, 0, 0, Device.AFX20.MapBrightness(brightness));
                    ledColorB = new LedColor(0, 0, 0, Device.AFX20.MapBrightness(brightness));
                }

                logger.Trace("Sending led animation("+ zones + "," + tempo + "," + animationType + "," + ledColorA + "," + ledColorB + "," + temporary + ")");
                return SendHelper.Send(new SetLedAnimationCommand(zones, tempo, animationType, ledColorA, ledColorB, temporary), Protocol);
            }
            catch (Exception e)
            {
                logger.Error(e);
                return CommandResult.CreateError(SendError.InternalError);
            }
        }

        // AFX2.0 HS STATUS
        [ServerControllerMethod("GetHeadsetPresenceAfx2")]
        public CommandResult GetHeadsetPressence()
        {
            // Returns the cached SystemState value, so it needs no attached device and has no
            // error path.
            return CommandResult.CreateSuccess(SystemState.HeadsetPresence);
        }

        #region IDisposable Support

        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
        }

        #endregion
    }
}
