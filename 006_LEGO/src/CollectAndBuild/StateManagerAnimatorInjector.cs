/*
 * At Awake, stores this object's Animator in the animator field of the referenced StateManager.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class StateManagerAnimatorInjector : MonoBehaviour
    {
        public StateManager stateManagerSO;

        void Awake()
        {
            stateManagerSO.animator = GetComponent<Animator>();
        }
    }
}
