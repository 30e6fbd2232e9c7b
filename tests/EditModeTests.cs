/*
 * Runs the player on set 30101, drives the pay-attention wizard in edit mode and reads what it
 * wrote into the current step. OpenPath reaches a path's first step through a fixed command script
 * and sets EditMode on the player instance as soon as it exists, before any path is opened. It
 * then clicks the path card's button directly through Host. Step reads the player's current step
 * on every use, so each assertion sees the step reached by the latest Next. The cases cover a
 * complete wizard run, a cancel together with a skipped button choice, and the hidden edit button
 * when edit mode is off.
 */
using LEGO.DBIX;
using LEGO.ModelSDK.Model;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The player's edit mode: the host turns it on for a set and the pay-attention wizard writes into the step's data.</summary>
    [Collection("Engine")]
    public class EditModeTests
    {
        /// <summary>
        /// Opens set 30101 from My sets at the first step of a path (Next closing the full-screen list of its parts),
        /// with edit mode on or off as the host chose.
        /// </summary>
        private static App OpenPath(string path, bool editMode)
        {
            var app = new App();
            app.Start(Phone.NewDataFolder());
            // Accepts the terms, adds the first set of the second theme to My sets, opens it from
            // Home and starts building; the commands run back to back.
            Run(app, "tap AcceptButton", "wait 2", "tap CatalogButton", "tap ThemeButton1", "tap CategoryButton(Clone)",
                "tap AddToMySetsButton", "tap BackButton", "tap HomeButton", "tap CategoryButton(Clone)", "tap BuildButton");
            Assert.True(Host.RunUntil(() => DbixApplication.Instance != null, 10f));
            // Set before a path is chosen, so the step screens open already in the chosen mode.
            DbixApplication.Instance.EditMode = editMode;
            Assert.True(Host.RunUntil(() => Phone.PathCard(path) != null, 20f));
            // The card is found by path name and its child "button" is clicked through Host.
            Host.Click(Phone.PathCard(path).transform.Find("button").gameObject);
            Assert.True(Host.RunUntil(() => app.Shows("stepsSlider"), 20f));
            Run(app, "wait 2", "tap nextStepButton");
            // A non-null Parent shows that the player has a current step loaded.
            Assert.True(Host.RunUntil(() => Step.Parent != null, 10f));
            return app;
        }

        private static StepInfo Step => DbixApplication.Instance.Player.CurrentStepInfo;

        private static void Run(App app, params string[] commands)
        {
            foreach (string command in commands)
            {
                app.Execute(command);
            }
        }

        [Fact]
        public void OnTheFlagsMountingStepTheWizardWritesAFocusAreaAGhostedBrickAndItsWidgetIntoTheStep()
        {
            App app = OpenPath("Mast", true);
            Phone.Next(app);
            // The wizard is only started once the current step is a mounting step.
            Assert.True(Host.RunUntil(() => Step.IsMountingStep, 10f));
            Run(app, "tap EditButton", "tap PayAttentionButton");
            Assert.Contains("\"Frame the part to look at\"", app.Execute("screen"));
            // Turns on focus, picks focus selection mode, then taps once with no target name; the
            // next line does the same for brick visibility.
            Run(app, "tap focusToggle", "tap focusSelectionMode", "tap");
            Run(app, "tap visibilityToggle", "tap brickSelectionMode", "tap");
            app.Execute("tap ghostButton");
            Assert.Contains("\"Ghosted\"", app.Execute("screen"));
            Run(app, "tap NextButton", "tap ImportantPartButton(Clone)", "hold TouchCapturePanel 0.1", "tap NextButton", "tap NextButton");
            Assert.Contains("\"Place the window\"", app.Execute("screen"));
            app.Execute("tap NextButton");
            // Nothing is written before the last Next: MiscData is still null on the page before
            // it.
            Assert.Null(Step.MiscData);
            app.Execute("tap NextButton");

            var written = Step.MiscData.payAttention;
            // Same instance: the step's PayAttention returns the object stored in MiscData.
            Assert.Same(Step.PayAttention, written);
            Assert.Equal(SceneBrickVisibility.Ghosted, Assert.Single(written.mainView.bricks).visibility);
            Assert.Single(written.mainViewFocusAreas.focusArea);
            // 0 is the prefab of the ImportantPartButton clone tapped earlier; the skipped choice
            // in the next test gives -1.
            Assert.Equal(0, written.buttonPrefabId);
            Assert.True(written.widgetPositionInWorldSpace);
            Assert.True(written.isWindowLinkedToButton);
            // The wizard has closed after writing.
            Assert.False(app.Shows("NextButton"));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void BackOnTheFirstPageCancelsAndNextPastTheButtonChoiceLeavesNoButton()
        {
            App app = OpenPath("Hull", true);
            // Previous on the wizard's first page cancels it, and the step is left without data.
            Run(app, "tap EditButton", "tap PayAttentionButton", "tap PreviousButton");
            Assert.False(app.Shows("NextButton"));
            Assert.Null(Step.MiscData);

            Run(app, "tap EditButton", "tap PayAttentionButton", "tap NextButton", "tap NextButton");
            Assert.Contains("\"The window shows the framed view\"", app.Execute("screen"));
            Run(app, "tap NextButton", "tap NextButton", "tap NextButton");
            // With no button chosen, buttonPrefabId is -1 and the window is not linked to a
            // button.
            Assert.Equal(-1, Step.MiscData.payAttention.buttonPrefabId);
            Assert.False(Step.MiscData.payAttention.isWindowLinkedToButton);
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void WithEditModeOffTheEditButtonStaysHidden()
        {
            App app = OpenPath("Hull", false);
            Assert.False(app.Shows("EditButton"));
            app.Stop();
        }
    }
}
