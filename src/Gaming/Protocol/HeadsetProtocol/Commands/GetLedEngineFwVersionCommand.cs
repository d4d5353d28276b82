/*
 * Asks the STM8 controller for its firmware version and returns a FwVersion of three numbers.
 * Match accepts replies that echo the Stm8Command report id and the request's two command bytes.
 * Deserialize then reads major, minor and bugfix from bytes 4, 5 and 6.
 */
using System;
using Gaming.API.Shared;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class GetLedEngineFwVersionCommand : BaseStm8GamingGetCommand
    {
        public GetLedEngineFwVersionCommand() : base(FunctionCommands.GetStm8FwVersion, ResponseLengths.AckNack, new Guid("877e8f9d-81c7-4885-849d-6194d9fb4f7a"))
        {
        }

        /// <summary>
        /// The last byte asks for a reply of FwVersion (5) bytes.
        /// </summary>
        public override byte[] Serialize()
        {
            return new byte[]
            {
                ReportId,
                Length,
                MainCommand,
                FunctionCommand,
                ResponseLengths.FwVersion
            };
        }

        public override object Deserialize(byte[] bytes)
        {
            // Needs a reply of at least 7 bytes; e.g. bytes 4 to 6 holding 1, 2, 3 give
            // FwVersion(1, 2, 3).
            int major = bytes[4];
            int minor = bytes[5];
            int bugfix = bytes[6];
            return new FwVersion(major, minor, bugfix);
        }

        public override bool Match(byte[] bytes)
        {
            // Throws on replies shorter than 4 bytes; byte 1, the length, is not compared.
            var stm8ReportId = bytes[0];
            var mainCommand = bytes[2];
            var functionCommand = bytes[3];

            if (stm8ReportId == ReportId && mainCommand == MainCommand && functionCommand == FunctionCommand)
            {
                return true;
            }

            return false;
        }
    }
}
