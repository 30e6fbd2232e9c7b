using UnityEngine;

namespace LEGO.DBIX
{
    namespace UI
    {
        /// <summary>
        /// This class holds all customizable values.
        /// Used with the FranchiseData and the FranchiseTemplate. 
        /// </summary>
        [CreateAssetMenu(menuName = "DBIX/Franchise Asset")]
        public class Franchise : ScriptableObject
        {
            /// <summary>
            /// This name is matched as a case-insensitive substring of the requested franchise
            /// string in FranchiseData.SetFranchise.
            /// </summary>
            public string franchiseName;
            public Color primaryColor;
            public Color secondaryColor;
            public Color pathCompleteColor;
            public Color progressBarColor;            
            /// <summary>
            /// This color is used in Optimize Slider. Can be any color.
            /// </summary>
            public Color eopBackgroundColor;
            /// <summary>
            /// This texture is drawn as a 2D backdrop under the model in the AR/WTC cameras.
            /// </summary>
            public string backgroundTextureName;
            public Color loadingBarEmptyColor;
            public Color loadingBarFullColor;
            public Color loadingBackgroundColor;
            public Color eopOutlineColor;
            public float outOutlineThickness;
            public Color buttonOutlineColor;
            public Color sliderHandleBottomColor;
            public Color sliderHandleTopColor;
            /// <summary>
            /// This texture is tiled along the loading bar.
            /// </summary>
            public string progressBarTextureName;
            /// <summary>
            /// This texture is overlaid the slider handle.
            /// </summary>
            public string sliderHandleTextureName;
            /// <summary>
            /// Multiplies the handle's sizeDelta; 1 leaves the size unchanged.
            /// </summary>
            public float sliderHandleSizeMultiplier = 1.0f;
        }
    }
}
