using UnityEngine;
namespace LEGO.CollectAndBuild
{
	/// <summary>
	/// Animator state behaviour that switches the screen when its state is entered.
	/// </summary>
	public class ScreenStateSMB : StateMachineBehaviour
	{
		public StateManager.State state;

		// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
		override public void OnStateEnter(Animator animator, AnimatorStateInfo animatorStateInfo, int layerIndex)
		{
			// The entered state's hash is saved as PreviousState and passed to the state manager
			// before the screen changes.
			animator.SetInteger("PreviousState", animatorStateInfo.fullPathHash);
			ScreenManager.instance.stateManager.SetCurentState(animatorStateInfo.fullPathHash);
			ScreenManager.instance.ChangeTo(state);
		}
	}
}
