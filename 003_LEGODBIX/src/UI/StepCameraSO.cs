/*
 * Asset holding a single Camera reference, created from the Step Camera menu entry.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    [CreateAssetMenu(menuName = "DATA/Step Camera")]
    public class StepCameraSO : ScriptableObject
    {
        [SerializeField] public Camera stepCamera;

    }
}
