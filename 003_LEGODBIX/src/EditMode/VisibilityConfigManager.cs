/*
 * Edits one step's visibility settings. Two SubbuildVisibilityManager children report a new main
 * and current sub-build visibility; each value is written into the config given to Init, and the
 * whole config is sent on VisibilityChangedEvent. The brick-selection toggle is forwarded as
 * BrickSelectionModeEvent, and the brick button container is shown only while this object is
 * enabled.
 */
using LEGO.ModelSDK.Model;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.DBIX.EditMode
{
    public class VisibilityConfigManager : MonoBehaviour
    {
        public event VisibilityChangedHandler VisibilityChangedEvent;

        public delegate void VisibilityChangedHandler(MiscStepsData.PayAttentionVisibilityConfig config);

        public event BrickSelectionModeHandler BrickSelectionModeEvent;

        public delegate void BrickSelectionModeHandler(bool state);

        [SerializeField] private SubbuildVisibilityManager mainSubbuild;
        [SerializeField] private SubbuildVisibilityManager currentSubbuild;
        [SerializeField] private ToggleC brickSelectionMode;
        [SerializeField] private GameObject brickVisibilityButtonsContainer;

        /// <summary>
        /// The config supplied by Init. Both sub-build callbacks write into it before raising the
        /// event.
        /// </summary>
        private MiscStepsData.PayAttentionVisibilityConfig _config;

        private void OnEnable() => brickVisibilityButtonsContainer.SetActive(true);

        private void OnDisable() => brickVisibilityButtonsContainer.SetActive(false);
        
        private void Start()
        {
            mainSubbuild.SubbuildVisibilityChangedEvent += MainSubbuildVisibilityChangedCallback;
            currentSubbuild.SubbuildVisibilityChangedEvent += CurrentSubbuildVisibilityChangedCallback;
            brickSelectionMode.onValueChanged.AddListener(BrickSelectionModeChangedCallback);
        }

        private void OnDestroy()
        {
            mainSubbuild.SubbuildVisibilityChangedEvent -= MainSubbuildVisibilityChangedCallback;
            currentSubbuild.SubbuildVisibilityChangedEvent -= CurrentSubbuildVisibilityChangedCallback;
            brickSelectionMode.onValueChanged.RemoveAllListeners();
        }
        
        public void Init(MiscStepsData.PayAttentionVisibilityConfig visibilityConfig)
        {
            _config = visibilityConfig;

            // The child managers are set from the stored values so their toggles match the config,
            // and brick selection mode starts off.
            mainSubbuild.Init(_config.mainSubBuildVisibility);
            currentSubbuild.Init(_config.currentSubBuildVisibility);
            brickSelectionMode.ToggleOn(false);
        }

        private void BrickSelectionModeChangedCallback(bool state)
        {
            BrickSelectionModeEvent?.Invoke(state);
        }

        private void CurrentSubbuildVisibilityChangedCallback(SceneBrickVisibility visibility)
        {
            // Only the field for the sub-build that changed is written. The other keeps its value
            // from Init or from an earlier change.
            _config.currentSubBuildVisibility = visibility;
            VisibilityChangedEvent?.Invoke(_config);
        }

        private void MainSubbuildVisibilityChangedCallback(SceneBrickVisibility visibility)
        {
            _config.mainSubBuildVisibility = visibility;
            VisibilityChangedEvent?.Invoke(_config);
        }

        public void ResetSelectionModes()
        {
            // Turns brick selection mode off. Unlike Init, it leaves the sub-build toggles as they
            // are.
            brickSelectionMode.ToggleOn(false);
        }
    }
}
