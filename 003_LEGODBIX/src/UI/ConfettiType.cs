using System;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    // Confetti types determine the overall splay of particles
    [Serializable]
    public enum ConfettiType
    {
        /// <summary>
        /// None means no confetti.
        /// </summary>
        None,
        Small,
        Medium,
        Large
    }
}
