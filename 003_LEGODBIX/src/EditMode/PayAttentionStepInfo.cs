/*
 * Serializable step info that adds a PayAttentionState to FeatureStepInfo.
 */
using LEGO.DBIX;
using UnityEngine;

namespace LEGO.DBIX.EditMode
{
    [System.Serializable]
    internal class PayAttentionStepInfo : FeatureStepInfo
    {
        public PayAttentionState state;
    }
}
