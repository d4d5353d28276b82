/*
 * Macro contract: read macro capabilities and keys, then apply a list of per-key, per-mode actions
 * with an isTemporal flag; IMacroManager2 also lists custom actions.
 */
namespace SOLRATRA.FX.Core.Macro
{
    using SOLRATRA.FX.Core.Constant;
    using System.Collections.Generic;

    public interface IMacroManager
    {
        Result GetMacroCapabilites(out MacroCapabilities macroCapabilites);

        Result GetKeys(out IList<Key> keys);

        Result SetKeyActions(IList<ActionPerKey> actionsPerKey, bool isTemporal);
    }

    public interface IMacroManager2 : IMacroManager
    {
        IList<CustomAction> GetCustomActions();
    }
}
