/*
 * Pulses the animators of a list of indicator buttons one at a time while the EopManager is
 * fullscreen, and stops when it turns small or the player exits. Hookup happens in two stages:
 * Start registers for MSG_EOP_MANAGER_READY, and only when that message arrives are Activate and
 * Deactivate subscribed to the EopManager's events. The indicator list comes from outside through
 * UpdateIndicatorsList and is read afresh on every step of the pulse loop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.DBIX.AlignmentElements 
{
    public class AlignmentIndicatorsAnimationController : MonoBehaviour, IDbixMessageReceiver
    {
        [SerializeField] private float startAnimationDelay = 2f;
        [SerializeField] private float animationWaitTime = 2f;

        private List<AlignmentElementsButton> _conflictingIndicators = new List<AlignmentElementsButton>();
        private readonly int PULSE_ANIMATION_ID = Animator.StringToHash("Pulse");

        private void Start()
        {
            RegisterForMessages();
            DbixApplication.Instance.ExitPlayerEvent += UnregisterEvents;
        }

        private void OnDestroy()
        {
            RegisterForMessages(false);
        }

        private void RegisterForMessages(bool register = true)
        {
            if (register)
            {
                DbixMessageManager.Instance.Register(this, DbixMessages.MessageType.MSG_EOP_MANAGER_READY);
            }
            else
            {
                DbixMessageManager.Instance.Unregister(this, DbixMessages.MessageType.MSG_EOP_MANAGER_READY);
            }
        }

        /// <summary>
        /// Stores the caller's list itself rather than a copy, so changes the caller makes later
        /// are seen by a running pulse, which reads Count on every step.
        /// </summary>
        public void UpdateIndicatorsList(List<AlignmentElementsButton> conflictingIndicators)
        {
            _conflictingIndicators = conflictingIndicators;
        }

        IEnumerator Pulse()
        {
            // If there are no indicators at the start, the coroutine ends at once, and a list
            // filled later is not pulsed until the next Activate.
            if (_conflictingIndicators.Count == 0)
            {
                yield break;
            }

            yield return new WaitForSeconds(startAnimationDelay);
            // Ends once the list has emptied; an empty round would never yield.
            while (_conflictingIndicators.Count > 0)
            {
                // With three indicators and both times at 2 seconds, pulses fire at 2, 4 and 6
                // seconds, and the next round starts at 8.
                for (int i = 0; i < _conflictingIndicators.Count; i++)
                {
                    _conflictingIndicators[i].Animator.PulseTrigger(PULSE_ANIMATION_ID);
                    yield return new WaitForSeconds(animationWaitTime);
                }
            }
        }

        private void RegisterEvents()
        {
            // Fullscreen starts a pulse and small stops it; each fullscreen event starts its own
            // coroutine, and Deactivate stops them all together.
            DbixApplication.Instance.DbixUI.EopManager.EOPFullscreenEvent += Activate;
            DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent += Deactivate;
        }

        /// <summary>
        /// Leaving the player stops the pulse too, as the markers are hidden with the overview.
        /// </summary>
        private void UnregisterEvents()
        {
            Deactivate();
            DbixApplication.Instance.DbixUI.EopManager.EOPFullscreenEvent -= Activate;
            DbixApplication.Instance.DbixUI.EopManager.EOPSmallEvent -= Deactivate;
        }

        private void Activate()
        {
            StartCoroutine(Pulse());
        }

        private void Deactivate()
        {
            // Stops every coroutine on this component; the only one started here is the pulse
            // loop.
            StopAllCoroutines();
        }

        public void OnMessageReceived(object sender, DbixMessages.MessageType message, params object[] args)
        {
            switch (message)
            {
                case DbixMessages.MessageType.MSG_EOP_MANAGER_READY:
                    {
                        RegisterEvents();
                        break;
                    }
            }
        }

        public object[] OnGetMessageReceivedMany(object sender, DbixMessages.GetMessageType message, params object[] args)
        {
            // This receiver does not answer get-messages.
            return null;
        }

        public object OnGetMessageReceived(object sender, DbixMessages.GetMessageType message, params object[] args)
        {
            return null;
        }
    }
}
