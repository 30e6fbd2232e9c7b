/*
 * Sets the base screenshot behaviour's texture name and a fixed (-30, -30, 0) angle for
 * loose-brick images.
 */
using LEGO.DBIX;
using LEGO.ModelSDK;
using UnityEngine;

namespace LEGO.DBIX
{
    public class LooseBrickScreenshotBehaviour : BrickBasedScreenshotBehaviour
    {
        
        public override string TextureName { get; protected set; } = "LooseBrickRT";
        public override Vector3 Angle { get; protected set; } = new Vector3(-30, -30, 0);

        
    }
}
