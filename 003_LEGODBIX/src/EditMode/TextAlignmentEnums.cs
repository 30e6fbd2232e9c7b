/*
 * Serializable text alignment options, horizontal and vertical, with three values each.
 */
using System;

namespace LEGO.DBIX.EditMode
{
    [Serializable]
    internal enum HorizontalAlignment
    {
        Left, Center, Right
    }

    [Serializable]
    internal enum VerticalAlignment
    {
        Top, Middle, Bottom
    }
}
