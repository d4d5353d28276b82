namespace Gaming.Protocol.BaseProtocol
{
    /// <summary>
    /// The single failure reason reported to callers; ProtocolResult's mapping only gives
    /// NoDongleConnected, NoHeadsetConnected, ReplyTimeOut, HeadsetCommunicationError and
    /// UnknownError.
    /// </summary>
    public enum SendError
    {
        None = 0,
        NoDongleConnected,
        NoHeadsetConnected,
        NoAudioDeviceConnected,
        ReplyTimeOut,
        HeadsetCommunicationError,
        NotImplemented,
        Exception,
        NotEnabled,
        UnknownError,
        NoDevice,
        NoHidDevice,
        NotInitialized,
        NoData,
        InitializeError,
        NoLink,
        CommunicationLimiter,
        Ignoring,
        ArgumentError,
        CommunicationError,
    }
}
