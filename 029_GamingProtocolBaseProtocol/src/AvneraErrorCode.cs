namespace Gaming.Protocol.BaseProtocol
{
    /// <summary>
    /// UnknownError gets the value 3 because it follows Busy.
    /// </summary>
    public enum AvneraErrorCode
    {
        None = 0,
        NoLinkError=1,
        Busy = 2,
        UnknownError
    }
}
