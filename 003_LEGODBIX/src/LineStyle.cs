using UnityEngine;

namespace LEGO.DBIX
{
    // Available Trace Line styles.
    public enum LineStyle
    {
        /// <summary>
        /// Order matches the list of styles offered.
        /// </summary>
        Solid,
        Dash,
        Dot,
        DashDot,
        DashDotDot,
    }
}
