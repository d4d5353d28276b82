/*
 * Button codes and equalizer lock states sent in headset button events.
 */
namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public enum ButtonType : int {
        Power = 1,
        Eq = 2,
    }

    public enum EqState : int
    {
        PcEqLock = 0x00,
        PcEqUnlock = 0x01,
    }
}
