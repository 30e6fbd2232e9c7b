/*
 * Turns off the CanvasScaler on this object on devices that are not tablets, so scaling stays
 * active only on tablets.
 */
using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class CanvasScalerEnabler : MonoBehaviour
    {
        private void Awake()
        {
            if (!Utils.IsTablet())
            {
                GetComponent<CanvasScaler>().enabled = false;
            }
        }
    }
}
