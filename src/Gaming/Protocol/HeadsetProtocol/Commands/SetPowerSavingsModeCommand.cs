/*
 * Sets the auto-off time through the STM8 controller as a six-byte frame with Length 4, with the
 * value as payload byte 4 followed by an AckNack reply length.
 */
using Gaming.API.Shared;
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class SetPowerSavingsModeCommand : BaseStm8GamingSetCommand
    {
        public byte AutoOffTime { get; set; }

        /// <summary>
        /// The auto-off byte is sent without any range check.
        /// </summary>
        public SetPowerSavingsModeCommand(byte autoOffTime) : base(FunctionCommands.SetAutoOffTime, 4, new Guid("2013c8e6-5223-4afb-99ec-7b9a7d8187f3"))
        {
            AutoOffTime = autoOffTime;
        }

        public override byte[] Serialize()
        {
            return new byte[]
            {
                ReportId,
                Length,
                MainCommand,
                FunctionCommand,
                AutoOffTime,
                ResponseLengths.AckNack
            };
        }
    }
}
