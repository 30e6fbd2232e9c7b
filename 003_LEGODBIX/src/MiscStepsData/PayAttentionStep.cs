/*
 * Serializable data for pay-attention steps: each step holds content info, a camera pose and type,
 * prefab ids, widget and window placement, and visibility and focus settings for the main and
 * widget views. Steps nest in paths, paths in submodels, submodels in SKUs, and SKUs in a
 * PayAttentionModel, all as public fields so JsonUtility can read and write them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.DBIX.MiscStepsData
{
    [Serializable]
    public class PayAttentionStep
    {
        [Obsolete("Used to hold the step id. Currently the step id is contained by " +
                  "MiscDataStep. The field was not removed for backward compatibility.")]
        public string            id                           = "";
        public ContentInfoModel  info;
        public Vector3           cameraPosition               = Vector3.zero;
        public Vector3           cameraRotation               = Vector3.zero;
        public int               cameraType;
        public int               buttonPrefabId;
        public int               windowPrefabId;
        public Vector3           widgetPosition               = Vector3.zero;
        public bool              widgetPositionInWorldSpace   = true;
        /// <summary>
        /// In Unity's normalized pivot convention, (0, 1) is the top-left corner.
        /// </summary>
        public Vector2           widgetPivot                  = new Vector2(0, 1);
        public bool              isWindowLinkedToButton       = true;
        public Vector2           windowPosition;
        public Vector2           windowSize;
        public bool              useAspectRatio;
        public PayAttention.WindowAspectRatio aspectRatio;
        public int               focusAreaPrefabId;

        /// <summary>
        /// These initializers give a newly constructed step non-null view and focus configs.
        /// </summary>
        public PayAttentionVisibilityConfig mainView                 = new PayAttentionVisibilityConfig();
        public PayAttentionFocusConfig      mainViewFocusAreas       = new PayAttentionFocusConfig();
        public PayAttentionVisibilityConfig widgetView               = new PayAttentionVisibilityConfig();
        public PayAttentionFocusConfig      widgetViewFocusAreas     = new PayAttentionFocusConfig();

        public override string ToString()
        {
            // Returns the whole step as JSON, covering public fields and nested serializable
            // types.
            return JsonUtility.ToJson(this);
        }
    }

    [Serializable]
    public class PayAttentionPath
    {
        public string                   id;
        public List<PayAttentionStep>   steps;
    }

    [Serializable]
    public class PayAttentionSubmodel
    {
        public string                   id;
        public List<PayAttentionPath>   paths;
    }

    [Serializable]
    public class PayAttentionSku
    {
        public string                      id;
        /// <summary>
        /// Unlike its siblings this field is capitalized, and JSON keys follow field names, so
        /// renaming it changes the serialized key "Submodels".
        /// </summary>
        public List<PayAttentionSubmodel>  Submodels;
    }

    [Serializable]
    public class PayAttentionModel
    {
        public List<PayAttentionSku>       skus;
    }
}
