/*
 * Maps a key ID to the KeyAction assigned in each macro mode; SetKeyActions takes a list of these.
 */
namespace SOLRATRA.FX.Core.Macro
{
    using System.Collections.Generic;

    public sealed class ActionPerKey
    {
        public int KeyID { get; set; }
        public IList<ActionPerMode> ActionPerMode { get; set; }
    }

    public sealed class ActionPerMode
    {
        public int ModeID { get; set; }
        public KeyAction Macro { get; set; }
    }
}
