/*
 * Forwards PreloadingDone to the assigned LoadingScreen so callers holding this panel can signal
 * it.
 */
using UnityEngine;

namespace LEGO.DBIX
{
    public class LoadingScreenPanel : MonoBehaviour 
    {
        [SerializeField] private UI.LoadingScreen loadingScreen;

        public void PreloadingDone() 
        {
            loadingScreen.PreloadingDone();
        }
    }
}
