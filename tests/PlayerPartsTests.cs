/*
 * Tests the parts a path shows: the bag before the first step, the parts panel full screen, shrunk
 * and collapsed, the element list, look-alike parts and the alignment ruler. OpenPaths starts the
 * app on a given data folder and waits for the path list, registering the boat set only on a first
 * start, so a second app on the same folder can check what the first one stored. OpenDeck builds
 * on it to reach the Deck path's first step with its bag opened and its parts full screen. Panel
 * state is read through the live application instance, and screen dumps are searched for quoted
 * texts.
 */
using System;
using System.Linq;
using LEGO.DBIX;
using LEGO.DBIX.ConflictingElements;
using LEGO.DBIX.UI;
using LEGO.DBIX.UI.EOP;
using LEGO.ModelSDK;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The parts of a path: its bag, the parts panel of each step, the list of every part, look-alike parts and alignment rulers.</summary>
    [Collection("Engine")]
    public class PlayerPartsTests
    {
        /// <summary>
        /// Quoted the way the screen dump quotes texts, so it matches the hint only where it shows
        /// as a text.
        /// </summary>
        private const string BagHint = "\"Tap the bag to open it\"";

        /// <summary>
        /// Read through the application instance on each use, so after a restart it reaches the new
        /// app's panel.
        /// </summary>
        private static EopManager Eop => DbixApplication.Instance.DbixUI.EopManager;

        /// <summary>Starts the app on its data folder (registering the set by its code on a first start) and opens the set's paths.</summary>
        private static App OpenPaths(string data, bool first = true)
        {
            var app = new App();
            app.Start(data);
            // A later start on the same folder already has the terms accepted and the set
            // registered, so those steps are skipped and My sets is opened directly.
            if (first)
            {
                app.Execute("tap AcceptButton");
                Assert.True(Host.RunUntil(() => app.State == "Welcome", 10f));
                Phone.RegisterBoat(app);
            }
            Phone.OpenFromMySets(app);
            app.Execute("tap BuildButton");
            Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectsOfType<PathElement>().Any(p => p.SubmodelPath?.PathName == "Deck" && p.isActiveAndEnabled), 20f));
            app.Execute("wait 1");
            return app;
        }

        /// <summary>Opens the Deck path (the first card), whose first step brings bag 1 and a loose part, shows the loose part's snapshot and opens the bag.</summary>
        private static App OpenDeck()
        {
            App app = OpenPaths(Phone.NewDataFolder());
            // #1 picks the first card, the Deck path.
            app.Execute("tap PathElement(Clone)#1/button");
            Assert.True(Host.RunUntil(() => app.Execute("screen").Contains(BagHint), 20f));
            Phone.OpenBag(app);
            Assert.True(Host.RunUntil(() => Eop.State == EopManager.EopState.FULLSCREEN, 10f));
            app.Execute("wait 1");
            return app;
        }

        [Fact]
        public void BagIsShownBeforeItsFirstStepAndTheOpenedBagAndThePartsPanelCollapsedAfterItsShrinkAreKeptAfterARestart()
        {
            string data = Phone.NewDataFolder();
            App app = OpenPaths(data);
            app.Execute("tap PathElement(Clone)#1/button");
            Assert.True(Host.RunUntil(() => app.Execute("screen").Contains(BagHint), 20f));
            Phone.OpenBag(app);
            // The opened bag brings the parts full screen with a part counted x2; once settled the
            // hint is gone and an x1 part shows as well.
            Assert.True(Host.RunUntil(() => Eop.State == EopManager.EopState.FULLSCREEN && app.Execute("screen").Contains("\"x2\""), 10f));
            app.Execute("wait 1");
            string screen = app.Execute("screen");
            Assert.DoesNotContain(BagHint, screen);
            Assert.Contains("\"x1\"", screen);
            // Shrunk, the panel shows its collapse button, which collapses it.
            app.Execute("tap nextStepButton");
            // Next shrinks the panel, which then shows its collapse button; collapsing hides the
            // parts, marks the panel button inactive and keeps the collapse button to restore
            // them.
            Assert.True(Host.RunUntil(() => Eop.State == EopManager.EopState.SMALL && app.Shows("EopCollapseButton"), 10f));
            app.Execute("wait 1");
            app.Execute("tap EopCollapseButton");
            Assert.True(Host.RunUntil(() => !Eop.EopCollapseController.ShowEop && app.Execute("screen").Contains("[eopButton] (inactive)"), 5f));
            Assert.Contains("[EopCollapseButton]", app.Execute("screen"));
            app.Stop();

            // A second start on the same data folder, skipping the terms and registration, checks
            // what the first run stored.
            app = OpenPaths(data, false);
            app.Execute("tap PathElement(Clone)#1/button");
            Assert.True(Host.RunUntil(() => app.Execute("screen").Contains(BagHint), 20f));
            app.Execute("wait 2");
            // A path with loose parts shows its bag again on its first step, even once opened; the parts show full
            // screen, and shrunk, the panel comes back collapsed until its button restores it.
            Assert.Contains(BagHint, app.Execute("screen"));
            // Bag 1 stays recorded as opened even though its hint shows again.
            Assert.True(DbixApplication.Instance.BiProgressTracker.IsBagOpened(1));
            Phone.OpenBag(app);
            Assert.True(Host.RunUntil(() => Eop.State == EopManager.EopState.FULLSCREEN, 10f));
            app.Execute("wait 1");
            app.Execute("tap nextStepButton");
            Assert.True(Host.RunUntil(() => !Eop.EopCollapseController.ShowEop && app.Execute("screen").Contains("[eopButton] (inactive)"), 10f));
            app.Execute("wait 1");
            app.Execute("tap EopCollapseButton");
            // The newline right after the name means the panel button is listed without its
            // inactive mark, so it is active again.
            Assert.True(Host.RunUntil(() => Eop.EopCollapseController.ShowEop && app.Execute("screen").Contains("[eopButton]\n"), 5f));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void ALaterStepShowsItsOwnPartsFullScreenBeforeItPlays()
        {
            App app = OpenDeck();
            // The first Next shrinks the first step's parts; the second brings the next step's own
            // parts full screen while the slider still reads 1 of 3, and only tapping the panel
            // away moves it to 2 of 3.
            app.Execute("tap nextStepButton");
            app.Execute("wait 1");
            app.Execute("tap nextStepButton");
            Assert.True(Host.RunUntil(() => Eop.State == EopManager.EopState.FULLSCREEN, 10f));
            string screen = app.Execute("screen");
            Assert.Contains("\"x1\"", screen);
            Assert.DoesNotContain("\"x2\"", screen);
            Assert.Contains("[stepsSlider] 1 of 3", screen);
            app.Execute("wait 1");
            app.Execute("tap eopButton");
            Assert.True(Host.RunUntil(() => app.Execute("screen").Contains("[stepsSlider] 2 of 3"), 10f));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void TheSliderIsNotDraggedWhileThePartsShowFullScreen()
        {
            App app = OpenDeck();
            app.Execute("drag stepsSlider/handle 200 0");
            app.Execute("wait 1");
            // A drag while the parts show full screen leaves both the slider and the player's
            // zero-based target step on the first step; once Next has shrunk the panel the same
            // drag moves to step 2.
            Assert.Contains("[stepsSlider] 1 of 3", app.Execute("screen"));
            Assert.Equal(0, DbixApplication.Instance.Player.TargetStep);
            app.Execute("tap nextStepButton");
            app.Execute("wait 1");
            app.Execute("drag stepsSlider/handle 200 0");
            Assert.True(Host.RunUntil(() => app.Execute("screen").Contains("[stepsSlider] 2 of 3"), 10f));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void NextWhileTheBagWaitsToBeOpenedLeavesTheBagShownUntilItIsOpened()
        {
            App app = OpenPaths(Phone.NewDataFolder());
            app.Execute("tap PathElement(Clone)#1/button");
            Assert.True(Host.RunUntil(() => app.Execute("screen").Contains(BagHint), 20f));
            app.Execute("tap nextStepButton");
            // Next while the bag waits leaves the hint on screen; only opening the bag leads to
            // the path's first step.
            Assert.Contains(BagHint, app.Execute("screen"));
            Phone.OpenBag(app);
            Assert.True(Host.RunUntil(() => app.Execute("screen").Contains("[stepsSlider] 1 of 3"), 10f));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void ElementListShowsEveryPartOfTheSetWithItsCountAndPartNumberAndBackReturnsToThePaths()
        {
            App app = OpenPaths(Phone.NewDataFolder());
            app.Execute("tap elementsButton");
            // The list counts as ready once six part entries exist in the scene.
            Assert.True(Host.RunUntil(() => UnityEngine.Object.FindObjectsOfType<ElementInfo>().Length == 6, 20f));
            app.Execute("wait 1");
            // Each part's count is shown with its part number under it.
            var lines = app.Execute("screen").Split('\n').Select(line => line.Trim()).ToList();
            // Pairs each line ending in x" (a count such as "4x") with the line after it, its part
            // number, giving "4x" "300121"; the range stops one short of the end so lines[i + 1]
            // always exists, and the ordinal sort frees the check from the on-screen order.
            var parts = Enumerable.Range(0, lines.Count - 1).Where(i => lines[i].EndsWith("x\"", StringComparison.Ordinal))
                .Select(i => lines[i] + " " + lines[i + 1]).OrderBy(part => part, StringComparer.Ordinal);
            // Six entries: five parts counted once and one counted four times.
            Assert.Equal(new[] { "\"1x\" \"300301\"", "\"1x\" \"300401\"", "\"1x\" \"300405\"", "\"1x\" \"301001\"", "\"1x\" \"302021\"", "\"4x\" \"300121\"" }, parts);

            app.Execute("tap ElementListBackButton");
            // Back leaves the list, and no entry is left in the scene.
            Assert.True(Host.RunUntil(() => app.Shows("elementsButton") && !UnityEngine.Object.FindObjectsOfType<ElementInfo>().Any(), 10f));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void LookAlikePartsAndAlignmentRulerOpenFromTheFullscreenPanelAndCloseBackToIt()
        {
            App app = OpenDeck();
            app.Execute("tap ConflictButton");
            // The look-alike widget opens over the full-screen panel with a 2x count and closes
            // when its background is tapped once it has settled.
            Assert.True(Host.RunUntil(() => app.Shows("widgetBackground") && app.Execute("screen").Contains("\"2x\""), 10f));
            app.Execute("wait 3");
            app.Execute("tap widgetBackground");
            Assert.True(Host.RunUntil(() => !ConflictingElementsController.Instance.Visible, 10f));

            // The 4-stud brick measures 3.2 cm: its picture over a ruler marked 0 to 3, then 1.3 inches over one marked 0 to 1.
            app.Execute("tap AlignmentIndicator(Clone)");
            // The centimetre label is polled because it comes up after the tap; the marks are
            // checked only after a further settle.
            Assert.True(Host.RunUntil(() => app.Execute("screen").Contains("\"3.2 cm\""), 10f));
            app.Execute("wait 3");
            string screen = app.Execute("screen");
            Assert.Contains("<brickImage ", screen);
            Assert.All(new[] { "\"0\"", "\"1\"", "\"2\"", "\"3\"" }, mark => Assert.Contains(mark, screen));
            app.Execute("tap unitSelector");
            // Read right after the tap with no wait, so the unit switch must show at once.
            screen = app.Execute("screen");
            Assert.Contains("\"1.3 inches\"", screen);
            Assert.Contains("\"1\"", screen);
            Assert.DoesNotContain("\"2\"", screen);
            Assert.DoesNotContain("\"3.2 cm\"", screen);
            app.Execute("tap eopButton");
            // The panel button closes the ruler and leaves the parts panel shrunk rather than full
            // screen.
            Assert.True(Host.RunUntil(() => Eop.State == EopManager.EopState.SMALL && !app.Shows("unitSelector"), 10f));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void LeavingPathsWhileTheAlignmentMarkersPulseReturnsToThePathsEachTime()
        {
            // A pulse left running over markers that are gone would spin without yielding: the app would hang.
            bool left = System.Threading.Tasks.Task.Run(() =>
            {
                // Runs on a worker task so a hang shows as a timeout: Wait returns false after 90
                // seconds, while an assertion failing inside the task makes Wait throw it wrapped
                // in an AggregateException.
                App app = OpenDeck();
                app.Execute("wait 3");
                // Leaves and reopens the first and then the second card while the markers pulse,
                // then leaves a third time; each return must reach the path list within ten
                // seconds.
                foreach (string card in new[] { "#1", "#2" })
                {
                    app.Execute("tap exitBiButton");
                    Assert.True(Host.RunUntil(() => app.Shows("PathElement(Clone)/button"), 10f));
                    app.Execute("tap PathElement(Clone)" + card + "/button");
                    Assert.True(Host.RunUntil(() => app.Shows("exitBiButton"), 20f));
                    app.Execute("wait 3");
                }
                app.Execute("tap exitBiButton");
                Assert.True(Host.RunUntil(() => app.Shows("PathElement(Clone)/button"), 10f));
                app.Stop();
            }).Wait(TimeSpan.FromSeconds(90));
            // False only when the 90 seconds ran out; the task itself is not cancelled.
            Assert.True(left);
        }
    }
}
