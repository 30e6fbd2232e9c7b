/*
 * Scales its object once at Awake by the first rule whose conditions all match the current screen.
 * Rules are checked in array order. Each rule holds conditions on resolution, aspect ratio or
 * physical diagonal, compared by EQUAL, GREATER or SMALLER against a Vector2, plus a factor
 * multiplied into localScale. If no rule matches, the scale is left unchanged.
 */
using System;
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class UIScaler : MonoBehaviour
    {
        [Serializable]
        public class ScalerConditionsCompounded
        {
            public ScalerConditions[] compondedConditions;
            public float scale;
        }

        [Serializable]
        public class ScalerConditions
        {
            /// <summary>
            /// Aspect ratio and physical size compare only value.x, while resolution compares x
            /// against width and y against height.
            /// </summary>
            public Type type;
            public Predicate predicate;
            public Vector2 value;
        }


        public enum Predicate
        {
            EQUAL, GREATER, SMALLER
        }

        public enum Type
        {
            RESOLUTION, 
            ASPECT_RATIO, 
            PHYSICAL_SIZE
        }
        
        [SerializeField]
        private ScalerConditionsCompounded[] scalerConditionsCompounded;

        /// <summary>
        /// Every condition must hold: a passing condition continues the loop, and any other falls
        /// through to return false. An empty array returns true, so a rule with no conditions
        /// always applies.
        /// </summary>
        private bool CheckConditions(ScalerConditions[] conditions)
        {
            for (int i = 0; i < conditions.Length; ++i)
            {
                if (conditions[i].type == Type.ASPECT_RATIO)
                {
                    // Width over height. For example, 1920x1080 gives about 1.778, which passes
                    // GREATER against 1.5.
                    float currentAspectRatio = (float)Screen.width / (float)Screen.height;
                    if((conditions[i].predicate == Predicate.EQUAL && currentAspectRatio == conditions[i].value.x) ||
                        conditions[i].predicate == Predicate.GREATER && currentAspectRatio > conditions[i].value.x ||
                        conditions[i].predicate == Predicate.SMALLER && currentAspectRatio < conditions[i].value.x)
                    {
                        continue;
                    }
                }

                if (conditions[i].type == Type.RESOLUTION)
                {
                    // Both dimensions must pass: 1920x1080 is GREATER than (1280, 720) but not
                    // GREATER than (1280, 1200).
                    if ((conditions[i].predicate == Predicate.EQUAL && 
                        Screen.width == conditions[i].value.x && Screen.height == conditions[i].value.y) ||
                        conditions[i].predicate == Predicate.GREATER && 
                            Screen.width > conditions[i].value.x && Screen.height > conditions[i].value.y ||
                        conditions[i].predicate == Predicate.SMALLER && 
                            Screen.width < conditions[i].value.x && Screen.height < conditions[i].value.y)
                    {
                        continue;
                    }
                }

                if (conditions[i].type == Type.PHYSICAL_SIZE)
                {
                    // The diagonal comes from ModelSDK.Utils and is compared only with value.x.
                    float screenSize = ModelSDK.Utils.GetPhysicalScreenDiagonalSize();
                    if ((conditions[i].predicate == Predicate.EQUAL && screenSize == conditions[i].value.x) ||
                        conditions[i].predicate == Predicate.GREATER && screenSize > conditions[i].value.x ||
                        conditions[i].predicate == Predicate.SMALLER && screenSize < conditions[i].value.x)
                    {
                        continue;
                    }
                }

                // Reached when a condition fails its comparison.
                return false;
            }
            return true;
        }

        #region Unity Methods
        private void Awake()
        {
            // The first matching rule wins, and later rules are not checked even if they would
            // also match.
            for (int i = 0; i < scalerConditionsCompounded.Length; ++i)
            {
                if (CheckConditions(scalerConditionsCompounded[i].compondedConditions))
                {
                    // Multiplies rather than sets, so a scale of 0.8 on a localScale of (1, 1, 1)
                    // gives (0.8, 0.8, 0.8).
                    transform.localScale = transform.localScale * scalerConditionsCompounded[i].scale;
                    break;
                }
            }
        }
      
        #endregion
    }
}
