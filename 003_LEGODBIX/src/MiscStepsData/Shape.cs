using System;

namespace LEGO.DBIX.MiscStepsData
{
    // For use with To Scale Markup. The shape of the visible mask window
    [Serializable]
    public enum Shape
    {
        /// <summary>
        /// Explicit values keep stored data stable if members are reordered; Na means no shape.
        /// </summary>
        Na = 0,
        Circle = 1,
        RoundRectangle = 2,
        Rectangle = 3
    }
}
