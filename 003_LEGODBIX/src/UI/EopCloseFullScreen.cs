/*
 * On entering its animator state, tells the application's EOP manager to close the fullscreen EOP,
 * passing true.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopCloseFullScreen : BaseAnimatorState
    {
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            DbixApplication.Instance.DbixUI.EopManager.CloseFullscreenEop(true);
        }
    }
}
