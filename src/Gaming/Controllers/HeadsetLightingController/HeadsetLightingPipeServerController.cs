/*
 * Exposes headset lighting operations as named server methods: reading and setting animations, a
 * single colour, brightness, and lighting on or off, and restoring saved values. Each method turns
 * a request into a protocol command sent through SendHelper. All but the two restore methods first
 * require an attached device and a headset that is not away, and return an error result otherwise.
 * Device.AFX10 converts between caller-facing zone indexes, tempos and brightness and the device's
 * values. A cached copy of the headset settings is seeded from SystemState once initialization
 * finishes, cleared on restore-default and filled lazily by GetLightingEnabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Gaming.API.Shared;
using Gaming.API.Shared.GalraLix;
using Gaming.Controllers.Shared;
using Gaming.Device.Devices;
using Gaming.IPC.Message;
using Gaming.IPC.Shared;
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using Gaming.Protocol.HeadsetProtocol.Commands;
using NLog;

namespace Gaming.Controllers.HeadsetLightingController
{
    public class HeadsetLightingPipeServerController : IHeadsetLightingController, IGamingCommunication, IDisposable
    {
        private static Logger logger = LogManager.GetLogger("HeadsetLightingController");

        [ExcludeFromCodeCoverage]
        public Action<string, MessageDatas> RaiseEventDelegate { get; set; }

        public IGamingProtocol Protocol { get; private set; }
        public IGamingDevice Device { get; private set; }

        public event EventHandler InitializationDone;

        public ISystemState SystemState { get; private set; }

        /// <summary>
        /// Cache of headset settings. IsSet stays false until it is seeded at initialization,
        /// written by SetLightingEnabled or read back by GetLightingEnabled. OnRestoreDefault
        /// clears it, so the next GetLightingEnabled asks the device again.
        /// </summary>
        private readonly IInternalValue<HeadsetSettings> internalSettings = new InternalValue<HeadsetSettings>();

        public HeadsetLightingPipeServerController(IGamingProtocol protocol, ISystemState systemState)
        {
            Protocol = protocol;
            SystemState = systemState;
            // These subscriptions keep this controller referenced by SystemState until Dispose
            // removes them.
            systemState.InitializationDone += OnInitializationDone;
            systemState.RestoreDefault += OnRestoreDefault;
        }

        private void OnRestoreDefault(object sender, EventArgs eventArgs)
        {
            internalSettings.Clear();
        }

        private void OnInitializationDone(object sender, EventArgs eventArgs)
        {
            var headsetSettings = SystemState.InitialValues[ValueName.Settings];
            // The cache is only seeded when an initial settings value exists; otherwise it stays
            // unset and is filled on first read.
            if (headsetSettings.IsSet)
            {
                internalSettings.SetInitialValue(headsetSettings);
            }

            // Raised after the cache is seeded, so listeners already see the initial settings.
            InitializationDone?.Invoke(this, EventArgs.Empty);

        }

        public void SetDevice(IGamingDevice device)
        {
            Device = device;
        }

        public void RemoveDevice()
        {
            Device = null;
        }

        [ServerControllerMethod("GetLedAnimation")]
        public CommandResult GetLedAnimation()
        {

            if (Device == null)
            {
                return CommandResult.CreateError(SendError.NoDeviceDetected);
            }

            if (SystemState.HeadsetPresence == HeadsetPresence.Away)
            {
                return CommandResult.CreateError(SendError.HeadsetAway);
            }

            var receivedAnimations = new List<Animation>();
            var receivedIndexes = new List<int>();

            // Each request returns one animation that may cover several zones, so at most
            // LightZoneCount requests are needed. An animation whose zones overlap ones already
            // collected is treated as a repeat and dropped. Example: with 2 zones, a first reply
            // covering [0,1] fills both, so the method returns after one request. Replies [0] then
            // [0] leave the count at 1 and end the loop with a single animation.
            for (int i = 0; i < Device.AFX10.LightZoneCount; i++)
            {
                var command = new GetLedAnimationCommand();

                var gamingResponse = SendHelper.Send<RawAnimation>(command, Protocol);
                if (gamingResponse.ProtocolResult.HasError)
                {
                    // Clears the payload so the failing result carries no partial data.
                    gamingResponse.Data = null;
                    return gamingResponse;
                }

                var animation = GetAnimation((RawAnimation)gamingResponse.Data);

                if (!animation.ZoneIndexes.Intersect(receivedIndexes).Any())
                {
                    receivedAnimations.Add(animation);
                    receivedIndexes.AddRange(animation.ZoneIndexes);
                }

                // Returns early once the collected indexes number as many as the zones.
                if (receivedIndexes.Count == Device.AFX10.LightZoneCount)
                {
                    return CommandResult.CreateSuccess(receivedAnimations.ToArray());
                }

                // Blocks the calling thread for the command's duration before the next request.
                System.Threading.Tasks.Task.Delay(command.CommandDuration).Wait();

            }

            // Reached when the loop ends without covering every zone, including an empty array
            // when LightZoneCount is zero.
            return CommandResult.CreateSuccess(receivedAnimations.ToArray());

        }


        /// <summary>
        /// Converts a raw device reply into an Animation. The zone field is unmapped to indexes and
        /// the tempo is converted for the reported type. Any colour that the type's definition does
        /// not support is reported as black (0,0,0) instead of the bytes the device sent.
        /// </summary>
        private Animation GetAnimation(RawAnimation data)
        {
            var indexes = Device.AFX10.UnmapLightIndexes(data.Zone);
            var animType = (AnimationType)data.AnimationType;
            var tempo = Device.AFX10.ConvertTempo(animType, data.Tempo);
            var definition = Device.AFX10.GetAnimationDefinition(animType);

            var colorA = definition.Supported.ColorASupported ? data.ColorA : new LedColor(0, 0, 0);
            var colorB = definition.Supported.ColorBSupported ? data.ColorB : new LedColor(0, 0, 0);

            return new Animation(indexes, tempo, animType, colorA, colorB);
        }


        [ServerControllerMethod("SetLedAnimation")]
        public CommandResult SetLedAnimation(IAnimation animation, bool isTemporary)
        {

            if (Device == null)
            {
                return CommandResult.CreateError(SendError.NoDeviceDetected);
            }

            if (SystemState.HeadsetPresence == HeadsetPresence.Away)
            {
                return CommandResult.CreateError(SendError.HeadsetAway);
            }

            // A one-zone animation is rejected when its definition does not allow a single zone.
            // The length check below then limits every request to one or two zones. Both checks
            // return BadParameters.
            if (!Device.AFX10.GetAnimationDefinition(animation.AnimationType).Supported.OneZoneSupported && animation.ZoneIndexes.Length == 1)
            {
                return CommandResult.CreateError(SendError.BadParameters);
            }

            if (animation.ZoneIndexes.Length > 2 || animation.ZoneIndexes.Length == 0)
            {
                return CommandResult.CreateError(SendError.BadParameters);
            }

            var index = Device.AFX10.MapLightIndexes(animation.ZoneIndexes);
            var tempo = Device.AFX10.ConvertTempo(animation.AnimationType, animation.Tempo);

            var command = new SetLedAnimationCommand(index, tempo, animation.AnimationType, animation.ColorA, animation.ColorB, isTemporary);
            return SendHelper.Send(command, Protocol);

        }


        [ServerControllerMethod("SetLed")]
        public CommandResult SetLed(int[] zoneIndexes, LedColor color, bool isTemporary)
        {

            if (Device == null)
            {
                return CommandResult.CreateError(SendError.NoDeviceDetected);
            }

            if (SystemState.HeadsetPresence == HeadsetPresence.Away)
            {
                return CommandResult.CreateError(SendError.HeadsetAway);
            }

            // Unlike SetLedAnimation, the zone array length is not checked here before mapping.
            var commandZones = Device.AFX10.MapLightIndexes(zoneIndexes);
            // A solid colour is sent as a Stable animation. The command still needs a tempo, so
            // Slow is used as a fixed value, and colour B is left as a default LedColor.
            var commandTempo = Device.AFX10.ConvertTempo(AnimationType.Stable, AnimationsTempo.Slow);

            var command = new SetLedAnimationCommand(commandZones, commandTempo, AnimationType.Stable, color, new LedColor(), isTemporary);
            return SendHelper.Send(command, Protocol);


        }

        [ServerControllerMethod("SetBrightnessLevel")]
        public CommandResult SetBrightnessLevel(BrightnessLevel brightnessLevel, bool isTemporary)
        {
            if (Device == null)
            {
                return CommandResult.CreateError(SendError.NoDeviceDetected);
            }

            if (SystemState.HeadsetPresence == HeadsetPresence.Away)
            {
                return CommandResult.CreateError(SendError.HeadsetAway);
            }

            // The caller's level is mapped to the device's value before sending.
            var command = new SetBrightnessCommand(Device.AFX10.MapBrightnessLevel(brightnessLevel), isTemporary);
            return SendHelper.Send(command, Protocol);

        }

        [ServerControllerMethod("GetBrightnessLevel")]
        public CommandResult GetBrightnessLevel()
        {
            if (Device == null)
            {
                return CommandResult.CreateError(SendError.NoDeviceDetected);
            }

            if (SystemState.HeadsetPresence == HeadsetPresence.Away)
            {
                return CommandResult.CreateError(SendError.HeadsetAway);
            }

            var result = SendHelper.Send<int>(new GetBrightnessCommand(), Protocol);

            if (result.ProtocolResult.HasError)
            {
                return CommandResult.CreateError(result.ProtocolResult.Error);
            }

            // The reply is narrowed to a byte before unmapping, so only its low 8 bits are used.
            var brightnessLevel = (byte)result.Data;

            return CommandResult.CreateSuccess(Device.AFX10.UnmapBrightnessLevel(brightnessLevel));
        }

        [ServerControllerMethod("GetLightZoneCount")]
        public CommandResult GetLightZoneCount()
        {
            if (Device == null)
            {
                return CommandResult.CreateError(SendError.NoDeviceDetected);
            }

            if (SystemState.HeadsetPresence == HeadsetPresence.Away)
            {
                return CommandResult.CreateError(SendError.HeadsetAway);
            }

            // Answered from the device description alone; no command is sent.
            return CommandResult.CreateSuccess(Device.AFX10.LightZoneCount);
        }

        [ServerControllerMethod("GetLightZones")]
        public CommandResult GetLightZones()
        {
            if (Device == null)
            {
                return CommandResult.CreateError(SendError.NoDeviceDetected);
            }

            if (SystemState.HeadsetPresence == HeadsetPresence.Away)
            {
                return CommandResult.CreateError(SendError.HeadsetAway);
            }

            // Built from AFX10's per-zone data for indexes 0 to LightZoneCount-1 without querying
            // the headset.
            var lightZones = new List<IGalraLixLightZone>();
            for (int i = 0; i < Device.AFX10.LightZoneCount; i++)
            {
                lightZones.Add(Device.AFX10.GetLightData(i));
            }

            return CommandResult.CreateSuccess(lightZones.ToArray());
        }

        [ServerControllerMethod("GetSupportedAnimations")]
        public CommandResult GetSupportedAnimations()
        {
            if (Device == null)
            {
                return CommandResult.CreateError(SendError.NoDeviceDetected);
            }

            if (SystemState.HeadsetPresence == HeadsetPresence.Away)
            {
                return CommandResult.CreateError(SendError.HeadsetAway);
            }

            // Also answered from the device description without a protocol command.
            return CommandResult.CreateSuccess(Device.AFX10.GetSupportedAnimations());

        }

        [ServerControllerMethod("SetLightingEnabled")]
        public CommandResult SetLightingEnabled(bool enabled)
        {
            if (Device == null)
            {
                return CommandResult.CreateError(SendError.NoDeviceDetected);
            }

            if (SystemState.HeadsetPresence == HeadsetPresence.Away)
            {
                return CommandResult.CreateError(SendError.HeadsetAway);
            }


            // Updates the cache in place, or creates a fresh settings object holding only
            // LedsEnabled when nothing is cached.
            if (internalSettings.IsSet)
            {
                internalSettings.Value.LedsEnabled = enabled;
            }
            else
            {
                internalSettings.SetValue(new HeadsetSettings() { LedsEnabled = enabled });
            }
            // The cache and SystemState are both updated before sending, so they keep the new
            // value even if the send below fails.
            SystemState.Settings.LedsEnabled = enabled; //sync settings in SystemState

            // Sends the whole SystemState.Settings, so every other setting goes to the device as
            // SystemState currently holds it.
            return SendHelper.Send(new SetSettingsCommand(SystemState.Settings), Protocol);

        }

        [ServerControllerMethod("GetLightingEnabled")]
        public CommandResult GetLightingEnabled()
        {
            if (Device == null)
            {
                return CommandResult.CreateError(SendError.NoDeviceDetected);
            }

            if (SystemState.HeadsetPresence == HeadsetPresence.Away)
            {
                return CommandResult.CreateError(SendError.HeadsetAway);
            }

            // A cached value is returned without contacting the device.
            if (internalSettings.IsSet)
            {
                return CommandResult.CreateSuccess(internalSettings.Value.LedsEnabled);
            }

            var result = SendHelper.Send<HeadsetSettings>(new GetSettingsCommand(), Protocol);
            if (result.ProtocolResult.HasError)
            {
                return CommandResult.CreateError(result.ProtocolResult.Error);
            }

            // The device reply is cached, so later calls skip the protocol until the cache is
            // cleared.
            internalSettings.SetValue((HeadsetSettings)result.Data);
            return CommandResult.CreateSuccess(internalSettings.Value.LedsEnabled);
        }

        [ServerControllerMethod("RestoreBrightnessLevel")]
        public CommandResult RestoreBrightnessLevel()
        {
            // Sends directly without the device or presence checks that the other methods perform.
            return SendHelper.Send(new SetRestoredCommand(restoreAnimation: false, restoreBrightness: true), Protocol);
        }


        [ServerControllerMethod("RestoreLed")]
        public CommandResult RestoreLed()
        {
            // Restores only the animation, leaving brightness untouched; there are no device or
            // presence checks here either.
            return SendHelper.Send(new SetRestoredCommand(restoreAnimation: true, restoreBrightness: false), Protocol);
        }

        public void Dispose()
        {
            // Unhooks the handlers added in the constructor so SystemState events no longer reach
            // this instance.
            SystemState.InitializationDone -= OnInitializationDone;
            SystemState.RestoreDefault -= OnRestoreDefault;
        }
    }

}
