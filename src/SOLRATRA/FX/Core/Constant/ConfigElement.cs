/*
 * Names the configuration element passed with ConfigurationChanged; values start at zero
 * implicitly.
 */
namespace SOLRATRA.FX.Core.Constant
{
    public enum ConfigElement : int
    {
        GroupingMode,
        UIAssets
    }
}
