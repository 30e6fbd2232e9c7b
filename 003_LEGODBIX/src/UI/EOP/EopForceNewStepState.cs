/*
 * An animator state behaviour that sets the ForceNewStep trigger on its animator every time its
 * state is entered.
 */
using UnityEngine;

namespace LEGO.DBIX.UI.EOP
{
	public class EopForceNewStepState : BaseAnimatorState
	{
		/// <summary>
		/// The hash is computed once per instance, so entering the state does not hash the string
		/// again.
		/// </summary>
		private readonly int _forceNewStepId = Animator.StringToHash("ForceNewStep");

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			animator.SetTrigger(_forceNewStepId);
		}
	}
}
