/*
 * Covers the catalogue search in two ways. Through the running app, it types into SearchField and
 * reads the screen dump. Directly, Find builds a ResultProvider over a fixed five-set list and
 * returns the ids it finds. The iPhone test checks that pausing disables the focused field and
 * resuming restores its focus. Find resets the host on each call, so every ranking query starts
 * from a fresh provider.
 */
using System.Collections.Generic;
using System.Linq;
using LEGO.CollectAndBuild;
using Player;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The catalogue search bar and its ranking: number against name, name and theme against theme alone.</summary>
    [Collection("Engine")]
    public class SearchTests
    {
        [Fact]
        public void OnAnIPhoneTheSearchFieldWhoseKeyboardWasOpenWhenTheAppLeftIsFocusedAgainWhenItComesBack()
        {
            var app = new App();
            // The extra argument starts the app as on iOS, where the refocus behaviour is checked.
            app.Start(Phone.NewDataFolder(), "ios");
            app.Execute("tap AcceptButton");
            Assert.True(Host.RunUntil(() => app.State == "Welcome", 10f));
            app.Execute("tap CatalogButton");
            Assert.True(Host.RunUntil(() => app.Shows("SearchField"), 10f));
            app.Execute("tap SearchField");
            TMP_InputField field = Object.FindObjectsOfType<TMP_InputField>().First(f => f.name == "SearchField");
            Assert.True(field.isFocused);

            // Pausing must disable the field; resuming and running 0.2 seconds must re-enable it
            // with the focus back.
            Host.Pause(true);
            Assert.False(field.enabled);
            Host.Pause(false);
            Host.RunFor(0.2f);
            Assert.True(field.enabled && field.isFocused);
            app.Stop();
        }

        [Fact]
        public void SearchFindsSetsByNameMisspeltNameAndNumberAndOpensTheChosenSet()
        {
            App app = Phone.StartAccepted();
            app.Execute("tap CatalogButton");
            Assert.True(Host.RunUntil(() => app.Shows("SearchField"), 10f));
            app.Execute("tap SearchField");
            // Each search returns the type command's output followed by the screen dump, so an
            // assertion can match either.
            string Search(string text) => app.Execute("type SearchField " + text) + app.Execute("screen");

            Assert.Contains("\"*Fire Boat*\"", Search("fire boat"));
            // A misspelt name must still find the set.
            Assert.Contains("\"Lighthouse\"", Search("lighthuose"));
            // The number appears on the line under the set's name, indented four spaces in the
            // dump.
            Assert.Contains("\"Moon Rover\"\n    \"*40201*\"", Search("40201"));
            // An empty query lists no results at all.
            Assert.DoesNotContain("Result", Search(""));
            Assert.Contains("\"No results found\"", Search("zzzz"));
            Search("30102");
            app.Execute("tap Result(Clone)");
            Assert.True(Host.RunUntil(() => app.State == "ProductDetails", 5f));
            // The tapped result's id must be the product that the DataManager holds.
            Assert.Equal("30102", UnityEngine.Object.FindObjectOfType<DataManager>().GetCurrentProductDetail());
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        /// <summary>The ids found for the query, best first, from a fixed list of sets.</summary>
        private static List<string> Find(string query)
        {
            Host.Reset();
            var go = new GameObject("Search");
            // The object stays inactive while components are added and wired, so Unity defers
            // their Awake until it is activated, after the fields below are set.
            go.SetActive(false);
            var sets = ScriptableObject.CreateInstance<SearchDataContainer>();
            sets.entries = new List<SearchDataVO>
            {
                new SearchDataVO("Fire Boat", "30102", "Harbour Town"), new SearchDataVO("Harbour Ferry", "30101", "Harbour Town"),
                new SearchDataVO("Lighthouse", "30103", "Harbour Town"), new SearchDataVO("Moon Rover", "40201", "Space Station"),
                new SearchDataVO("Rover 40201 Kit", "40299", "Space Station")
            };
            var provider = go.AddComponent<ResultProvider>();
            var source = go.AddComponent<DummySearchDataProvider>();
            source.searchDataContainer = sets;
            provider.searchDataProvider = source;
            // Every query the ranking test passes has at least three characters, the minimum set
            // here.
            provider.SetMinSearchTermLength(3);
            return provider.GetResults(query).Select(result => result.id).ToList();
        }

        [Fact]
        public void ExactNumberRanksAboveNameAndNameAndThemeAboveThemeAlone()
        {
            // The exact number match, Moon Rover, ranks above Rover 40201 Kit, whose name only
            // contains the number.
            Assert.Equal(new[] { "40201", "40299" }, Find("40201"));
            // Sorted before comparing, so only which sets match the number prefix is checked, not
            // their order.
            Assert.Equal(new[] { "30101", "30102", "30103" }, Find("3010").OrderBy(id => id));
            List<string> harbour = Find("harbour");
            Assert.Equal(3, harbour.Count);
            // All three Harbour Town sets match by theme; Harbour Ferry comes first because its
            // name matches too.
            Assert.Equal("30101", harbour[0]);
        }
    }
}
