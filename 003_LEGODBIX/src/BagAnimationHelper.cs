/*
 * Forwards a parameterless call to the application audio manager to play the bag-appear sound.
 */
using UnityEngine;

namespace LEGO.DBIX
{
    public class BagAnimationHelper : MonoBehaviour
    {
        public void PlayBagShakeSound()
        {
            DbixApplication.Instance.AudioManager.PlayBagAppearSound();
        }
    }
}
