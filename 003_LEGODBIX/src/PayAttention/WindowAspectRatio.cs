using UnityEngine;

namespace LEGO.DBIX.PayAttention
{
    // Aspect Ratio defined by the heigh of the overlay window. Used to automatically position in the Pay Attention Model.
    public enum WindowAspectRatio
    {
        Ratio1ON1,
        Ratio3ON4,
        Ratio4ON3,
        Ratio9ON16,
        Ratio16ON9
    }
}
