/*
 * Toggle visual states numbered from 1, so 0 matches no named state.
 */
using UnityEngine;

namespace LEGO.DBIX.EditMode
{
    public enum ToggleStateC
    {
        Normal = 1,
        Selected,
        Highlighted,
        Down,
        Disabled
    }
}
