/*
 * Bit flags for requesting brick kinds, combinable; All sets all three bits, value 7.
 */
using System;
using UnityEngine;

namespace LEGO.DBIX
{
    [Flags]
    public enum BrickTypeRequest
    {
        InBrick = 1 << 0,
        SubBuild = 1 << 1,
        MultiBuild = 1 << 2,
        All = InBrick | SubBuild | MultiBuild
    }
}
