/*
 * STM8 status bytes. NoError, Ok and COMMAND_OK share one value, and Ack shares zero with None, so
 * ProtocolResult records neither as an error.
 */
namespace Gaming.Protocol.BaseProtocol
{
    public enum Stm8ErrorCode
    {
        None = 0,
        NoError = 0xF0,
        Ack = 0x00,
        Busy = 0xFF,
        PacketLength = 0xFE,
        LedMcuFail = 0xFD,
        MainMcuFail = 0xFC,
        IllegalParameter = 0xFB,
        Ok = NoError,
        COMMAND_OK = NoError,
        HEADSET_NOT_READY_REQUEST_STM_RESEND_LATER = Busy,
        BKP_READ_WRITE_ERROR = 0xFA,
        BTS_FW_UPDATE_ERROR = 0xF9
    }
}
