/*
 * Serves a headset lighting API whose methods are tagged ServerControllerMethod and return a
 * CommandResult. A device must be attached with SetDevice first. Every API method then checks that
 * Device is set and that SystemState does not report the headset as Off before it touches
 * Device.AFX10. Initialize and Release move SystemState.GalraLixGameState between GameControl and
 * Normal, while the query methods return AFX10 values as they are. SetLightColor and
 * SetLightActionColor also need in-game lighting enabled; they turn light indexes into a zone byte
 * through AFX10 and send an LED command through SendHelper over Protocol. The three colour methods
 * map any exception to ArgConversionFailed.
 */
using Gaming.API.Shared;
using Gaming.API.Shared.GalraLix;
using Gaming.Controllers.Shared;
using Gaming.Device.Devices;
using Gaming.IPC.Shared;
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using Gaming.Protocol.HeadsetProtocol.Commands;
using NLog;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Gaming.Controllers.GalraLixController
{
    /// <summary>
    /// Its only state of its own is Device. The protocol and SystemState come from the constructor,
    /// and the GalraLixGameState written here lives in SystemState, so any other holder of the same
    /// SystemState object sees it.
    /// </summary>
    public class GalraLixPipeServerController : IGalraLixController
    {
        /// <summary>
        /// One static logger is shared by all instances: every API call logs a Trace entry, and the
        /// colour methods log caught exceptions as errors.
        /// </summary>
        private static Logger logger = LogManager.GetLogger("GalraLixController");

        public Action<string, IPC.Message.MessageDatas> RaiseEventDelegate { get; set; }

        /* IPipeServerController implementation */

        public IGamingProtocol Protocol { get; private set; }
        /// <summary>
        /// Null until SetDevice is called and again after RemoveDevice; every API method answers
        /// HeadsetNotConnected while it is null.
        /// </summary>
        public IGamingDevice Device { get; private set; }
        public ISystemState SystemState { get; private set; }

        public GalraLixPipeServerController(IGamingProtocol protocol, ISystemState systemState)
        {
            this.Protocol = protocol;
            this.SystemState = systemState;
        }

        /// <summary>
        /// Replaces any attached device without releasing it. GalraLixGameState is not touched, so
        /// a GameControl state left by an earlier device stays in place.
        /// </summary>
        public void SetDevice(IGamingDevice device)
        {
            this.Device = device;
        }

        /// <summary>
        /// Only drops the reference: AFX10.Release is not called and GalraLixGameState keeps its
        /// value.
        /// </summary>
        public void RemoveDevice()
        {
            this.Device = null;
        }

        /* API implementation */

        [ServerControllerMethod("Initialize")]
        public CommandResult Initialize()
        {
            logger.Trace("Initialize");

            // Check device is not null
            if (Device == null)
            {
                // The device check comes first, so a missing device is reported as
                // HeadsetNotConnected even when presence is also Off. The same two guards open
                // every API method, in this order.
                return CommandResult.CreateError(SendError.HeadsetNotConnected);
            }

            // Check headset is actually present
            if (SystemState.HeadsetPresence == HeadsetPresence.Off)
            {
                // Only the Off value is rejected; any other presence value lets the call reach the
                // device.
                return CommandResult.CreateError(SendError.HeadsetIsOff);
            }

            // Set GalraLixGameState
            var success = Device.AFX10.Initialize();
            // Game control is recorded only if the device accepts initialization; on failure the
            // state goes back to Normal and the call reports the error.
            SystemState.GalraLixGameState = success ? GalraLixGameState.GameControl : GalraLixGameState.Normal;

            return success ? CommandResult.CreateSuccess(null) : CommandResult.CreateError(SendError.InitializeError);
        }

        /// <summary>
        /// Returns success whenever both guards pass, with no result taken from AFX10.Release.
        /// </summary>
        [ServerControllerMethod("Release")]
        public CommandResult Release()
        {
            logger.Trace("Release");

            // Check device is not null
            if (Device == null)
            {
                return CommandResult.CreateError(SendError.HeadsetNotConnected);
            }

            // Check headset is actually present
            if (SystemState.HeadsetPresence == HeadsetPresence.Off)
            {
                return CommandResult.CreateError(SendError.HeadsetIsOff);
            }

            // Set GalraLixGameState
            if (SystemState.GalraLixGameState == GalraLixGameState.GameControl)
            {
                // Only GameControl is reset; any other game state is left unchanged, so a repeated
                // Release does not alter it.
                SystemState.GalraLixGameState = GalraLixGameState.Normal;
            }

            // Called even when the state was not GameControl, so every call that passes the guards
            // releases the device.
            Device.AFX10.Release();

            return CommandResult.CreateSuccess(null);
        }

        [ServerControllerMethod("GetDevDescription")]
        public CommandResult GetDevDescription()
        {
            logger.Trace("GetDevDescription");

            // Check device is not null
            if (Device == null)
            {
                return CommandResult.CreateError(SendError.HeadsetNotConnected);
            }

            // Check headset is actually present
            if (SystemState.HeadsetPresence == HeadsetPresence.Off)
            {
                return CommandResult.CreateError(SendError.HeadsetIsOff);
            }

            return CommandResult.CreateSuccess(Device.AFX10.DeviceDescription);
        }

        [ServerControllerMethod("GetNumLights")]
        public CommandResult GetNumLights()
        {
            logger.Trace("GetNumLights");

            // Check device is not null
            if (Device == null)
            {
                return CommandResult.CreateError(SendError.HeadsetNotConnected);
            }

            // Check headset is actually present
            if (SystemState.HeadsetPresence == HeadsetPresence.Off)
            {
                return CommandResult.CreateError(SendError.HeadsetIsOff);
            }

            return CommandResult.CreateSuccess(Device.AFX10.LightZoneCount);
        }

        [ServerControllerMethod("GetLightData")]
        public CommandResult GetLightData(int index)
        {
            logger.Trace("GetLightData");

            // Check device is not null
            if (Device == null)
            {
                return CommandResult.CreateError(SendError.HeadsetNotConnected);
            }

            // Check headset is actually present
            if (SystemState.HeadsetPresence == HeadsetPresence.Off)
            {
                return CommandResult.CreateError(SendError.HeadsetIsOff);
            }

            // The index goes to AFX10 unchecked and there is no try here, so an exception from
            // GetLightData reaches the caller instead of becoming ArgConversionFailed.
            return CommandResult.CreateSuccess(Device.AFX10.GetLightData(index));
        }

        [ServerControllerMethod("GetLightingCapabilities")]
        public CommandResult GetLightingCapabilities()
        {
            logger.Trace("GetLightingCapabilities");

            // Check device is not null
            if (Device == null)
            {
                return CommandResult.CreateError(SendError.HeadsetNotConnected);
            }

            // Check headset is actually present
            if (SystemState.HeadsetPresence == HeadsetPresence.Off)
            {
                return CommandResult.CreateError(SendError.HeadsetIsOff);
            }

            return CommandResult.CreateSuccess(Device.AFX10.LightingCapabilities);
        }

        [ServerControllerMethod("SetLightColor")]
        public CommandResult SetLightColor(int[] lightIndexes, int lightSize, LedColor color)
        {
            logger.Trace("SetLightColor");

            // Check device is not null
            if (Device == null)
            {
                return CommandResult.CreateError(SendError.HeadsetNotConnected);
            }

            // Check headset is actually present
            if (SystemState.HeadsetPresence == HeadsetPresence.Off)
            {
                return CommandResult.CreateError(SendError.HeadsetIsOff);
            }

            // Check ingame lighting is enable
            if (!SystemState.IsIngameLightingEnabled)
            {
                // Checked after the device guards, so a missing or switched-off headset is
                // reported ahead of disabled in-game lighting. RestoreDefaultColors has no such
                // check.
                return CommandResult.CreateError(SendError.IngameDisabled);
            }

            try
            {
                // Enumerable.ToArray copies the array and throws ArgumentNullException on null,
                // which the catch turns into ArgConversionFailed.
                var indexes = lightIndexes.ToArray();

                // Set ingame light
                var coreCommand = new SetLedCommand(Device.AFX10.MapLightIndexes(indexes), color, true);
                // Sent with SendIngame, whereas SetLightActionColor and RestoreDefaultColors use
                // Send. An exception from mapping, building or sending lands in the catch below.
                return SendHelper.SendIngame(coreCommand, Protocol, SendCheck.None);
            }
            catch (Exception e)
            {
                logger.Error(e);
                // The full exception is logged, but the caller sees only ArgConversionFailed,
                // whatever the cause.
                return CommandResult.CreateError(SendError.ArgConversionFailed);
            }
        }

        [ServerControllerMethod("SetLightActionColor")]
        public CommandResult SetLightActionColor(int[] lightIndexes, int lightSize, GalraLixActionType actionType, LedColor colorA, LedColor colorB)
        {
            logger.Trace("SetLightActionColor");

            // Check device is not null
            if (Device == null)
            {
                return CommandResult.CreateError(SendError.HeadsetNotConnected);
            }

            // Check headset is actually present
            if (SystemState.HeadsetPresence == HeadsetPresence.Off)
            {
                return CommandResult.CreateError(SendError.HeadsetIsOff);
            }

            // Check ingame lighting is enable
            if (!SystemState.IsIngameLightingEnabled)
            {
                return CommandResult.CreateError(SendError.IngameDisabled);
            }

            try
            {
                // Identify selected zones
                byte zones = 0x00;
                // Only Pulse targets the requested zones; Morph and Breathing always apply to every
                // zone in Device.AllZones, whatever indexes were passed. Indexes that cannot be
                // mapped are reported as ArgConversionFailed by the catch below.
                if (actionType == GalraLixActionType.Pulse)
                {
                    zones = Device.AFX10.MapLightIndexes(lightIndexes);
                }
                else
                {
                    // For example, Morph with indexes [0, 3] ignores both indexes and sends to
                    // Device.AllZones.
                    zones = Device.AllZones;
                }

                // Select animation
                AnimationType animationType = AnimationType.none;
                // Morph maps to gradient. The none value set above never reaches the command,
                // because every other value throws.
                switch (actionType)
                {
                    case GalraLixActionType.Morph:
                        animationType = AnimationType.gradient;
                        break;
                    case GalraLixActionType.Breathing:
                        animationType = AnimationType.breathing;
                        break;
                    case GalraLixActionType.Pulse:
                        animationType = AnimationType.pulse;
                        break;
                    default:
                        // Reached for any action value outside the three cases; the catch reports
                        // it as ArgConversionFailed.
                        throw new ArgumentException($"Unknown ActionType ({actionType})");
                }

                // Set action lights
                var coreCommand = new SetLedAnimationCommand(zones, Device.AFX10.ConvertTempo(animationType, AnimationsTempo.Medium), animationType, colorA, colorB, true);
                // The command built above uses a Medium tempo that AFX10 converts for the chosen
                // animation, so callers cannot choose the speed.
                return SendHelper.Send(coreCommand, Protocol, SendCheck.None);
            }
            catch (Exception e)
            {
                logger.Error(e);
                return CommandResult.CreateError(SendError.ArgConversionFailed);
            }
        }

        /// <summary>
        /// Works even when in-game lighting is disabled, since only the device and presence guards
        /// apply.
        /// </summary>
        [ServerControllerMethod("RestoreDefaultColors")]
        public CommandResult RestoreDefaultColors()
        {
            logger.Trace("RestoreDefaultColors");

            // Check device is not null
            if (Device == null)
            {
                return CommandResult.CreateError(SendError.HeadsetNotConnected);
            }

            // Check headset is actually present
            if (SystemState.HeadsetPresence == HeadsetPresence.Off)
            {
                return CommandResult.CreateError(SendError.HeadsetIsOff);
            }

            try
            {
                // Covers every zone with the device's default colour, whatever per-light colours
                // were set before.
                byte zones = Device.AllZones;
                LedColor defaultColor = Device.DefaultColor;
                
                // Set default color
                var coreCommand = new SetLedAnimationCommand(zones, Device.AFX10.ConvertTempo(AnimationType.pulse, AnimationsTempo.Medium), AnimationType.pulse, defaultColor, default(LedColor), false);
                // The command built above is a pulse at Medium tempo, with default(LedColor) as
                // its second colour and false as its last argument, where the other two colour
                // methods pass true.
                return SendHelper.Send(coreCommand, Protocol, SendCheck.None);
            }
            catch (Exception e)
            {
                logger.Error(e);
                return CommandResult.CreateError(SendError.ArgConversionFailed);
            }
        }


        /* IDisposable implementation */

        [ExcludeFromCodeCoverage]
        public void Dispose()
        {

        }
    }
}
