/*
 * Builds the catalogue's search at runtime by adding a SearchSystem to the container and filling
 * its fields with objects made here. Its result pipeline goes on the same game object: a
 * ResultProvider with its SearchDataProvider, a ResultEmphasizer and a ResultDisplayer. The two
 * prefabs it uses are made with no parent and passed through Host.BuildAsset. Selecting the field
 * activates the search, the darkener deactivates it and the clear button clears it. Switcher gives
 * an object an ImageStateSwitcher that drives the object's own Image.
 */
using LEGO.CollectAndBuild;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AppScreen = LEGO.CollectAndBuild.ScreenManagement.Screen;

namespace Player
{
    public partial class AppScenes
    {
        /// <summary>
        /// The catalogue's search bar in its container: the field (a tap opens the search), its placeholder, magnifier
        /// and clear button, the darkener whose tap closes the search, and the result list with its row and
        /// no-results prefabs. Returns the field.
        /// </summary>
        private TMP_InputField BuildSearch(AppScreen screen, Transform container, DataManager dataManager)
        {
            var search = container.gameObject.AddComponent<SearchSystem>();
            search.dataManager = dataManager;
            search.stateManager = stateManager;
            search.overlay = screen.overlay;
            // The darkener is made as a button whose click calls Deactivate; the search keeps only
            // its game object.
            search.darkener = Btn("Darkener", container, "", search.Deactivate).gameObject;
            search.legoLogoAbove = Picture("Logo", container);

            var bar = Ui("SearchBar", container, typeof(Image));
            search.searchbarStateSwitcher = Switcher(bar);
            search.magnifierbarStateSwitcher = Switcher(Ui("Magnifier", bar.transform, typeof(Image)));
            search.searchBarTopHalf = blank;
            search.searchField = Ui("SearchField", bar.transform, typeof(Image)).AddComponent<TMP_InputField>();
            // The text that onSelect passes is ignored: any selection of the field, not only a
            // tap, calls Activate.
            search.searchField.onSelect.AddListener(text => search.Activate());
            search.placeHolder = Label("Placeholder", search.searchField.transform, "Search for sets");
            search.clearButton = Btn("ClearButton", bar.transform, "Clear", search.Clear);

            search.searchResultsScrollRect = Ui("Results", container).AddComponent<ScrollRect>();
            var holder = Ui("ResultHolder", search.searchResultsScrollRect.transform, typeof(Image), typeof(VerticalLayoutGroup));
            // The cast needs the holder to carry a RectTransform; the scroll rect moves this
            // holder, and its VerticalLayoutGroup stacks the result rows.
            search.searchResultsScrollRect.content = (RectTransform)holder.transform;
            search.resultHolderImage = holder.GetComponent<Image>();
            search.resultHolderImage.sprite = blank;
            // The no-results label is built with no parent at 1080 by 100, so it is not a child of
            // the container.
            search.noResultsPrefab = Host.BuildAsset(() => Sized(Label("NoResults", null, "No results found"), 1080, 100).gameObject);

            search.resultProvider = container.gameObject.AddComponent<ResultProvider>();
            search.resultProvider.searchDataProvider = container.gameObject.AddComponent<SearchDataProvider>();
            search.emphasizer = container.gameObject.AddComponent<ResultEmphasizer>();
            // The prefix and suffix are TextMeshPro rich-text bold tags.
            search.emphasizer.prefix = "<b>";
            search.emphasizer.suffix = "</b>";
            search.resultDisplayer = container.gameObject.AddComponent<ResultDisplayer>();
            search.resultDisplayer.holder = holder.transform;
            // The row prefab is a 1080 by 200 button whose ResultContainer points at its icon,
            // name and number labels; the AspectRatioFitter lets the icon keep its image's
            // proportions.
            search.resultDisplayer.visualResultPrefab = Host.BuildAsset(() =>
            {
                var row = Sized(Ui("Result", null, typeof(Image), typeof(Button)).AddComponent<ResultContainer>(), 1080, 200);
                row.image = Ui("Icon", row.transform, typeof(Image), typeof(AspectRatioFitter)).GetComponent<Image>();
                row.nameField = Label("Name", row.transform, "");
                row.idField = Label("Number", row.transform, "");
                return row;
            });
            return search.searchField;
        }

        /// <summary>
        /// Both states use the blank sprite, so switching state swaps no visible sprite. The object
        /// must already have an Image, as both callers above give it one; otherwise the switcher's
        /// image is null.
        /// </summary>
        private ImageStateSwitcher Switcher(GameObject go)
        {
            var switcher = go.AddComponent<ImageStateSwitcher>();
            switcher.image = go.GetComponent<Image>();
            switcher.onSprite = switcher.offSprite = blank;
            return switcher;
        }
    }
}
