/*
 * Focus-area radius, 64 by default, and a list of positions; the controller makes each indicator
 * twice the radius wide.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.DBIX.MiscStepsData
{
    [Serializable]
    public class PayAttentionFocusConfig
    {
        public int focusAreaRadius = 64;
        public List<Vector3> focusArea = new List<Vector3>();
    }
}
