/*
 * Tracks whether the EOP lock and unlock states should leave input alone. Disabled becomes true
 * when a rotate or pinch gesture starts on the step panel, and false when any touch ends or the
 * player exits. EopLockUnlockInputState reads it from the same GameObject.
 */
using System.Collections;
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class EopLockUnlockEventsHelper : MonoBehaviour
    {
        public bool Disabled { get; private set; }
        
        private void Awake()
        {
            // Subscription is deferred to a coroutine because the step panel may not exist yet
            // when this component wakes.
            StartCoroutine(RegisterStepPanelEvents());
        }

        private void OnDestroy()
        {
            UnregisterEvents();
        }

        private IEnumerator RegisterStepPanelEvents()
        {
            // Polls once per frame until StepPanelUI is available, then subscribes all four
            // handlers together.
            while (!DbixApplication.Instance.DbixUI.StepPanelUI)
            {
                yield return null;
            }

            DbixApplication.Instance.ExitPlayerEvent += ExitPlayerCallback;
            DbixApplication.Instance.DbixUI.StepPanelUI.RotateGestureStartedEvent += DisableInputLock;
            DbixApplication.Instance.DbixUI.StepPanelUI.PinchGestureStartedEvent += DisableInputLock;
            DbixApplication.Instance.DbixUI.StepPanelUI.AnyTouchEndedEvent += EnableInputLock;
        }

        private void UnregisterEvents()
        {
            DbixApplication.Instance.ExitPlayerEvent -= ExitPlayerCallback;
            
            // Panel handlers are removed only when both DbixUI and StepPanelUI still exist.
            if (DbixApplication.Instance.DbixUI && DbixApplication.Instance.DbixUI.StepPanelUI)
            {
                DbixApplication.Instance.DbixUI.StepPanelUI.RotateGestureStartedEvent -= DisableInputLock;
                DbixApplication.Instance.DbixUI.StepPanelUI.AnyTouchEndedEvent -= EnableInputLock;
                DbixApplication.Instance.DbixUI.StepPanelUI.PinchGestureStartedEvent -= DisableInputLock;
            }
        }
        
        private void EnableInputLock()
        {
            Disabled = false;
        }

        private void EnableInputLock(StepTransition steptransition)
        {
            EnableInputLock();
        }

        private void DisableInputLock()
        {
            Disabled = true;
        }

        private void ExitPlayerCallback()
        {
            Disabled = false;
        }
    }
}
