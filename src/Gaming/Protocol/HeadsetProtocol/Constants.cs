/*
 * Protocol constants shared by the command and event classes: STM8 function codes, report ids,
 * requested reply lengths and SendCheck flags, plus the IDeviceState view of device and link
 * presence. Several names share a value, so code that branches on these numbers cannot tell them
 * apart. None and SetAnimation are both 0x00, Microphone and MicrophoneState are both 0x5C, and
 * the battery status and level ids are both 0x67.
 */
using Gaming.API.Shared;
using Gaming.Protocol.HeadsetProtocol.Commands;
using System;

namespace Gaming.Protocol.HeadsetProtocol
{
    /// <summary>
    /// The STM8 commands shown send these in the main-command byte, except for the two Temporary
    /// codes, which go in the function byte.
    /// </summary>
    public static class FunctionCommands
    {
        public const byte None = 0x00;
		public const byte SetAnimation = 0x00;
		public const byte SetAnimationTemporary = 0x0E;
		public const byte GetAnimation = 0x01;
		public const byte SetLed = 0x02;
		public const byte SetBrightness = 0x03;
		public const byte SetBrightnessTemporary = 0x0F;
		public const byte GetCurrent = 0x04;
		public const byte GetStm8FwVersion = 0x05;
		public const byte SetAutoOffTime = 0x06;
		public const byte GetAutoOffTime = 0x07;
		public const byte ResetUserSettings = 0x0B;
        public const byte GetSettings = 0x11;
        public const byte SetSettings = 0x12;
        public const byte Restore = 0x10;
    }

	public interface IDeviceState
	{
		bool HasHidDevice { get; }
		bool HasLink { get; }
		bool HasInitializedLink { get; }
		DonglePresence DonglePresence { get; }
		HeadsetPresence HeadsetPresence { get; }
		BatteryStatus BatteryStatus { get; }

    }

	public static class MainCommands
    {
        public const byte None = 0x00;
        /// <summary>
        /// DeviceStateEvent expects this value in byte 2 of an animation report.
        /// </summary>
        public const byte Main = 0xF0;
    }

    public static class ReportIds
    {
        public const byte Stm8Command = 0x50;
        public const byte AvneraError = 0x59;
        public const byte EqualizerControl = 0x5A;
        public const byte SidetoneGain = 0x5B;
        public const byte Microphone = 0x5C;
        public const byte MicrophoneState = 0x5C;
        public const byte LinkStatus = 0x64;
        public const byte MicrophoneGainChange = 0x65;
        public const byte ButtonEvent = 0x66;
        public const byte HeadsetBatteryStatus = 0x67;
        public const byte HeadsetBatteryLevel = 0x67;
        public const byte FwVersion = 0x68;
        public const byte MasterVolumeChatMixStatus = 0x5D;
        public const byte ReloadDefaultSettings = 0x5E;
    }

    public static class ResponseLengths
    {
        public const byte None = 0x00;
        /// <summary>
        /// Used both as the Length of the five-byte STM8 get requests and as the reply length that
        /// most STM8 requests ask for.
        /// </summary>
        public const byte AckNack = 0x03;
        public const byte FwVersion = 0x05;
        /// <summary>
        /// The reply length GetLedAnimationCommand asks for, which DeviceStateEvent also requires
        /// in byte 1.
        /// </summary>
        public const byte MainLedResponse = 12;
    }

    /// <summary>
    /// All and None are both 0, meaning no bits set. Bit 3 is BulkResponse, declared last. The STM8
    /// base sets DeviceState, while Avnera commands leave the value at 0.
    /// </summary>
    [Flags]
    public enum SendCheck : int
    {
        All = 0,
        DeviceState = 1,
        HasHidDevice = 1 << 1,
        DonglePresent = 1 << 2,
        HeadsetPresent = 1 << 4,
        HasLink = 1 << 5,
        HasInitializedLink = 1 << 6,
        HasDevice = 1 << 7,
        None = All,
        Device = HasDevice,
        BulkResponse = 1 << 3
    }
}
