/*
 * Drives the app through its catalogue, set page, Home and building-ideas screens with text
 * commands, then checks the screen dumps, DataManager's stored lists and the content server's
 * request log. Start launches on a data folder, accepts the terms when they are shown and waits
 * for Welcome. WaitFor polls until a named element, and optionally a state, is present and returns
 * the screen text that the regexes and splits are run on. Several tests stop and restart on the
 * same folder to check that favourites, My sets and cached images survive. Each test ends with
 * Stop because the "Engine" collection shares one world.
 */
using System;
using System.Linq;
using LEGO.CollectAndBuild;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The catalogue of themes, a theme's sets, the set page, building ideas, My sets and favourites, the caches.</summary>
    [Collection("Engine")]
    public class CatalogTests
    {
        /// <summary>Starts the app on the data folder and waits for Welcome, accepting the terms on a first start.</summary>
        private static App Start(string data)
        {
            var app = new App();
            app.Start(data);
            // Only a fresh data folder shows the terms, so the tap is conditional and the same
            // helper serves both the first start and a restart.
            if (app.Shows("AcceptButton"))
                app.Execute("tap AcceptButton");
            Assert.True(Host.RunUntil(() => app.State == "Welcome", 10f));
            return app;
        }

        private static string WaitFor(App app, string shown, string state = null)
        {
            // The element name is the assertion message, so a timeout reports which element never
            // appeared; the returned dump is read after the wait succeeds.
            Assert.True(Host.RunUntil(() => app.Shows(shown) && (state == null || app.State == state), 10f), shown);
            return app.Execute("screen");
        }

        /// <summary>
        /// Looked up on every use because a restart creates a new DataManager.
        /// </summary>
        private static DataManager Data => UnityEngine.Object.FindObjectOfType<DataManager>();

        [Fact]
        public void FirstVisitShowsTheShippedThemesAndATapShowsTheThemesSets()
        {
            var app = Start(Phone.NewDataFolder());
            app.Execute("tap CatalogButton");
            string catalog = WaitFor(app, "ThemeButton2", "Catalog");
            // The regex fixes the order of the three themes in the dump; (.|\n)* is needed because
            // . does not match a newline.
            Assert.Matches("ThemeButton0\\] Fairy Garden(.|\\n)*ThemeButton1\\] Harbour Town(.|\\n)*ThemeButton2\\] Space Station", catalog);
            // Every theme button's sprite texture must be 336 pixels wide.
            Assert.All(UnityEngine.Object.FindObjectsOfType<ThemeButton>(), b => Assert.Equal(336, b.image.sprite.texture.width));

            // Two fingers pinching in add a column, and the level is kept.
            app.Execute("pinch in");
            // The stored value is read from PlayerPrefs, so this checks what a restart would load
            // and not only the current layout.
            Assert.Equal(4, PlayerPrefs.GetInt("zoomLevel"));

            app.Execute("tap ThemeButton1");
            string category = WaitFor(app, "\"Lighthouse\"", "Category");
            // Splitting on a tag and subtracting one counts its occurrences: three category
            // buttons give four pieces.
            Assert.Equal(3, category.Split("[CategoryButton(Clone)]").Length - 1);
            // The set name is followed on the next line by its number, indented two spaces.
            Assert.Matches("\"Harbour Ferry\"\\n  \"30101\"", category);
            Assert.DoesNotContain("Moon Rover", category);
            app.Execute("tap FavouriteToggle");
            // The toggle tapped belongs to the first category button, which is Harbour Ferry,
            // 30101.
            Assert.True(Data.IsFavouriteProduct("30101"));
            // Host.Exceptions gathers errors raised while frames ran, so an empty list means no
            // frame threw.
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void SetPageFavouriteAndMySetsShowOnHomeCountAndOutliveARestart()
        {
            string data = Phone.NewDataFolder();
            var app = Start(data);
            app.Execute("tap CatalogButton");
            WaitFor(app, "ThemeButton1");
            app.Execute("tap ThemeButton1");
            WaitFor(app, "\"Fire Boat\"");
            app.Execute("tap \"Harbour Ferry\"");
            string page = WaitFor(app, "AddToMySetsButton", "ProductDetails");
            Assert.Contains("\"Harbour Ferry\"\n\"30101\"\n\"A ferry with a car deck and a captain's bridge.\"", page);
            // The set page shows three navigation points.
            Assert.Equal(3, page.Split("<NavigationPoint(Clone)").Length - 1);
            app.Execute("tap FavouriteButton");
            app.Execute("tap AddToMySetsButton");
            // The confirmation is asserted straight after the tap, with no wait.
            Assert.Contains("\"This set is in My sets\"", app.Execute("screen"));
            app.Execute("back");
            app.Execute("tap \"Fire Boat\"");
            WaitFor(app, "AddToMySetsButton", "ProductDetails");
            app.Execute("tap AddToMySetsButton");
            app.Execute("back");
            // Back on the category screen, the RecentlyAdded badge reads "2" for the two sets
            // added in this run.
            Assert.Contains("<RecentlyAdded 1080x1920>\n    \"2\"", WaitFor(app, "HomeButton", "Category"));
            app.Execute("tap HomeButton");
            string home = WaitFor(app, "FavouriteGallery(Clone)/Holder/CategoryButton(Clone)/Image", "Home");
            // Home does not show the recently-added badge.
            Assert.DoesNotContain("RecentlyAdded", home);
            // Home lists My sets with Fire Boat, the later addition, before Harbour Ferry,
            // followed by Favourites holding Harbour Ferry.
            Assert.Matches("My sets\"\\n\\[CategoryButton\\(Clone\\)\\]\\n(.*\\n)*  \"Fire Boat\"(.|\\n)*Harbour Ferry(.|\\n)*Favourites(.|\\n)*Harbour Ferry", home);
            app.Stop();

            app = Start(data);
            app.Execute("tap HomeButton");
            WaitFor(app, "\"Fire Boat\"", "Home");
            // After the restart both lists come back from storage, with 30102 (Fire Boat, added
            // second) before 30101.
            Assert.Equal(new[] { "30102", "30101" }, Data.GetRegisteredProducts());
            Assert.Equal(new[] { "30101" }, Data.GetFavouriteProducts());
            WaitFor(app, "\"Harbour Ferry\"");
            // The hold brings up the remove option; afterwards only 30102 is left, so the set
            // removed is 30101.
            app.Execute("hold MySets/Shelf(Clone)/Products/CategoryButton(Clone)");
            app.Execute("tap RemoveSetButton");
            Assert.Equal(new[] { "30102" }, Data.GetRegisteredProducts());
            // A right swipe on Home goes back to Welcome.
            app.Execute("swipe right");
            Assert.True(Host.RunUntil(() => app.State == "Welcome", 5f));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void BuildingIdeasSkipBuildsWithoutImages()
        {
            var app = Start(Phone.NewDataFolder());
            // The set is registered through DataManager directly, without going through the
            // catalogue screens.
            Data.RegisterProduct("30101", true);
            app.Execute("tap HomeButton");
            WaitFor(app, "MySets/Shelf(Clone)/Products/CategoryButton(Clone)/Image", "Home");
            app.Execute("tap \"Harbour Ferry\"");
            WaitFor(app, "BuildingIdeasButton", "ProductDetails");
            app.Execute("tap BuildingIdeasButton");
            string ideas = WaitFor(app, "NavigationPoint(Clone)", "BuildingIdeas");
            // Only ideas that have an image get a navigation point, and two are expected for
            // 30101.
            Assert.Equal(2, ideas.Split("<NavigationPoint(Clone)").Length - 1);
            // The request log proves that the second idea's image was fetched.
            Assert.True(Host.RunUntil(() => app.Server.Requests.Any(r => r.StartsWith("GET /images/30101_idea2.png")), 5f));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void ASetTheServerDoesNotKnowShowsAsNotAvailableInMySetsAndItsPageGoesBack()
        {
            var app = Start(Phone.NewDataFolder());
            // 99999 is a set number the content server does not have.
            Data.RegisterProduct("99999", true);
            app.Execute("tap HomeButton");
            // Its shelf entry on Home is marked as not available.
            Assert.True(Host.RunUntil(() => app.Shows("ProductNotAvailable"), 10f));
            Assert.Contains("\"Something went wrong\"", app.Execute("screen"));
            // Selects the set as if it had been chosen from My sets, then forces navigation: the
            // page opens as ProductDetails, fails to load and returns to Home.
            Data.SetCurrentProductDetail("99999", DataManager.ProductDetailSetter.MY_SETS, null);
            UnityEngine.Object.FindObjectOfType<HomeScreenController>().stateManager.GoToProductDetails();
            Assert.True(Host.RunUntil(() => app.State == "ProductDetails", 5f));
            Assert.True(Host.RunUntil(() => app.State == "Home", 10f));
            app.Stop();
        }

        [Fact]
        public void CachedDataAndImagesOutliveARestartAndExpiredLinksAreRenewedBeforeDownloading()
        {
            string data = Phone.NewDataFolder();
            var app = Start(data);
            Data.RegisterProduct("30101", true);
            app.Execute("tap CatalogButton");
            WaitFor(app, "ThemeButton2");
            app.Execute("tap ThemeButton1");
            // All three category buttons must have loaded their content, and two more seconds
            // pass, before Stop, so the images are on disk for the restart.
            Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectsOfType<CategoryButton>().Count(b => b.HasContentLoaded) == 3, 10f));
            app.Execute("wait 2");
            app.Stop();

            app = Start(data);
            // From here on, links the server signs expire after three seconds.
            app.Server.UrlLifetime = TimeSpan.FromSeconds(3);
            app.Execute("tap CatalogButton");
            WaitFor(app, "ThemeButton2");
            app.Execute("tap ThemeButton1");
            Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectsOfType<CategoryButton>().Count(b => b.HasContentLoaded) == 3, 10f));
            // The category images came from the cache, because no image request reached the server
            // after the restart.
            Assert.DoesNotContain(app.Server.Requests, r => r.StartsWith("GET /images/"));

            app.Execute("tap HomeButton");
            WaitFor(app, "MySets/Shelf(Clone)/Products/CategoryButton(Clone)/Image", "Home");
            app.Execute("tap \"Harbour Ferry\"");
            WaitFor(app, "BuildingIdeasButton", "ProductDetails");
            // The 3.5-second real-time sleep outlasts the three-second link lifetime, so the links
            // fetched with the set page have expired when the ideas screen opens.
            System.Threading.Thread.Sleep(3500);
            app.Execute("tap BuildingIdeasButton");
            var gallery = UnityEngine.Object.FindObjectOfType<BuildingIdeasScreenController>().imageGallery;
            Assert.True(Host.RunUntil(() => gallery.mainImage.sprite != null, 10f));
            // Two product requests for 30101 show that the expired links were fetched again before
            // the idea images were downloaded.
            Assert.Equal(2, app.Server.Requests.Count(r => r.StartsWith("GET /api/v1/products/30101?")));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }
    }
}
