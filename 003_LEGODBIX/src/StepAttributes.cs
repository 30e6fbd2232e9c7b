/*
 * Step attribute bit flags; All is 0xFFFF, which covers the four defined bits and twelve more.
 */
using System;
using UnityEngine;

namespace LEGO.DBIX
{
    [Flags]
    public enum StepAttributes
    {
        None = 0,
        HasInBricks = 1 << 0,
        HasSubBuilds = 1 << 1,
        HasMultiBuilds = 1 << 2,
        HasBehaviours = 1 << 3,
        All = 0xFFFF,
    }
}
