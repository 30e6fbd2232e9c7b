/*
 * Serializable style that pairs a shape with a border color.
 */
using System;
using Vectrosity;
using UnityEngine;
using Color = UnityEngine.Color;

namespace LEGO.DBIX.MiscStepsData
{
    [Serializable]
    public class Style
    {
        public Shape shape;
        public Color borderColor;
    }
}
