/*
 * Fires the Show trigger on the object's Animator when ShowTrashcan is called; Awake caches the
 * Animator first.
 */
using LEGO.ModelSDK;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class ProgressDeleteAnimator : MonoBehaviour
    {
        readonly int ANIM_SHOW = Animator.StringToHash("Show");

        Animator _animator;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public void ShowTrashcan()
        {
            _animator.SetTrigger(ANIM_SHOW);
        }
    }
}
