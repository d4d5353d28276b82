/*
 * Writes the headset settings byte through the STM8 controller and models that byte.
 * SetSettingsCommand sends a six-byte frame with Length 4 whose payload is
 * HeadsetSettings.Serialize(). GetSettingsCommand builds HeadsetSettings from byte 4 of its reply,
 * so reading, changing LedsEnabled and writing back keeps every other bit as read.
 */
using Gaming.Protocol.HeadsetProtocol.Events;
using System;

namespace Gaming.Protocol.HeadsetProtocol.Commands
{
    public class SetSettingsCommand : BaseStm8GamingSetCommand
    {
        public HeadsetSettings Settings { get; set; }

        public SetSettingsCommand(HeadsetSettings settings) : base(FunctionCommands.SetSettings, 4, new Guid("9673856A-59DA-4F1E-A789-86CF5949FE0A"))
        {
            Settings = settings;
        }
        public override byte[] Serialize()
        {
            // Throws NullReferenceException if Settings is null.
            return new byte[]
            {
                ReportId,
                Length,
                MainCommand,
                FunctionCommand,
                Settings.Serialize(),
                ResponseLengths.AckNack
            };
        }
    }

    public class HeadsetSettings
    {
        /// <summary>
        /// The raw settings byte. Only bit 0 is interpreted; the other bits pass through unchanged.
        /// </summary>
        private byte headsetSettings;

        public bool LedsEnabled
        {
            // Bit 0 is inverted, so a set bit means LEDs off: 0x01 reads false and 0x00 reads
            // true.
            get => !GetBit(headsetSettings, 0);
            set => headsetSettings = SetBit(headsetSettings, 0, !value);
        }

        public HeadsetSettings()
        {
            // A new instance therefore serializes as 0x00.
            LedsEnabled = true;
        }

        public HeadsetSettings(byte data)
        {
            Deserialize(data);
        }

        public void Deserialize(byte data)
        {
            headsetSettings = data;
        }

        public byte Serialize()
        {
            return headsetSettings;
        }

        private bool GetBit(byte byteValue, int bitPosition)
        {
            return (byteValue & (1 << bitPosition)) != 0;
        }

        private byte SetBit(byte byteValue, int bitPosition, bool bitValue)
        {
            if (bitValue)
            {
                // E.g. setting bit 0 of 0x02 gives 0x03.
                byteValue = (byte)(byteValue | 1 << bitPosition);
            }
            else
            {
                // E.g. clearing bit 0 of 0x03 gives 0x02.
                byteValue = (byte)(byteValue & ~(1 << bitPosition));
            }

            return byteValue;
        }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"LedsEnabled:{LedsEnabled}";
        }
    }
}
