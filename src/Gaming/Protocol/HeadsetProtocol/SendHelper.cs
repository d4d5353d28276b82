/*
 * Extension methods that check the shared device state, send gaming commands through an
 * IGamingProtocol, and wrap the outcome in a CommandResult. Send and SendIngame run whichever
 * checks the caller chooses. SendSystem checks only for a HID device, then sets OverrideAllChecks
 * so the command goes out whatever the device state. DeviceState is a static that is set from
 * outside and read on every call.
 */
using Gaming.Protocol.BaseProtocol;
using NLog;
using System;
using System.Threading.Tasks;

namespace Gaming.Protocol.HeadsetProtocol
{
    public static class SendHelper
    {
        private static Logger commandLogger = LogManager.GetLogger("Command");

        /// <summary>
        /// Must be set before sending, because DoSendChecks reads it for its checks.
        /// </summary>
        public static IDeviceState DeviceState { get; set; }

        /// <summary>
        /// If the protocol reports an error, the result is returned at once with no wait. On
        /// success the calling thread blocks for CommandDuration milliseconds (100 by default)
        /// before the result is returned.
        /// </summary>
        public static CommandResult SendSystem<T>(this IGamingGetCommand command, IGamingProtocol protocol)
        {
            var commandResult = DoSendChecks(command, SendCheck.HasHidDevice);

            if (commandResult != null)
            {
                return commandResult;
            }

            //Allow command regardless of state
            command.OverrideAllChecks = true;

            //To send commands while not inited (link attach/connect)
            var result = protocol.SendGamingGetCommand(command, true);

            if (result.HasError)
            {
                return new CommandResult(result);
            }

            Task.Delay(command.CommandDuration).Wait();

            return new CommandResult(result);
        }

        /// <summary>
        /// Unlike the get variant, this one waits whatever the result.
        /// </summary>
        public static CommandResult SendSystem<T>(this IGamingSetCommand command, IGamingProtocol protocol)
        {
            var commandResult = DoSendChecks(command, SendCheck.HasHidDevice);

            if (commandResult != null)
            {
                return commandResult;
            }

            //Allow command regardless of state
            command.OverrideAllChecks = true;

            //To send commands while not inited (link attach/connect)
            var result = protocol.SendGamingSetCommand(command, true);

            Task.Delay(command.CommandDuration).Wait();

            return new CommandResult(result);
        }

        /// <summary>
        /// Works like the generic set overload, for callers that give no type argument.
        /// </summary>
        public static CommandResult SendSystem(this IGamingSetCommand command, IGamingProtocol protocol)
        {
            var commandResult = DoSendChecks(command, SendCheck.HasHidDevice);

            if (commandResult != null)
            {
                return commandResult;
            }

            //Allow command regardless of state
            command.OverrideAllChecks = true;

            //To send commands while not inited (link attach/connect)
            var result = protocol.SendGamingSetCommand(command, true);

            Task.Delay(command.CommandDuration).Wait();

            return new CommandResult(result);
        }

        /// <summary>
        /// Runs the checks the caller chooses, all of them by default, and returns right after the
        /// protocol call without waiting.
        /// </summary>
        public static CommandResult Send<T>(this IGamingGetCommand command, IGamingProtocol protocol, SendCheck checks = SendCheck.All)
        {
            var commandResult = DoSendChecks(command, checks);

            if (commandResult != null)
            {
                return commandResult;
            }

            var result = protocol.SendGamingGetCommand(command, true);

            return new CommandResult(result);
        }

        public static CommandResult Send(this IGamingSetCommand command, IGamingProtocol protocol, SendCheck checks = SendCheck.All)
        {
            var commandResult = DoSendChecks(command, checks);

            if (commandResult != null)
            {
                return commandResult;
            }

            var result = protocol.SendGamingSetCommand(command, true);

            return new CommandResult(result);
        }

        /// <summary>
        /// Sends through the protocol's in-game set path instead of the normal one, after the same
        /// checks.
        /// </summary>
        public static CommandResult SendIngame(this IGamingSetCommand command, IGamingProtocol protocol, SendCheck checks = SendCheck.All)
        {
            var commandResult = DoSendChecks(command, checks);

            if (commandResult != null)
            {
                return commandResult;
            }

            var result = protocol.SendGamingSetIngameCommand(command);

            return new CommandResult(result);
        }

        /// <summary>
        /// Returns null when every selected check passes. Otherwise it returns an error result for
        /// the first failure, checked in this order: HID device, dongle, headset, link, initialized
        /// link. SendCheck.None runs every check, the same as All.
        /// </summary>
        public static CommandResult DoSendChecks(IGamingCommand command, SendCheck checks)
        {
            // A missing DeviceState is the only failure that throws instead of returning an error
            // result.
            if (checks == SendCheck.None || checks.HasFlag(SendCheck.DeviceState))
            {
                if (DeviceState == null)
                {
                    commandLogger.Trace($"#{command.Index} unknown device state");
                    throw new ArgumentException("Unknown device state");
                }
            }

            // Later checks read DeviceState too, so it must be set even when the DeviceState flag
            // is not requested.
            if (checks == SendCheck.None || checks.HasFlag(SendCheck.HasHidDevice))
            {
                if (!DeviceState.HasHidDevice)
                {
                    commandLogger.Trace($"#{command.Index} No HID device");
                    return CommandResult.CreateError(SendError.NoHidDevice);
                }
            }

            if (checks == SendCheck.None || checks.HasFlag(SendCheck.DonglePresent))
            {
                // Only NotPresent fails this check; any other presence value passes.
                if (DeviceState.DonglePresence == API.Shared.DonglePresence.NotPresent)
                {
                    commandLogger.Trace($"#{command.Index} Dongle not present");
                    return CommandResult.CreateError(SendError.DongleNotPresent);
                }
            }

            if (checks == SendCheck.None || checks.HasFlag(SendCheck.HeadsetPresent))
            {
                if (DeviceState.HeadsetPresence == API.Shared.HeadsetPresence.NotPresent)
                {
                    commandLogger.Trace($"#{command.Index} Headset not present");
                    return CommandResult.CreateError(SendError.HeadsetNotPresent);
                }
            }

            if (checks == SendCheck.None || checks.HasFlag(SendCheck.HasLink))
            {
                if (DeviceState.HasLink == false)
                {
                    commandLogger.Trace($"#{command.Index} No Link");
                    return CommandResult.CreateError(SendError.NoLink);
                }
            }

            if (checks == SendCheck.None || checks.HasFlag(SendCheck.HasInitializedLink))
            {
                if (DeviceState.HasInitializedLink == false)
                {
                    commandLogger.Trace($"#{command.Index} Not initialized");
                    return CommandResult.CreateError(SendError.NotInitialized);
                }
            }

            return null;
        }
    }
}
