/*
 * Declares how gaming set, in-game and get commands are run through a queue that has a normal
 * limit, a priority limit and a command timeout.
 */
using Gaming.Protocol.BaseProtocol;
using Gaming.Protocol.HeadsetProtocol;
using System.Collections.Concurrent;
using Gaming.API.Shared;
using Gaming.API.Shared.GalraLix;
using Gaming.Controllers.Shared;
using NLog;
using UsbHidDeviceInterface;

namespace Gaming.Protocol.HidGamingProtocol
{
    public interface ICommandQueue
    {
        int QueueLimit { get; set; }

        int PriorityQueueLimit { get; set; }

        int CommandTimeout { get; set; }

        /// <summary>
        /// The retry flag is passed along with each set or get command.
        /// </summary>
        ISetProtocolResult RunSetCommandOnQueue(IGamingSetCommand command, bool retry);

        ISetProtocolResult RunInGameCommandOnQueue(IGamingSetCommand command);

        IGetProtocolResult RunGetCommandOnQueue(IGamingGetCommand command, bool retry);
    }
}
