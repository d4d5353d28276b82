/*
 * Sends the two-byte ReloadDefaultSettings report without waiting for a reply, as an Avnera set
 * command.
 */
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class ReloadDefaultSettingsCommand: BaseAvneraGamingSetCommand
    {
        public ReloadDefaultSettingsCommand() : base(ReportIds.ReloadDefaultSettings, new Guid("6D441132-6C29-4ED0-BFBB-44BCFFA2F8E0"))
        {
        }

        public override byte[] Serialize()
        {
            byte zero = 0x00;
            return new byte[]
            {
                ReportId,
                zero
            };
        }
    }
}
