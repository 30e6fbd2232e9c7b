/*
 * Holds the rounded-corner material, which stays serialized while hidden from the inspector.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class ImageWithRoundedCornersBase : MonoBehaviour
    {
        #region VARIABLES

        [HideInInspector] 
        public Material material;

        #endregion
    }
}
