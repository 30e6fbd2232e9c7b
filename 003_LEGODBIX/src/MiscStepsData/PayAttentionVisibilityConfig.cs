/*
 * Serializable visibility settings for a pay-attention view. Each per-brick entry pairs a brick id
 * with a scene visibility, and two further fields give the visibility of the main and the current
 * sub-build. The brick list starts empty.
 */
using System;
using System.Collections.Generic;
using LEGO.DBIX.MiscStepsData;
using LEGO.ModelSDK.Model;
using UnityEngine;

namespace LEGO.DBIX.MiscStepsData
{
    [Serializable]
    public class BrickVisibility
    {
        public string id;
        public SceneBrickVisibility visibility;
    }

    [Serializable]
    public class PayAttentionVisibilityConfig
    {
        public List<BrickVisibility> bricks = new List<BrickVisibility>();
        public SceneBrickVisibility mainSubBuildVisibility;
        public SceneBrickVisibility currentSubBuildVisibility;
    }
}
