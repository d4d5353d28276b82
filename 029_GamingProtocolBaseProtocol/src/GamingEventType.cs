namespace Gaming.Protocol.BaseProtocol
{
    /// <summary>
    /// Ignore marks input that should be dropped rather than raised as an event.
    /// </summary>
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
        Ignore
    }
}
