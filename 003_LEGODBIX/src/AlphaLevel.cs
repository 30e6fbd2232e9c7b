using UnityEngine;

namespace LEGO.DBIX
{
    // Alpha override for the model
    public enum AlphaLevel
    {
        /// <summary>
        /// Each level sets how visible the model is.
        /// </summary>
        Zero, // Hidden
        Ghost, // Ghost Overlay for reference
        One // Default - first build step video where each brick fulidly drops in
    }
}
