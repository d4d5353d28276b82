/*
 * Values are single bits, but the enum is not marked Flags, so ToString of a combined value gives
 * a plain number.
 */
namespace SOLRATRA.FX.Core.Constant
{
    public enum KeyboardLayout
    {
        None                 = 0x00,
        EnglishUK            = 0x01,
        EnglishUS            = 0x02,
        EnglishInternational = 0x04,
        Japanese             = 0x08
    }
}
