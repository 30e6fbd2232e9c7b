/*
 * Keeps a list of franchise presets and one selected preset, and hands out that preset's colors,
 * texture names and sizes through getters. SetFranchise picks the first preset whose name appears,
 * ignoring case, inside the given string, then raises FranchiseChangedEvent. Every getter reads
 * through CurrentFranchise, which falls back to selecting with "default" while nothing is
 * selected. The selection is stored on the asset, so all components that reference this asset
 * share it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


namespace LEGO.DBIX
{
    namespace UI
    {
        /// <summary>
        /// This class holds the data for the supported franchises that can be customized.
        /// Used with the FranchiseTemplate directly.
        /// The class will be used as the selector 
        /// </summary>
        [CreateAssetMenu(menuName = "DBIX/Franchise Data Asset")]
        public class FranchiseData : ScriptableObject
        {
            /// <summary>
            /// Lazy selection: each read while nothing is selected runs SetFranchise("default"),
            /// which also raises FranchiseChangedEvent. If no preset name is contained in
            /// "default", the result stays null and the getters have no preset to read.
            /// </summary>
            private Franchise CurrentFranchise
            {
                get
                {
                    if (_currentFranchise == null)
                    {
                        SetFranchise("default");
                    }

                    return _currentFranchise;
                }
                set => _currentFranchise = value;
            }
            [SerializeField] private List<Franchise> franchises;
            private Franchise _currentFranchise;
            public event FranchiseChangedHandler FranchiseChangedEvent;
            public delegate void FranchiseChangedHandler();

            public void SetFranchise(string franchise)
            {
                // Cleared first, so a name that matches nothing leaves no selection instead of
                // keeping the previous preset.
                _currentFranchise = null;
                for (var index = 0; index < franchises.Count; index++)
                {
                    // Substring test, lowercased on both sides. For example, "CityDeluxe" selects
                    // a preset named "city". When several names fit, list order decides, and a
                    // null argument throws here.
                    if (!franchise.ToLowerInvariant().Contains(franchises[index].franchiseName.ToLowerInvariant()))
                        continue;

                    _currentFranchise = franchises[index];
                    break;
                }

                // Raised whether or not a preset matched.
                FranchiseChangedEvent?.Invoke();
            }

            public string GetFranchiseName()
            {
                return CurrentFranchise.franchiseName;
            }

            public string GetBackgroundTextureName()
            {
                return CurrentFranchise.backgroundTextureName;
            }

            public Color GetPrimaryColor()
            {
                return CurrentFranchise.primaryColor;
            }

            public Color GetProgressBarColor()
            {
                return CurrentFranchise.progressBarColor;
            }

            public Color GetSecondaryColor()
            {
                return CurrentFranchise.secondaryColor;
            }

            public Color GetPathCompleteColor()
            {
                return CurrentFranchise.pathCompleteColor;
            }

            public Color GetEopBackgroundColor()
            {
                return CurrentFranchise.eopBackgroundColor;
            }

            public Color GetLoadingBarEmptyColor()
            {
                return CurrentFranchise.loadingBarEmptyColor;
            }

            public Color GetLoadingBarFullColor()
            {
                return CurrentFranchise.loadingBarFullColor;
            }

            public Color GetLoadingBackgroundColor()
            {
                return CurrentFranchise.loadingBackgroundColor;
            }

            public Color GetEopOutlineColor()
            {
                return CurrentFranchise.eopOutlineColor;
            }

            /// <summary>
            /// Reads the preset's outOutlineThickness field.
            /// </summary>
            public float GetEopOutlineThickness()
            {
                return CurrentFranchise.outOutlineThickness;
            }

            public Color GetSlideHandleBottomColor()
            {
                return CurrentFranchise.sliderHandleBottomColor;
            }

            public Color GetButtonOutlineColor()
            {
                return CurrentFranchise.buttonOutlineColor;
            }

            public Color GetSliderHandleTopColor()
            {
                return CurrentFranchise.sliderHandleTopColor;
            }

            public string GetProgressBarTextureName()
            {
                return CurrentFranchise.progressBarTextureName;
            }

            public string GetSliderHandleTextureName()
            {
                return CurrentFranchise.sliderHandleTextureName;
            }

            /// <summary>
            /// The preset's default of 1 leaves the handle size unchanged.
            /// </summary>
            public float GetSliderHandleSizeMultiplier()
            {
                return CurrentFranchise.sliderHandleSizeMultiplier;
            }
        }
    }
}
