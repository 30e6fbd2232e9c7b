// Stand-in for UnityEngine.StateMachineBehaviour and UnityEngine.Animations.AnimatorControllerPlayable: scripts attached to animator states, written for this project's callers.
namespace UnityEngine
{
    /// <summary>
    /// A script on an animator state. The Animator calls Enter when the state is entered, both overloads of Update on
    /// each later animator update while it stays, and both overloads of Exit when it is left.
    /// </summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, Animations.AnimatorControllerPlayable controller)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, Animations.AnimatorControllerPlayable controller)
        {
        }

        public virtual void OnStateMachineExit(Animator animator, int stateMachinePathHash, Animations.AnimatorControllerPlayable controller)
        {
        }
    }
}

namespace UnityEngine.Animations
{
    /// <summary>The playable of the controller that runs a state; passed to the behaviours' callbacks, carries nothing.</summary>
    public struct AnimatorControllerPlayable
    {
    }
}
