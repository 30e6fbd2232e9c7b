/*
 * Tests how the instruction player is entered and left: from the product page's Build button, from
 * a deep link while the app runs, or from the link that starts the app, and what the calling app
 * is answered. BuildLink encodes a request as base64 of its JSON after the link scheme, and Answer
 * reverses that on the last return URL opened, so each link test sends one and reads the other.
 * The last tests cover a set the server has no instructions for, a cover image absent from a
 * copied server folder, and the asset provider reading a set and bricks from streaming assets with
 * no web backend.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using LEGO.CollectAndBuild.DeepLink;
using LEGO.DBIX;
using LEGO.DBIX.Providers;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The building-instruction player's start: from the app or a deep link to a path, back, and the asset rules its downloads rest on.</summary>
    [Collection("Engine")]
    public class PlayerStartTests
    {
        /// <summary>
        /// Null until the player's screen has its slider; tests also need it active before counting
        /// the player as open.
        /// </summary>
        private static Slider StepSlider() =>
            UnityEngine.Object.FindObjectsOfType<Slider>().FirstOrDefault(s => s.name == "stepsSlider");

        private static string BuildLink(string model, string path) => "buildapp://" + Convert.ToBase64String(Encoding.UTF8.GetBytes(
            JsonUtility.ToJson(new PayloadVO { action = "build", returnURLScheme = "partner://", sku = "30101", model = model, path = path })));

        /// <summary>The answer in the return URL the app opened last.</summary>
        private static ResponsePayload Answer()
        {
            // Takes the last URL opened, checks that it goes back to the calling scheme, strips
            // that prefix and base64-decodes the rest into the JSON answer.
            string url = Host.OpenedUrls.Last();
            Assert.StartsWith("partner://", url);
            return JsonUtility.FromJson<ResponsePayload>(Encoding.ASCII.GetString(Convert.FromBase64String(url.Substring("partner://".Length))));
        }

        [Fact]
        public void BuildShowsThePathsAndAPathPlaysFromStepOneThenBackLeadsToTheApp()
        {
            App app = Phone.OpenBoatPage();
            app.Execute("tap BuildButton");
            // Both path cards and a clickable card button must be present before a card is tapped;
            // the path list runs in landscape.
            Assert.True(Host.RunUntil(() => Phone.PathCard("Hull") != null && Phone.PathCard("Mast") != null && app.Shows("PathElement(Clone)/button"), 20f));
            Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);

            app.Execute("tap " + Path.Combine(Phone.PathCard("Mast").name, "button"));
            Assert.True(Host.RunUntil(() => StepSlider() != null && StepSlider().IsActive(), 20f));
            // A path starts at step 1, and Mast has four steps.
            Assert.Contains("[stepsSlider] 1 of 4", app.Execute("screen"));

            // The first back leaves the path for its list, the second leaves the list for the
            // product page, which is back in portrait.
            app.Execute("back");
            Assert.True(Host.RunUntil(() => Phone.PathCard("Mast") != null && Phone.PathCard("Mast").isActiveAndEnabled, 10f));
            app.Execute("back");
            Assert.True(Host.RunUntil(() => app.State == "ProductDetails" && app.Shows("BuildButton"), 10f));
            Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void DeepLinkBuildOpensThePathAndExitingReturnsItsProgress()
        {
            App app = Phone.StartAccepted();
            app.Execute("wait 2");
            // A link arriving while the app runs opens the path straight away, without the path
            // list.
            app.Execute("deeplink " + BuildLink("Boat", "Mast"));
            Assert.True(Host.RunUntil(() => StepSlider() != null && StepSlider().IsActive(), 20f));
            app.Execute("back");
            // Leaving a path opened by a link opens the return URL, whose answer names the set,
            // reports success and gives Mast's four steps.
            Assert.True(Host.RunUntil(() => Host.OpenedUrls.Count > 0, 10f));

            var answer = Answer();
            Assert.Equal("30101", answer.sku);
            Assert.True(answer.success);
            Assert.Equal(4, answer.totalSteps);
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void TheAppOpenedByALinkOpensThePathWithoutThePathsAndLeavingReturnsItsProgress()
        {
            var app = new App();
            // Started by the link itself, the app opens the Hull path at once, with no terms of
            // use and no path list, so no Hull card exists.
            app.Start(Phone.NewDataFolder(), link: BuildLink("Boat", "Hull"));
            Assert.True(Host.RunUntil(() => StepSlider() != null && StepSlider().IsActive(), 20f));
            Assert.Contains("[stepsSlider] 1 of 3", app.Execute("screen"));
            Assert.Null(Phone.PathCard("Hull"));
            app.Execute("wait 1");
            // Tapping the first step's parts away and then Next reaches step 2 of 3, which the
            // answer reports as currentStep 2 of 3 total steps.
            app.Execute("tap eopButton");
            Phone.Next(app);
            Assert.True(Host.RunUntil(() => app.Execute("screen").Contains("[stepsSlider] 2 of 3"), 10f));
            app.Execute("wait 2");
            app.Execute("back");
            Assert.True(Host.RunUntil(() => Host.OpenedUrls.Count > 0, 10f));

            var answer = Answer();
            Assert.Equal("30101", answer.sku);
            Assert.True(answer.success);
            Assert.Equal(2, answer.currentStep);
            Assert.Equal(3, answer.totalSteps);
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void AfterALinkToAnUnknownModelLeavesAtOnceTheAppComingBackLoadsTheMainScreens()
        {
            var app = new App();
            // There is no model named Ship, so the app answers failure at once and loads no main
            // screen, leaving State null.
            app.Start(Phone.NewDataFolder(), link: BuildLink("Ship", "Hull"));
            Assert.True(Host.RunUntil(() => Host.OpenedUrls.Count > 0, 20f));
            Assert.False(Answer().success);
            Assert.Null(app.State);

            // Coming back to the foreground then loads the main screens: the welcome screen, and
            // the catalog with its themes.
            app.Execute("background");
            Assert.True(Host.RunUntil(() => app.State == "Welcome", 10f));
            app.Execute("tap CatalogButton");
            Assert.True(Host.RunUntil(() => app.Shows("ThemeButton0"), 10f));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void ALinkToAPathTheModelLacksLeavesAtOnceAndAnswersTheCallingApp()
        {
            App app = Phone.StartAccepted();
            app.Execute("wait 2");
            // Boat has no Sail path, so the link is answered with failure without the player
            // opening.
            app.Execute("deeplink " + BuildLink("Boat", "Sail"));
            Assert.True(Host.RunUntil(() => Host.OpenedUrls.Count > 0, 20f));
            Assert.False(Answer().success);
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void TheAppOpenedByAnAddLinkShowsTheTermsOfUseAndThenTheMainScreens()
        {
            var app = new App();
            // An add request on a fresh data folder leads through the terms of use to the welcome
            // screen.
            app.Start(Phone.NewDataFolder(), link: "buildapp://" + Convert.ToBase64String(Encoding.UTF8.GetBytes(
                JsonUtility.ToJson(new PayloadVO { action = "add", returnURLScheme = "partner://", sku = "30101" }))));
            Assert.True(Host.RunUntil(() => app.Shows("AcceptButton"), 10f));
            app.Execute("tap AcceptButton");
            Assert.True(Host.RunUntil(() => app.State == "Welcome", 10f));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void ASetWhoseInstructionsTheServerLacksEndsInTheErrorPopUpWhoseOkLeadsBack()
        {
            App app = Phone.StartAccepted();
            app.Execute("tap CatalogButton");
            Assert.True(Host.RunUntil(() => app.Shows("SearchField"), 10f));
            // Adds set 40201 to My sets from a catalog search, goes back twice and opens it from
            // My sets, so Build asks the server for its instructions.
            app.Execute("type SearchField 40201");
            app.Execute("tap Result(Clone)");
            Assert.True(Host.RunUntil(() => app.Shows("AddToMySetsButton"), 10f));
            app.Execute("tap AddToMySetsButton");
            app.Execute("back");
            app.Execute("back");
            app.Execute("tap HomeButton");
            Assert.True(Host.RunUntil(() => app.Shows("CategoryButton(Clone)"), 10f));
            app.Execute("tap CategoryButton(Clone)");
            Assert.True(Host.RunUntil(() => app.Shows("BuildButton"), 10f));
            app.Execute("tap BuildButton");

            Assert.True(Host.RunUntil(() => app.Shows("confirmButton"), 20f));
            string popUp = app.Execute("screen");
            Assert.Contains("\"Could not load these instructions\"", popUp);
            Assert.Contains("\"The building instructions for this set could not be loaded.\"", popUp);
            // The pop-up follows a request for that set's instructions; its OK returns to the
            // product page in portrait.
            Assert.Contains(app.Server.Requests, r => r.StartsWith("GET /api/v1/buildinginstructions?ProductNumber=40201"));
            app.Execute("tap confirmButton");
            Assert.True(Host.RunUntil(() => app.State == "ProductDetails" && app.Shows("BuildButton"), 10f));
            Assert.Equal(ScreenOrientation.Portrait, Screen.orientation);
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void ASetWhoseModelCoverImageIsMissingStillOpensItsPaths()
        {
            string serverData = Phone.NewDataFolder();
            // Copies each file of the default server data into a fresh folder, keeping its path
            // relative to that root, so the copy can be changed without touching the default data.
            foreach (string file in Directory.GetFiles(ContentServer.Server.DefaultDataFolder, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(serverData, Path.GetRelativePath(ContentServer.Server.DefaultDataFolder, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            string recipe = Path.Combine(serverData, "dbix", "Skus", "30101", "30101.xml");
            // Gives the Boat model a cover image address that the copied data holds no file for;
            // the paths must still open, and the server must have been asked for that image.
            File.WriteAllText(recipe, File.ReadAllText(recipe).Replace("<model name=\"Boat\"",
                "<model name=\"Boat\" coverImageUrl=\"https://assets.example/dbix/Skus/30101/30101_Boat_cover.png\""));

            App app = Phone.OpenBoatPage(serverData);
            app.Execute("tap BuildButton");
            Assert.True(Host.RunUntil(() => Phone.PathCard("Hull") != null && app.Shows("PathElement(Clone)/button"), 20f), app.Execute("screen"));
            Assert.Contains(app.Server.Requests, r => r.Contains("30101_Boat_cover.png"));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void AStreamingAssetsSetReadsItsRecipeFromItsSkuFolderAndItsBricksByRevisionFromThePlatformFolder()
        {
            // Resets the host and points its folders at the server data folder, then builds a
            // provider that loads from streaming assets with no web backend.
            Host.Reset();
            string folder = Path.GetFullPath(Path.Combine("ContentServerData", "dbix"));
            Host.SetFolders(Path.GetTempPath(), folder, folder, null);
            var provider = new DbixAssetProvider(LoadMethod.StreamingAssets, LoadMethod.StreamingAssets, LoadMethod.STREAMING_ASSETS, WebBackend.NONE, null, new DbixEndpoints(), true);

            var recipe = (XmlAsset)provider.SkuRecipeAsset("30101");
            var brick = (BrickGeometryAsset)provider.BundleAsset<BrickGeometryAsset>(Tuple.Create("3004", "1"), true);
            var missing = provider.BundleAsset<BrickGeometryAsset>(Tuple.Create("3004", "2"), true);
            // One slot per request; a slot stays null until its callback gives a status, so the
            // wait ends once all three have answered, in any order.
            var results = new EntityStatus?[3];
            RequestOperator.Instance.ScheduleSingle(recipe, (status, caller) => results[0] = status);
            RequestOperator.Instance.ScheduleSingle(brick, (status, caller) => results[1] = status);
            RequestOperator.Instance.ScheduleSingle(missing, (status, caller) => results[2] = status);
            Assert.True(Host.RunUntil(() => results.All(r => r != null), 10f));

            // The recipe and revision 1 of brick 3004 complete, while revision 2 fails for lack of
            // data; the loaded recipe holds the Boat model and the geometry is named after the
            // brick.
            Assert.Equal(new EntityStatus?[] { EntityStatus.Complete, EntityStatus.Complete, EntityStatus.FailedData }, results);
            Assert.Contains("<model name=\"Boat\"", recipe.XmlText);
            Assert.Equal("3004", brick.FbxGeometry.name);
        }
    }
}
