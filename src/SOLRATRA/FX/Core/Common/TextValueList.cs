/*
 * Holds labelled integer pairs; the caller's list is kept by reference, so later edits to it show
 * through.
 */
namespace SOLRATRA.FX.Core.Common
{
    using System.Collections.Generic;

    public sealed class TextValueList
    {
        public TextValueList(IList<KeyValuePair<string, int>> values)
        {
            this.Values = values;
        }

        public IList<KeyValuePair<string, int>> Values { get; }
    }
}
