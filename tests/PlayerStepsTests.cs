/*
 * Drives the app only through App.Execute commands (tap, drag, hold, swipe, back, wait, screen)
 * and Host.RunUntil polling, then checks both the screen dump and the progress JSON stored in
 * PlayerPrefs for set 30101. Most tests start from OpenMast, step with a first nextStepButton tap
 * followed by Phone.Next, and read one path's saved record through Saved. Each UI test ends by
 * asserting Host.Exceptions is empty and stopping the app, because the engine keeps one world per
 * process. The last test skips the UI and calls DBIXIntegrationManager directly on hand-written
 * records.
 */
using LEGO.DBIX;
using LEGO.DBIX.UI.EOP;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Model;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Stepping through a path with its progress saved: next, back, the slider and its bookmark, resuming, completing and deleting.</summary>
    [Collection("Engine")]
    public class PlayerStepsTests
    {
        /// <summary>
        /// PlayerPrefs key holding the whole set's progress as one JSON record; Saved reads it and
        /// two tests overwrite it directly.
        /// </summary>
        private const string SavedKey = "DBIX_BIPROGRESS_SKU_30101";

        /// <summary>
        /// Polls the screen dump until the slider label reads the step, e.g. "2 of 4"; on timeout
        /// the dump becomes the failure message.
        /// </summary>
        private static void StepShown(App app, string step) =>
            Assert.True(Host.RunUntil(() => app.Execute("screen").Contains("[stepsSlider] " + step), 10f), app.Execute("screen"));

        /// <summary>
        /// PathCard returns null until the card exists, so the null check must come before the
        /// Animator lookup; layer 0 must be in the IdleComplete state.
        /// </summary>
        private static bool ShownComplete(string path) =>
            Phone.PathCard(path) != null && Phone.PathCard(path).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("IdleComplete");

        /// <summary>
        /// Reads only the first submodel's path list; Find yields null when the path has no entry,
        /// and callers dereference it directly.
        /// </summary>
        private static PathProgress Saved(string path) =>
            PlayerPrefsSerializer.Load<SkuProgress>(SavedKey).submodelsProgressList[0].pathsProgressList.Find(p => p.pathName == path);

        /// <summary>Opens the boat's paths from My sets and the Mast path at its first step.</summary>
        private static App OpenMast()
        {
            App app = Phone.OpenBoatPage();
            app.Execute("tap BuildButton");
            // The path list can take a while to build, so this waits up to 20 seconds for both the
            // Mast card and a tappable path button.
            Assert.True(Host.RunUntil(() => Phone.PathCard("Mast") != null && app.Shows("PathElement(Clone)/button"), 20f));
            // Builds the tap target from the Mast card's own object name rather than a fixed clone
            // index.
            app.Execute("tap " + Phone.PathCard("Mast").name + "/button");
            StepShown(app, "1 of 4");
            // Leaves a second for the player to settle before the caller's first tap.
            app.Execute("wait 1");
            return app;
        }

        [Fact]
        public void StepsAreSavedAndBuildingAgainContinuesWhereThePathWasLeft()
        {
            App app = OpenMast();
            // Registered before any stepping so that the Subbuild transition started by Next is
            // captured in Started.
            var transitions = new Transitions();
            DbixMessageManager.Instance.Register(transitions, DbixMessages.MessageType.MSG_ANIMATED_TRANSITION_STARTED);
            // This first tap only takes the parts panel out of full screen; Phone.Next is what
            // moves to step 2.
            app.Execute("tap nextStepButton");
            Phone.Next(app);
            StepShown(app, "2 of 4");
            Assert.Contains(AnimatedTransition.Subbuild, transitions.Started);
            Phone.Next(app);
            StepShown(app, "3 of 4");
            app.Execute("wait 1");
            app.Execute("tap prevStepButton");
            StepShown(app, "2 of 4");
            app.Execute("drag stepsSlider/handle 200 0");
            StepShown(app, "3 of 4");
            Assert.True(app.Shows("bookmarkImage"));
            // Saved steps are zero-based against the label: "3 of 4" saves as 2, and the bookmark
            // holds 1, the step "2 of 4" the drag started from.
            Assert.Equal((2, 1), (Saved("Mast").SavedStep, Saved("Mast").BookmarkStep));
            Transform camera = DbixApplication.Instance.StepCamera.transform;
            app.Execute("wait 1");
            // Captured after the wait so the step's own view has settled before the swipe turns
            // the camera.
            Quaternion stepView = camera.rotation;
            app.Execute("swipe left");
            Assert.NotEqual(stepView, camera.rotation);
            app.Execute("tap resetPositionButton");
            // Reset must bring the rotation back exactly to the current step's stored camera
            // rotation.
            Assert.True(Host.RunUntil(() => camera.rotation == DbixApplication.Instance.Player.CurrentStepInfo.CameraData.rotation, 5f));

            app.Execute("tap exitBiButton");
            Assert.True(Host.RunUntil(() => Phone.PathCard("Mast") != null && Phone.PathCard("Mast").isActiveAndEnabled, 10f));
            app.Execute("tap backButton");
            Assert.True(Host.RunUntil(() => app.State == "ProductDetails" && app.Shows("BuildButton"), 10f));
            // Back on the product page, the Build button's label reads "Continue building" because
            // the path has saved progress.
            Assert.Contains("\"Continue building\"", app.Execute("screen"));

            app.Execute("tap BuildButton");
            // Building again resumes at the saved step with the bookmark still shown.
            StepShown(app, "3 of 4");
            Assert.True(app.Shows("bookmarkImage"));
            // Resumed, the step shows its parts full screen first.
            Assert.True(Host.RunUntil(() => DbixApplication.Instance.DbixUI.EopManager.State == EopManager.EopState.FULLSCREEN, 5f));
            app.Execute("wait 1");
            app.Execute("tap nextStepButton");
            Phone.Next(app);
            StepShown(app, "4 of 4");
            app.Execute("tap exitBiButton");
            // Waits on the saved record as well as the card, since completion is written once the
            // player is left at the last step.
            Assert.True(Host.RunUntil(() => Phone.PathCard("Mast") != null && Phone.PathCard("Mast").isActiveAndEnabled && Saved("Mast").completed, 10f));
            app.Execute("tap " + Phone.PathCard("Mast").name + "/checkMarkButton");
            app.Execute("wait 1");
            // Dragging the check mark 1500 down after tapping its button resets the path, clearing
            // started and setting SavedStep back to 0.
            app.Execute("drag " + Phone.PathCard("Mast").name + "/checkMark 0 -1500");
            Assert.False(Saved("Mast").started);
            Assert.Equal(0, Saved("Mast").SavedStep);
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void AFinishedPathLeftWithTheButtonsIsSavedCompleteAndItsCardShowsItAfterARestart()
        {
            App app = Phone.OpenBoatPage();
            app.Execute("tap BuildButton");
            Assert.True(Host.RunUntil(() => Phone.PathCard("Hull") != null && app.Shows("PathElement(Clone)/button"), 20f));
            // The second path card is the three-step Hull path checked below.
            app.Execute("tap PathElement(Clone)#2/button");
            StepShown(app, "1 of 3");
            app.Execute("wait 1");
            app.Execute("tap nextStepButton");
            Phone.Next(app);
            StepShown(app, "2 of 3");
            Phone.Next(app);
            StepShown(app, "3 of 3");
            app.Execute("tap exitBiButton");
            Assert.True(Host.RunUntil(() => ShownComplete("Hull"), 10f));
            app.Execute("tap backButton");
            Assert.True(Host.RunUntil(() => app.State == "ProductDetails" && app.Shows("BuildButton"), 10f));
            Assert.True(Saved("Hull").completed);

            // The data folder is kept before Stop so the new App loads the same saved progress.
            string data = Application.persistentDataPath;
            app.Stop();
            app = new App();
            app.Start(data);
            // Unlike Phone.StartAccepted, no AcceptButton tap is needed here before Welcome.
            Assert.True(Host.RunUntil(() => app.State == "Welcome", 10f));
            Phone.OpenFromMySets(app);
            app.Execute("tap BuildButton");
            // A completed path opens at its last step.
            StepShown(app, "3 of 3");
            app.Execute("tap exitBiButton");
            Assert.True(Host.RunUntil(() => ShownComplete("Hull"), 10f));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void TheFlagStepPeelsItsStickerAndTheBackKeyLeavesAfterTheSubBuildTransition()
        {
            App app = OpenMast();
            app.Execute("tap nextStepButton");
            StickerAnimationController sticker() => UnityEngine.Object.FindObjectOfType<StickerAnimationController>();
            // Waits for the sticker animation to start, then for it to end, before reading the
            // sticker's draft.
            Assert.True(Host.RunUntil(() => sticker() != null && sticker().IsAnimated(), 5f));
            Assert.True(Host.RunUntil(() => !sticker().IsAnimated(), 5f));
            var draft = (StickerDraft)sticker().GetComponentInParent<SceneBrick>().Draft;
            // The sticker sheet and number come from the StickerDraft of the SceneBrick holding
            // the animated sticker; its diecut orientation delta must be 90.
            Assert.Equal(90f, DbixApplication.Instance.GetStickerDiecutOrientationDelta(draft.GetStickerSheetId(), draft.StickerNumber));

            Phone.Next(app);
            StepShown(app, "2 of 4");
            // Three seconds let the sub-build transition finish before the back key is sent.
            app.Execute("wait 3");
            app.Execute("back");
            Assert.True(Host.RunUntil(() => Phone.PathCard("Mast") != null && Phone.PathCard("Mast").isActiveAndEnabled, 10f), app.Execute("screen"));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void TappingTheBookmarkJumpsBackToTheBookmarkedStep()
        {
            App app = OpenMast();
            // Next first takes the parts panel out of full screen.
            app.Execute("tap nextStepButton");
            app.Execute("wait 1");
            // A 400-pixel drag from step 1 lands on "3 of 4" and leaves a bookmark at step 1.
            app.Execute("drag stepsSlider/handle 400 0");
            StepShown(app, "3 of 4");
            Assert.True(app.Shows("bookmarkImage"));

            app.Execute("wait 1");
            app.Execute("tap bookmarkImage");
            StepShown(app, "1 of 4");
            // Once the player is back on the bookmarked step, the bookmark is hidden.
            Assert.True(Host.RunUntil(() => !app.Shows("bookmarkImage"), 5f));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void NextStillStepsOnOnceTheCameraIsTurnedAwayFromTheDifficultStepsWindow()
        {
            App app = OpenMast();
            app.Execute("tap nextStepButton");
            Phone.Next(app);
            Phone.Next(app);
            StepShown(app, "3 of 4");
            // Step 3 of the Mast path shows the difficult-step button.
            Assert.True(Host.RunUntil(() => app.Shows("ImportantPartButton(Clone)"), 5f), app.Execute("screen"));

            // Three left swipes turn the camera far enough for that button to hide.
            for (int i = 0; i < 3; i++)
            {
                app.Execute("swipe left");
            }
            Assert.True(Host.RunUntil(() => !app.Shows("ImportantPartButton(Clone)"), 5f), app.Execute("screen"));
            Phone.Next(app);
            StepShown(app, "4 of 4");
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void PressingTheHandleWithoutMovingItKeepsTheBookmark()
        {
            App app = OpenMast();
            app.Execute("tap nextStepButton");
            app.Execute("wait 1");
            app.Execute("drag stepsSlider/handle 400 0");
            StepShown(app, "3 of 4");

            app.Execute("wait 1");
            // A 0.3-second hold with no movement must not move the bookmark, so tapping it still
            // returns to step 1.
            app.Execute("hold stepsSlider/handle 0.3");
            app.Execute("wait 1");
            app.Execute("tap bookmarkImage");
            StepShown(app, "1 of 4");
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void DeleteAllClearsEveryPathOnceAllAreCompleteAndAClosedResetViewOpensAgainAndLeavesNothingLocked()
        {
            App app = Phone.OpenBoatPage();
            string path(string name) => "{\"pathName\":\"" + name + "\",\"savedStep\":1,\"completed\":true,\"started\":true}";
            // Written after the page opens but before BuildButton, so the path list loads all
            // three paths as completed at saved step 1.
            PlayerPrefs.SetString(SavedKey, "{\"skuId\":\"30101\",\"submodelsProgressList\":[{\"submodelName\":\"Boat\",\"pathsProgressList\":[" +
                path("Deck") + "," + path("Hull") + "," + path("Mast") + "]}]}");
            app.Execute("tap BuildButton");
            Assert.True(Host.RunUntil(() => app.Shows("deleteButton"), 20f), app.Execute("screen"));
            app.Execute("tap deleteButton");
            // Delete mode is in effect once the Mast card's CheckMarkController is enabled.
            Assert.True(Host.RunUntil(() => Phone.PathCard("Mast").CheckMarkController.enabled, 10f));
            app.Execute("tap backButton");
            // Leaving delete mode must release the input lock before the cards can be tapped.
            Assert.True(Host.RunUntil(() => InputManager.Instance.LockedZone == InputManager.Zone.NONE, 10f));

            bool resetViewShown() => Phone.PathCard("Hull").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ShowResetProgress");
            // Opens Hull's reset view, closes it with a tap elsewhere, then requires the same
            // button to open it again.
            app.Execute("tap PathElement(Clone)#2/checkMarkButton");
            app.Execute("tap");
            app.Execute("wait 2");
            app.Execute("tap PathElement(Clone)#2/checkMarkButton");
            Assert.True(Host.RunUntil(resetViewShown, 5f));
            app.Execute("tap");
            app.Execute("wait 2");

            app.Execute("tap deleteButton");
            Assert.True(Host.RunUntil(() => Phone.PathCard("Mast").CheckMarkController.enabled && app.Shows("backButton"), 10f), app.Execute("screen"));
            // Dropping one check mark on the trash can clears all three paths and releases the
            // input lock; the delete button then hides.
            app.Execute("drag " + Phone.PathCard("Mast").name + "/checkMark trashcanController");
            Assert.True(Host.RunUntil(() => !Saved("Deck").completed && !Saved("Hull").completed && !Saved("Mast").completed && InputManager.Instance.LockedZone == InputManager.Zone.NONE, 10f));
            Assert.False(app.Shows("deleteButton"));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void MySetsShowsThePartlyBuiltRecentModelElseTheAverageOfAllPaths()
        {
            // Starts a fresh world with no app, so the first query sees no saved record and gives
            // 0.
            Host.Reset();
            var integration = new GameObject("DBIXIntegration").AddComponent<LEGO.CollectAndBuild.DBIXIntegrationManager>();
            Assert.Equal(0f, integration.GetBuildingProgress("30101"));

            string path(int saved, bool done) => "{\"pathName\":\"p" + saved + "\",\"savedStep\":" + saved + ",\"totalSteps\":4,\"completed\":" + done.ToString().ToLowerInvariant() + "}";
            string model(string name, params string[] paths) => "{\"submodelName\":\"" + name + "\",\"pathsProgressList\":[" + string.Join(",", paths) + "]}";
            string record(string recent) => "{\"recentSubmodel\":\"" + recent + "\",\"submodelsProgressList\":[" +
                model("Boat", path(1, false), path(3, false)) + "," + model("Dock", path(4, true)) + "]}";
            PlayerPrefs.SetString(SavedKey, record("Boat"));
            // With Boat recent and partly built, the result is its own average: (1/4 + 3/4) / 2 =
            // 0.5.
            Assert.Equal(0.5f, integration.GetBuildingProgress("30101"), 3);
            PlayerPrefs.SetString(SavedKey, record("Dock"));
            // Dock's only path is complete, so the average over all paths is used: (1/4 + 3/4 +
            // 4/4) / 3 = 2/3.
            Assert.Equal(2f / 3f, integration.GetBuildingProgress("30101"), 3);
        }

        private class Transitions : IDbixMessageReceiver
        {
            public readonly System.Collections.Generic.List<AnimatedTransition> Started = new System.Collections.Generic.List<AnimatedTransition>();

            /// <summary>
            /// Registered only for the transition-started message, whose first argument is the
            /// AnimatedTransition; the two Get handlers answer null.
            /// </summary>
            public void OnMessageReceived(object sender, DbixMessages.MessageType message, params object[] args) => Started.Add((AnimatedTransition)args[0]);

            public object[] OnGetMessageReceivedMany(object sender, DbixMessages.GetMessageType message, params object[] args) => null;

            public object OnGetMessageReceived(object sender, DbixMessages.GetMessageType message, params object[] args) => null;
        }
    }
}
