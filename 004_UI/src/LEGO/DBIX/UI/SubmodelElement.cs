/*
 * Shows one submodel as a list element with its cover image, completion state and click action.
 * Init must run first: it stores the submodel and its progress record, loads the cover and wires
 * the button. Completed, OnEnable and CheckTriggerConfetti all read the progress record. The
 * record's playedCompletedAnimation flag decides which animation plays. CheckTriggerConfetti fires
 * the one-time completion animation and sets the flag, and later OnEnable calls show the settled
 * completed state.
 */
using System;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace LEGO.DBIX.UI
{
    public class SubmodelElement : BaseElement
    {
        private SubmodelProgress _submodelProgress;
        private Model.Submodel _submodel;

        public override bool Completed
        {
            get { return _submodelProgress.IsSubmodelCompleted(); }
        }

        private void OnEnable()
        {
            if (_submodelProgress.IsSubmodelCompleted() && _submodelProgress.playedCompletedAnimation)
            {
                _animator.SetTrigger(ANIM_COMPLETE);
            }
        }

        public void ToggleImage(bool on)
        {
            if (on)
            {
                // Load already compressed image data
                string texturePath =
                    TextureDiskCache.Instance.BuildTexturePath(_submodel.CoverURL.ToValidFileName());
                byte[] textureByteData = TextureDiskCache.Instance.LoadTexture(texturePath);
                Texture2D texture;
                // Missing cached bytes fall back to a shared error texture, which is not stored on
                // CoverAsset, so turning the image off never unloads it.
                if (textureByteData == null)
                {
                    texture = AssetCache.GetAddResource<Texture2D>("image_load_error");
                }
                else
                {
                    // The 2x2 size is only a start value, since LoadImage resizes the texture to
                    // the decoded image.
                    texture = new Texture2D(2, 2, TextureFormat.RGBA32, false, false);
                    texture.LoadImage(textureByteData);
                    texture.Compress(true);
                    texture.Apply();
                    _submodel.CoverAsset.Texture = texture;
                }

                SetSprite(CreateSpriteFromTexture(texture), false);
            }
            else
            {
                // Only a texture loaded from the cache is stored on CoverAsset, so the unload runs
                // only if one was loaded.
                if (_submodel.CoverAsset.Texture != null)
                {
                    _submodel.CoverAsset.UnloadResources();
                }
            }
        }

        public void Init(Model.Submodel submodel, SubmodelProgress submodelProgress, RectTransform parentRect,
            Action<Model.Submodel, int, bool> buttonAction, GameObject particleCamera)
        {
            SetColors(franchiseData.GetPathCompleteColor(), franchiseData.GetProgressBarColor());
            _submodel = submodel;
            _submodelProgress = submodelProgress;
            ToggleImage(true);

            // Clearing listeners first stops repeated Init calls from stacking handlers on the
            // same button.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                // indexInList is read when the button is clicked, not when Init runs.
                buttonAction(submodel, indexInList, DbixApplication.Instance.ContinueWhereLeftOff());
                DbixApplication.Instance.AudioManager.PlayGenericClickSound(false);
                DbixApplication.Instance.BiProgressTracker.LastEnteredSubmodel(submodel.Name);
            });

            _particleCamera = particleCamera;

            elementName.gameObject.SetActive(false);
            nameShadow.gameObject.SetActive(false);
        }

        public override bool CheckTriggerConfetti()
        {
            // If the base check fails, no completion handling happens and false is returned.
            if (!base.CheckTriggerConfetti())
            {
                return false;
            }

            // Setting the flag and saving progress make this block run once per completed
            // submodel, and later enables take the OnEnable path instead.
            if (_submodelProgress.IsSubmodelCompleted() && !_submodelProgress.playedCompletedAnimation)
            {
                _submodelProgress.playedCompletedAnimation = true;
                DbixApplication.Instance.BiProgressTracker.SaveSkuProgress("");
                _animator.SetTrigger(ANIM_JUST_COMPLETED);
                DbixApplication.Instance.AudioManager.PlayOnModelCompleteSound(true);
            }

            return true;
        }
    }
}
