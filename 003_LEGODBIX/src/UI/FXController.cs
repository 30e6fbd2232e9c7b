/*
 * Plays the end-of-build celebration using a confetti and a sparkles particle system, rendered by
 * a Camera on the same object. That camera is switched on only while an effect runs. SetType sets
 * the particle objects and sparkles settings for each confetti size. ShowConfetti is a coroutine
 * that enables the camera and the chosen effect, waits until the confetti should be finished, then
 * calls FinalizeConfetti to turn everything off. SetTarget and ResetTarget move the confetti
 * cannon, and Cleanup stops the particles without touching the camera.
 */
using System.Collections;
using LEGO.ModelSDK;
using UnityEngine;

namespace LEGO.DBIX.UI
{
    public class FXController : MonoBehaviour
    {
        #region Variables

        [SerializeField] private Transform confettiCannon = null;
        [SerializeField] private ParticleSystem confettiSystem = null;
        [SerializeField] private ParticleSystem sparklesSystem = null;
        /// <summary>
        /// Requires a Camera on this object, and its enabled state tracks whether an effect is
        /// showing.
        /// </summary>
        private Camera _overlayCamera = null;

        #endregion

        #region Functions

        public void Awake()
        {
            // Both effects start inactive, so nothing plays until SetType activates them.
            confettiSystem.gameObject.SetActive(false);
            sparklesSystem.gameObject.SetActive(false);

            _overlayCamera = GetComponent<Camera>();
            _overlayCamera.enabled = false;
        }

        public void ResetTarget()
        {
            Vector3 targetPosition = Vector3.zero;
            // Only the local x and y are reset to the parent origin, and the cannon's depth is
            // kept.
            targetPosition.z = confettiCannon.localPosition.z;
            confettiCannon.localPosition = targetPosition;
        }

        public void SetTarget(Vector3 targetScreenPosition)
        {
            // ScreenToWorldPoint treats the input z as distance from the camera. The resulting z
            // is then replaced so the cannon stays in its own plane.
            Vector3 targetPosition = _overlayCamera.ScreenToWorldPoint(targetScreenPosition);
            targetPosition.z = confettiCannon.position.z;
            confettiCannon.position = targetPosition;
        }

        public IEnumerator ShowConfetti(ConfettiType confettiType)
        {
            _overlayCamera.enabled = true;
            SetType(confettiType);

            // The wait is taken from the confetti system's constants for every type, including
            // Small and Medium where only sparkles run. For example, a delay of 0.5 plus a
            // duration of 2 plus a lifetime of 3 gives a wait of 5.5 seconds.
            float duration = confettiSystem.main.startDelay.constant
                             + confettiSystem.main.duration + confettiSystem.main.startLifetime.constant;

            yield return Utils.WaitCO(duration);
            // Runs after the wait unless the coroutine is stopped first, in which case the camera
            // stays on until FinalizeConfetti is called.
            FinalizeConfetti();
        }

        public void FinalizeConfetti()
        {
            SetType(ConfettiType.None);
            _overlayCamera.enabled = false;
        }

        public void Cleanup()
        {
            // Unlike FinalizeConfetti, this leaves the overlay camera enabled or disabled as it
            // was.
            SetType(ConfettiType.None);
        }

        private void SetType(ConfettiType confettiType)
        {
            switch (confettiType)
            {
                case ConfettiType.Small:
                    confettiSystem.gameObject.SetActive(false);
                    sparklesSystem.gameObject.SetActive(false);

                    ParticleSystem.EmissionModule emissionModule0 = sparklesSystem.emission;
                    emissionModule0.rateOverTime = 5f;

                    ParticleSystem.MainModule mainModule0 = sparklesSystem.main;
                    mainModule0.duration = 0.5f;

                    confettiSystem.gameObject.SetActive(false);
                    sparklesSystem.gameObject.SetActive(true);
                    return;

                case ConfettiType.Medium:
                    confettiSystem.gameObject.SetActive(false);
                    sparklesSystem.gameObject.SetActive(false);

                    ParticleSystem.EmissionModule emissionModule1 = sparklesSystem.emission;
                    emissionModule1.rateOverTime = 30f;

                    ParticleSystem.MainModule mainModule1 = sparklesSystem.main;
                    mainModule1.duration = 2f;

                    confettiSystem.gameObject.SetActive(false);
                    sparklesSystem.gameObject.SetActive(true);
                    return;

                case ConfettiType.Large:
                    confettiSystem.gameObject.SetActive(false);
                    sparklesSystem.gameObject.SetActive(false);

                    ParticleSystem.EmissionModule emissionModule2 = sparklesSystem.emission;
                    emissionModule2.rateOverTime = 5f;

                    ParticleSystem.MainModule mainModule2 = sparklesSystem.main;
                    mainModule2.duration = 0.5f;

                    confettiSystem.gameObject.SetActive(true);
                    sparklesSystem.gameObject.SetActive(true);
                    return;

                case ConfettiType.None:
                    confettiSystem.gameObject.SetActive(false);
                    sparklesSystem.gameObject.SetActive(false);
                    return;
            }
        }

        #endregion
    }
}
