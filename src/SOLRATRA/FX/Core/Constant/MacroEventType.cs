/*
 * Tags a MacroEvent subclass: TimeSpanEvent sets TimeSpan, and KeyboardEvent sets Keyboard.
 */
namespace SOLRATRA.FX.Core.Constant
{
    public enum MacroEventType
    {
        TimeSpan,
        Keyboard
    }
}
