/*
 * Turns OptimizedRendering on each time the welcome screen becomes active.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    public class WelcomeScreenController : MonoBehaviour
    {
        public DataManager dataManager;
        public StateManager stateManager;

        public void OnEnable()
        {
            OptimizedRendering.Instance.Enabled = true;
        }
    }
}
