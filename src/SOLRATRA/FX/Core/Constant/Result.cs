/*
 * Status code returned by the manager calls across these interfaces; zero means Success.
 */
namespace SOLRATRA.FX.Core.Constant
{
    public enum Result
    {
        Success     = 0x00,
        Failure     = 0x01,
        ErrorNoInit = 0x02
    }
}
