/*
 * Runs the search bar. It shows or hides the surrounding UI as the bar is activated or
 * deactivated, runs a search on each edit of the input field, and opens product details when a
 * result is selected. Activate sets searchBarActive, which makes Update match the result
 * background and bar sprite to whether any results are shown. Update also raises the rendering
 * profile while the list scrolls fast. Clear empties the field and normally refocuses it, unless
 * clearNoInput was set just before; that skips the refocus once.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LEGO.CollectAndBuild
{
    public class SearchSystem : MonoBehaviour
    {
        public ResultProvider resultProvider;
        public ResultDisplayer resultDisplayer;
        public ResultEmphasizer emphasizer;
        public TMP_InputField searchField;
        public DataManager dataManager;
        public StateManager stateManager;

        public Button clearButton;
        public GameObject darkener;
        public GameObject legoLogoAbove;
        public Overlay overlay;
        public Image resultHolderImage;
        public Sprite searchBarTopHalf;

        public TextMeshProUGUI placeHolder;

        public ImageStateSwitcher searchbarStateSwitcher;

        public ImageStateSwitcher magnifierbarStateSwitcher;

        public GameObject noResultsPrefab;

        public ScrollRect searchResultsScrollRect;

        public int minSearchTermLength = 3;
        public int maxResults = 20;

        private bool searchBarActive = false;
        private bool inputWasEnabled = false;
        private bool clearNoInput = false;

        void Awake()
        {
            // The provider's token filter uses the same minimum as the input check below.
            resultProvider.SetMinSearchTermLength(minSearchTermLength);
            resultDisplayer.OnSelect += ResultDisplayerOnOnSelect;
            
            // On iPhone, focusing the field no longer selects its existing text.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
                searchField.onFocusSelectAll = false;
        }

        void ResultDisplayerOnOnSelect(string id, RDS.ProductHeader productHeader)
        {
            // Set before Clear so the field is emptied without regaining focus while the details
            // view opens.
            clearNoInput = true;
            Clear();
            dataManager.SetCurrentProductDetail(id, DataManager.ProductDetailSetter.FAVOURITES, productHeader);
            RDS.RemoteDataService.Instance.FreeAllProductImages(id);
            stateManager.GoToProductDetails();
            IntegrationHubTracking.Instance.TrackStateProduct(id);
        }

        public void Update()
        {
            if (searchBarActive)
            {
                HideOrShowResultHolderImage();
                
                // Vertical scroll speed above 2 selects the HIGH profile; slower or stopped
                // scrolling selects MEDIUM.
                if (Mathf.Abs(searchResultsScrollRect.velocity.y) > 2.0f)
                    OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.HIGH);
                else
                    OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.MEDIUM);

            }
        }

        private void HideOrShowResultHolderImage()
        {
            // With no rows under the result holder, its background is hidden and the full bar
            // sprite is used; with rows, the background shows and the bar switches to the top-half
            // sprite.
            if (resultHolderImage.gameObject.transform.childCount < 1)
            {
                resultHolderImage.enabled = false;
                searchbarStateSwitcher.SetOn(true);
            }
            else
            {
                resultHolderImage.enabled = true;
                searchbarStateSwitcher.SetSprite(searchBarTopHalf);
            }
        }

        public void Activate()
        {
            searchBarActive = true;

            searchbarStateSwitcher.SetOn(true);
            magnifierbarStateSwitcher.SetOn(true);
            darkener.SetActive(true);
            placeHolder.gameObject.SetActive(false);
            overlay.bottomStrip.ShowHide(false);
            legoLogoAbove.gameObject.SetActive(true);
            ShowOrHideClearButton();
            // Multi-touch stays off while searching and is restored in Deactivate.
            Input.multiTouchEnabled = false;
        }
        
        public void Deactivate()
        {
            searchBarActive = false;
            
            resultHolderImage.enabled = false;
            resultDisplayer.ClearResults();
            searchbarStateSwitcher.SetOn(false);
            magnifierbarStateSwitcher.SetOn(false);
            darkener.SetActive(false);
            clearButton.gameObject.SetActive(false);
            legoLogoAbove.gameObject.SetActive(false);
            overlay.bottomStrip.ShowHide(true);

            placeHolder.gameObject.SetActive(true);
            Input.multiTouchEnabled = true;
        }

        public void Clear()
        {
            resultDisplayer.ClearResults();
            clearButton.gameObject.SetActive(false);
            searchField.text = "";
            // One-shot flag: it is consumed here, so only the Clear right after it skips
            // re-enabling and focusing the field.
            if(clearNoInput)
            {
                clearNoInput = false;
                return;
            }
            searchField.enabled = true;
            searchField.ActivateInputField();
        }

        private void ShowOrHideClearButton()
        {
            if (!string.IsNullOrEmpty(searchField.text))
                clearButton.gameObject.SetActive(true);
            else
                clearButton.gameObject.SetActive(false);
        }

        private bool SearchTermIsLongEnough(string searchTerm)
        {
            return (searchTerm.Length >= minSearchTermLength);
        }

        private bool SerchTermContainsAsianCharacters(string searchTerm)
        {
            // One character is enough, so a term shorter than minSearchTermLength still searches
            // if any of its chars has a code of 0x4E00 or more.
            return searchTerm.Any(c => (c >= 0x4e00) && (c <= 0x2FA1F));
        }

        void OnValueChangedInSearchField(string input)
        {
            // The clear button follows the raw text, so it shows even for whitespace-only input
            // that finds nothing.
            ShowOrHideClearButton();
            input = input.Trim();
            // Lowercased because ResultProvider compares against lowercase entry fields.
            input = input.ToLower();
            OptimizedRendering.Instance.SetPerformanceProfile(RenderingPerformance.MEDIUM);
            if (!string.IsNullOrEmpty(input))
            {
                if (SearchTermIsLongEnough(input) || SerchTermContainsAsianCharacters(input))
                {
                    // maxResults, 20 by default, caps the list the provider returns.
                    var results = resultProvider.GetResults(input, maxResults);
                    if (emphasizer)
                    {
                        results = emphasizer.EmphasizeBulk(results);
                    }

                    resultDisplayer.ShowResults(results);

                    // Shown after ShowResults, which clears the holder first; in the other order
                    // the no-results row would be destroyed.
                    if (results.Count <= 0)
                        resultDisplayer.ShowNoResults(noResultsPrefab);
                }
                else
                {
                    // The term is non-empty but too short, so old rows are removed rather than
                    // left showing results for a longer term.
                    resultDisplayer.ClearResults();
                }
            }
            else
            {
                resultDisplayer.ClearResults();
            }
        }

        void OnDisable()
        {
            searchField.onValueChanged.RemoveListener(OnValueChangedInSearchField);
        }

        void OnEnable()
        {
            // Enabling always starts in the inactive state; Activate must be called before Update
            // does any per-frame work.
            searchBarActive = false;

            placeHolder
                .gameObject
                .SetActive(true);
            darkener.SetActive(false);
            clearButton.gameObject.SetActive(false);
            legoLogoAbove.gameObject.SetActive(false);
            searchField.onValueChanged.AddListener(OnValueChangedInSearchField);

            // Empties the field on enable without focusing it, because clearNoInput makes Clear
            // return early.
            clearNoInput = true;
            Clear();
            
            resultHolderImage.enabled = false;
            searchbarStateSwitcher.SetOn(true);
        }

        void OnApplicationPause(bool isPaused)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // TouchScreenKeyboard.visible is set to false when the keyboard is closed, thus
                // the input field will lose its focus but not get the on deselect event if we
                // try to submit the receipt while in minimized state
                if (isPaused)
                {
                    if (TouchScreenKeyboard.visible)
                    {
                        searchField.enabled = false;
                        // Remembers that the keyboard was open, so resuming can re-enable and
                        // refocus the field once.
                        inputWasEnabled = true;
                    }
                }
                // If we get here the app is opened from background again
                else
                {
                    if (inputWasEnabled)
                    {
                        searchField.enabled = true;
                        searchField.ActivateInputField();
                        inputWasEnabled = false;
                    }
                }
            }
        }
    }
}
