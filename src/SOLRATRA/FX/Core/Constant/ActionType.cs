/*
 * Flag values for key action kinds; each is a distinct bit, so they combine.
 */
namespace SOLRATRA.FX.Core.Constant
{
    using System;

    [Flags]
    public enum ActionType
    {
        Keystroke = 0x1,
        Macro     = 0x2,
        Shorcut   = 0x4,
        TextBlock = 0x8,
        Custom    = 0x10
    }
}
