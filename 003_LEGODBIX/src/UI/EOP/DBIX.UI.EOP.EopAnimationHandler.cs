/*
 * Forwards animation start and stop to the EopManager: start calls SetDirty(true) on its
 * EopRenderingCamera, and stop calls its StartClearDirtyCoroutine.
 */
using UnityEngine;

namespace LEGO.DBIX.UI.EOP
{
    public class EopAnimationHandler : MonoBehaviour
    {
        public void StartAnimation()
        {
            DbixApplication.Instance.DbixUI.EopManager.GetComponent<EopRenderingCamera>().SetDirty(true);
        }

        public void StopAnimation()
        {
            DbixApplication.Instance.DbixUI.EopManager.StartClearDirtyCoroutine();
        }
    }
}
