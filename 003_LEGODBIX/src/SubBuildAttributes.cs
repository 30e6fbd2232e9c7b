/*
 * Sub-build attribute bit flags that can be combined; None is 0 and three bits are defined.
 */
using System;

namespace LEGO.DBIX
{
    [Flags]
    public enum SubBuildAttributes
    {
        None = 0,
        HasPreview = 1 << 0,
        HasFakeFinalStep = 1 << 1,
        IsModular = 1 << 2
    }
}
