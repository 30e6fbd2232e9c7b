/*
 * Raises BecameInvisibleEvent after each finished player step if Unity last reported this object's
 * renderer as seen by no camera. It hooks the player's PostStepEvent in Awake and unhooks it in
 * OnDestroy. The check waits one frame so that other post-step handlers can update brick
 * visibility first.
 */
using System.Collections;
using UnityEngine;

namespace LEGO.DBIX
{
    public class CameraVisibility : MonoBehaviour
    {
        public delegate void BecameInvisibleHandler();


        /// <summary>
        /// Starts true, so the event cannot fire until Unity has reported the object invisible.
        /// </summary>
        private bool _visible = true;


        public event BecameInvisibleHandler BecameInvisibleEvent;


        private void Awake()
        {
            DbixApplication.Instance.Player.PostStepEvent += PostStepCallback;
        }

        private void OnDestroy()
        {
            DbixApplication.Instance.Player.PostStepEvent -= PostStepCallback;
        }


        private void PostStepCallback(StepTransition stepTransition)
        {
            // Coroutines cannot start on an inactive object, so inactive objects skip the check.
            if (gameObject.activeInHierarchy)
                StartCoroutine(InvokeBecomeInvisibleEventDelayed());
        }

        private IEnumerator InvokeBecomeInvisibleEventDelayed()
        {
            // Giving time to other classes, like the RenderGhostableBricks, to compute
            // the visibility of the bricks in their own callbacks
            yield return null;
            if (_visible == false)
                BecameInvisibleEvent?.Invoke();
        }

        private void OnBecameInvisible() { _visible = false; }

        private void OnBecameVisible() { _visible = true; }
    }
}
