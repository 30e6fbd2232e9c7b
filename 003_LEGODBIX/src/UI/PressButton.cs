/*
 * A Button that shows presses with its Animator's Press trigger, while DoStateTransition does
 * nothing so Selectable's built-in transitions never play. Awake calls SetupClickListener, which
 * subclasses override to change when the trigger fires.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class PressButton : Button
    {
        [SerializeField] private Image highlightImage;
        protected Animator _buttonAnimator;
        
        protected readonly int ANIM_PRESS = Animator.StringToHash( "Press" );

        protected override void Awake()
        {
            _buttonAnimator = GetComponent<Animator>();
            SetupClickListener();
        }

        protected  virtual void SetupClickListener()
        {
            onClick.AddListener(()=> { _buttonAnimator.SetTrigger(ANIM_PRESS); });
        }

        protected override void DoStateTransition( SelectionState state, bool instant )
        {
            //We don't want the default fade anim
        }
    }
}
