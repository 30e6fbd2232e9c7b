using UnityEngine;

namespace LEGO.DBIX
{
    // Available button colors for the arrow button.
    public enum ArrowColor
    {
        /// <summary>
        /// Default leaves the button's own colour.
        /// </summary>
        Default,
        Red,
        Green,
        LightGreen,
        Yellow,
        Blue,
        White
    }
}
