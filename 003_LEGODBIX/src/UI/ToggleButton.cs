/*
 * A Button that flips an on/off flag on each click and mirrors it into ButtonOn/ButtonOff triggers
 * on its own Animator and on additionalAnimator. Each flip also vibrates weakly. Once a
 * UserSettings object is attached, each flip writes the flag into it and saves it through
 * PlayerPrefsSerializer. SetUserSetting seeds the flag from saved data or from defaultOn by
 * inverting it first and then pressing once, so the normal click path applies the value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.UI
{
    public class ToggleButton : Button
    {
        [SerializeField]
        public bool defaultOn;
        [SerializeField]
        public Animator additionalAnimator;

        private UserSettings userSetting;

        private readonly int buttonOnID = Animator.StringToHash("ButtonOn");
        private readonly int buttonOffID = Animator.StringToHash("ButtonOff");
        private Animator myAnimator;
        private bool on;

        protected override void Awake()
        {
            myAnimator = GetComponent<Animator>();

            onClick.AddListener(() => { PressButton(); });
        }

        private void PressButton()
        {
            on = !on;
            SwitchImage(on);
            HapticFeedback.VibrateWeak();
        }

        private void SwitchImage(bool on)
        {
            // Lazy, we need this in case the button object with animator hasn't been enabled yet and we call SwitchImage on awake
            if (myAnimator == null)
            {
                myAnimator = GetComponent<Animator>();
            }

            // Triggers are only touched while the object is active and its Animator is present and
            // enabled. Both triggers are reset before one is set, so a pending trigger from an
            // earlier press cannot fire after the new one.
            if (gameObject.activeInHierarchy && myAnimator && myAnimator.enabled)
            {
                myAnimator.StopPlayback();
                myAnimator.ResetTrigger(buttonOnID);
                myAnimator.ResetTrigger(buttonOffID);
                additionalAnimator.ResetTrigger(buttonOnID);
                additionalAnimator.ResetTrigger(buttonOffID);
            }


            if (on)
            {
                if (gameObject.activeInHierarchy && myAnimator && myAnimator.enabled)
                {
                    myAnimator.SetTrigger(buttonOnID);
                    additionalAnimator.SetTrigger(buttonOnID);
                }
            }
            else if (gameObject.activeInHierarchy && myAnimator != null && myAnimator.enabled)
            {
                myAnimator.SetTrigger(buttonOffID);
                additionalAnimator.SetTrigger(buttonOffID);
            }

            // Saving runs on every switch once a settings object is attached, including the switch
            // OnEnable performs.
            if (userSetting != null)
            {
                userSetting.SetFeatureOn(on);
                ModelSDK.PlayerPrefsSerializer.Save(userSetting.featurePath, userSetting);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Replays the current flag on enable, because triggers are skipped above while the
            // object is inactive.
            SwitchImage(on);
        }

        public void SetUserSetting(UserSettings userSetting)
        {
            this.userSetting = userSetting;
            var userSettings = ModelSDK.PlayerPrefsSerializer.Load<UserSettings>(userSetting.featurePath);
            if (userSettings == null)
            {
                // Inverting first makes PressButton land on defaultOn: with defaultOn true, on
                // becomes false and the press flips it back to true and saves it.
                on = !defaultOn;
                PressButton();
            }
            else
            {
                // This reassigns the parameter, so the field keeps the object passed in. The
                // loaded object only supplies the starting flag, which PressButton then writes
                // into the passed one.
                userSetting = userSettings;
                on = !userSetting.IsFeatureOn();
                PressButton();
            }
        }

        public bool IsOn()
        {
            return on;
        }
    }
}
