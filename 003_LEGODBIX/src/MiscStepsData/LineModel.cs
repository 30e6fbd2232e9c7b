/*
 * Serializable description of one drawn line: content info, a color that defaults to green, its
 * points, a style and size, and a depth flag; ToString returns JsonUtility JSON.
 */
using System;
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;
using Color = UnityEngine.Color;

namespace LEGO.DBIX.MiscStepsData
{
    [Serializable]
    public class LineModel
    {
        public ContentInfoModel info;
        public Color color = Color.green;
        public List<Vector3> points;

        public LineStyle style;
        public float size;

        public bool depthAware;

        public override string ToString()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
