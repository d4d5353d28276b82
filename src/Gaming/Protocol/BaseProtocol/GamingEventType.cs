/*
 * Kinds of gaming event, numbered 0 through 8 from Unknown to Ignore; every member from None
 * onward is an alias name for one of these.
 */
namespace Gaming.Protocol.BaseProtocol
{
    public enum GamingEventType
    {
        Unknown = 0,
        LinkStatus,
        BatteryStatus,
        ButtonPress,
        Mic,
        AvneraError,
        MasterVolumeChatMixStatus,
        EqControlStatus,
        Ignore,
        /// <summary>
        /// Aliases compare equal to their targets, so one switch cannot have case labels for both,
        /// and ToString may print either name.
        /// </summary>
        None = Unknown,
        LinkStatusChanged = LinkStatus,
        HeadsetBatteryStatus = BatteryStatus,
        Battery = BatteryStatus,
        Button = ButtonPress,
        HeadsetMicStatus = Mic,
        MicState = Mic,
        AvneraErrorEvent = AvneraError,
        ProtocolError = AvneraError,
        HeadesetMasterVolumeChatMixStatus = MasterVolumeChatMixStatus,
        EqualizerControl = EqControlStatus
    }
}
