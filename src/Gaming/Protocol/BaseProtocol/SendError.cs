/*
 * Caller-facing failure reasons for a sent command. ProtocolResult maps layer codes only onto
 * NoDongleConnected, NoHeadsetConnected, ReplyTimeOut, HeadsetCommunicationError and UnknownError.
 * Within ProtocolResult, the other values arrive only through SetError(SendError).
 */
namespace Gaming.Protocol.BaseProtocol
{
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
        CommandDuplicateAddFailed,
        TransmitTimeout,
        MethodNotFoundOnController,
        HeadsetAway,
        HeadsetIsOff,
        Afx20NoHeadsetConnected,
        Afx20HeadsetNotPresent,
        Afx20NotSupported,
        Afx20InvalidAnimationFile,
        /// <summary>
        /// Every member from here on is an alias of an earlier value, so the pairs compare equal;
        /// for example, Success == None and InvalidData == NoData. Enum.ToString on such a value
        /// may print either name, so logs can show a different name from the one the code set.
        /// </summary>
        NoError = None,
        Success = None,
        DongleNotPresent = NoDongleConnected,
        HeadsetNotPresent = NoHeadsetConnected,
        HeadsetNotConnected = NoHeadsetConnected,
        DeviceNotConnected = NoDevice,
        NoDeviceDetected = NoDevice,
        Ignored = Ignoring,
        Bypassed = Ignoring,
        ResponseInvalidInput = NoData,
        InvalidData = NoData,
        QueueLimitReached = CommunicationLimiter,
        BadParameters = ArgumentError,
        ArgConversionFailed = ArgumentError,
        IngameDisabled = NotEnabled,
        InternalError = Exception,
        GeneralError = Exception,
        Unexpected = Exception,
        Misc = Exception,
    }
}
