/*
 * Avnera error codes; Success and NotAvneraMessage equal None, so ProtocolResult ignores them when
 * recorded.
 */
namespace Gaming.Protocol.BaseProtocol
{
    public enum AvneraErrorCode
    {
        None = 0,
        NoLinkError=0xFF,
        NoLink = NoLinkError,
        Busy = 2,
        UnknownError,
        NotMapped = UnknownError,
        Success = None,
        NotAvneraMessage = None
    }
}
