/*
 * Plain holder pairing a ScrollItem with its list index and a distance; the constructor takes
 * index before distance.
 */
using UnityEngine;
using TMPro;
using LEGO.DBIX;

namespace LEGO.CollectAndBuild
{
    public class TargetVO
    {
        public ScrollItem target;
        public float distance;
        public int index;

        public TargetVO(ScrollItem target, int index, float dist)
        {
            this.target = target;
            this.distance = dist;
            this.index = index;
        }
    }
}
