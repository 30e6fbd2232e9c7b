/*
 * Turns a path element into a survey card. InitWithNPS gives it a placeholder path named NPS,
 * fresh progress, the card image and a click handler that plays a sound and passes the card and
 * onComplete to the caller's action. ForceComplete later swaps in the completed card, marks
 * progress done, locks the buttons and starts a delayed fade. NpsFadeFinished then runs the stored
 * completion action once.
 */
namespace LEGO.DBIX.UI
{
    using System;
    using UnityEngine;
    using static Model.Submodel;

    public class NpsElement : PathElement
    {
        protected readonly int ANIM_FADE_NPS = Animator.StringToHash("FadeNps");
        public string NpsUrl => _netPromoterScore.Url;
        /// <summary>
        /// True only after InitWithNPS has received a non-null score; NpsUrl reads the score
        /// directly.
        /// </summary>
        public bool IsNps => _netPromoterScore != null;

        private void Start()
        {}

        private void Update()
        {}

        public override void ToggleImage(bool on)
        {
            if(IsNps)
            {
            }
        }

        public void InitWithNPS(NetPromoterScore netPromoterScore, Texture2D npsCard, Action<NpsElement, Action> buttonAction, GameObject particleCamera, Action onComplete)
        {
            SetColors(franchiseData.GetPathCompleteColor(), franchiseData.GetProgressBarColor());
            SubmodelPath = new Path{PathName = "NPS", CoverURL = "", CoverAsset = null};
            _pathProgress = new PathProgress();
            _netPromoterScore = netPromoterScore;

            SetSprite(CreateSpriteFromTexture(npsCard));

            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                DbixApplication.Instance.AudioManager.PlayGenericClickSound();
                buttonAction?.Invoke(this, onComplete);
            });

            // Progress is refreshed after the new, empty PathProgress is in place.
            UpdateProgress();

            _particleCamera = particleCamera;

            elementName.gameObject.SetActive(false);
            nameShadow.gameObject.SetActive(false);
        }

        public void ForceComplete(Texture2D npsCardComplete, Action onComplete)
        {
            UpdateSprite(CreateSpriteFromTexture(npsCardComplete));

            _pathProgress.completed = true;
            button.interactable = false;
            checkMarkButton.interactable = false;

            _fadeCompleteAction = onComplete;

            StartCoroutine(DelayedFadeComplete());
        }

        protected System.Collections.IEnumerator DelayedFadeComplete()
        {
            // The fade trigger fires after a fixed 2 s, during which the completed card stays
            // visible with its buttons disabled.
            yield return new WaitForSeconds(2f);
            _animator.SetTrigger(ANIM_FADE_NPS);
        }

        /// <summary>
        /// Clears the action after calling it, so a second call does nothing until ForceComplete
        /// stores a new one.
        /// </summary>
        public void NpsFadeFinished()
        {
            _fadeCompleteAction?.Invoke();
            _fadeCompleteAction = null;
        }
    }
}
