/*
 * A base class for animator state behaviours that stores the short-name hash of the last exited
 * state. It resets that hash to 0 when the behaviour is enabled or a state machine is exited, so
 * subclasses can read _lastStateHash to see which state came before.
 */
using UnityEngine;

namespace LEGO.DBIX.UI
{
	public class BaseAnimatorState : StateMachineBehaviour
	{
		/// <summary>
		/// Because the field is static, one value is shared by every instance, subclass and
		/// animator, not kept per animator.
		/// </summary>
		protected static int _lastStateHash;

		private void OnEnable()
		{
			_lastStateHash = 0;
		}

		/// <summary>
		/// Both OnStateExit overloads store the hash, so either callback path records it.
		/// </summary>
		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Animations.AnimatorControllerPlayable controller)
		{
			base.OnStateExit(animator, stateInfo, layerIndex, controller);

			_lastStateHash = stateInfo.shortNameHash;
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			base.OnStateExit(animator, stateInfo, layerIndex);

			_lastStateHash = stateInfo.shortNameHash;
		}

		public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
		{
			base.OnStateMachineExit(animator, stateMachinePathHash);

			_lastStateHash = 0;
		}

		public override void OnStateMachineExit(Animator animator,int stateMachinePathHash, UnityEngine.Animations.AnimatorControllerPlayable controller)
		{
			base.OnStateMachineExit(animator, stateMachinePathHash, controller);

			_lastStateHash = 0;
		}
	}
}
