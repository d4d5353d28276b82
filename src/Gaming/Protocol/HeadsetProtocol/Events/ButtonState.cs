/*
 * Holds a decoded button report, the button and its equalizer state, with a readable form for
 * logging.
 */
using System.Diagnostics.CodeAnalysis;

namespace Gaming.Protocol.HeadsetProtocol.Events
{
    public class ButtonState
    {
        public ButtonType Button { get; set; }

        public EqState EqState { get; set; }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Button: {Button} - Eq state: {EqState}";
        }
    }
}
