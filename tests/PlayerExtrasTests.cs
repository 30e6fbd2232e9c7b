/*
 * Drives the player's extras end to end through the shared phone steps: each test opens the boat
 * set's choose-path screen, enters a path by clicking its card's button, then taps the app's named
 * controls and waits on them while the engine runs. Path cards, the survey card and video players
 * are looked up afresh in the live scene on every call, so a lookup gives null while a screen is
 * still loading, and the RunUntil waits poll for that. Each test ends by checking that no
 * exception was logged and then stops the app.
 */
using System;
using System.Linq;
using LEGO.DBIX;
using LEGO.DBIX.UI;
using Player;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The player's extras: the path-complete video, the survey behind the parental gate, the settings menu and the sound setting.</summary>
    [Collection("Engine")]
    public class PlayerExtrasTests
    {
        /// <summary>The app started on a fresh phone, with the boat set registered and its choose-path screen open.</summary>
        private static App OpenBoat()
        {
            App app = Phone.OpenBoatPage();
            app.Execute("tap BuildButton");
            // Polls for up to 20 seconds until an active Hull card that is not a survey card
            // exists, so the returned app is ready for a card to be clicked.
            Assert.True(Host.RunUntil(() => PathCard("Hull") != null, 20f));
            return app;
        }

        /// <summary>
        /// Matches by the card's path name and skips survey cards and inactive ones, so a card
        /// still in the scene but hidden does not count; null while no such card exists.
        /// </summary>
        private static PathElement PathCard(string name) =>
            UnityEngine.Object.FindObjectsOfType<PathElement>().FirstOrDefault(p => p.SubmodelPath?.PathName == name && !(p is NpsElement) && p.isActiveAndEnabled);

        /// <summary>
        /// The first active survey card, or null; the survey test uses null to see that the card
        /// has gone.
        /// </summary>
        private static NpsElement SurveyCard() => UnityEngine.Object.FindObjectsOfType<NpsElement>().FirstOrDefault(p => p.isActiveAndEnabled);

        /// <summary>
        /// Finds a video player by an ordinal prefix match on its parent object's name, so
        /// "StepsVideoPlayer" and "NpsVideoPlayer" tell the path video from the survey video; null
        /// when none is in the scene.
        /// </summary>
        private static MediaPlayer Video(string player) =>
            UnityEngine.Object.FindObjectsOfType<MediaPlayer>().FirstOrDefault(m => m.transform.parent.name.StartsWith(player, StringComparison.Ordinal));

        private static void OpenPath(App app, string name)
        {
            // Clicks the card's child named button and checks that the click landed; the path
            // counts as open once its exit button shows.
            Assert.True(Host.Click(PathCard(name).transform.Find("button").gameObject));
            Assert.True(Host.RunUntil(() => app.Shows("exitBiButton"), 20f));
        }

        /// <summary>Opens the path from its card and steps to its last step.</summary>
        private static void BuildPath(App app, string name)
        {
            OpenPath(app, name);
            // Taps Next at most ten times, two seconds apart, stopping as soon as the
            // path-complete button shows; the assertion after the loop fails for a path that needs
            // more taps.
            for (int i = 0; i < 10 && !app.Shows("pathCompleteButton"); i++)
            {
                app.Execute("tap nextStepButton");
                Host.RunFor(2f);
            }
            Assert.True(app.Shows("pathCompleteButton"));
        }

        [Fact]
        public void CompletingAPathPlaysItsVideoAndThenReturnsToThePaths()
        {
            App app = OpenBoat();
            BuildPath(app, "Hull");
            // The exit button is on screen right after the last step and must go away by itself
            // within 15 seconds.
            Assert.Contains("[ExitButton]", app.Execute("screen"));
            Assert.True(Host.RunUntil(() => !app.Shows("ExitButton"), 15f));

            app.Execute("tap pathCompleteButton");
            MediaPlayer video = Video("StepsVideoPlayer");
            bool finished = false;
            // The flag is or-ed, so it latches on the first finished event and later events cannot
            // clear it.
            video.Events.AddListener((player, happened, error) => finished |= happened == MediaPlayerEvent.EventType.FinishedPlaying);
            Assert.True(Host.RunUntil(() => video.Control.IsPlaying(), 5f));
            Assert.Contains("[closeButton]", app.Execute("screen"));
            Assert.True(Host.RunUntil(() => finished, 5f));

            // Closing the video and tapping path-complete again leads back to the path list, where
            // the Hull card reads as completed.
            app.Execute("tap closeButton");
            app.Execute("tap pathCompleteButton");
            Assert.True(Host.RunUntil(() => PathCard("Hull") != null, 10f));
            Assert.True(PathCard("Hull").Completed);
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void SurveyOpensOnlyBehindTheParentalGateAndIsNotOfferedAgain()
        {
            App app = OpenBoat();
            BuildPath(app, "Hull");
            app.Execute("tap exitBiButton");
            // Leaving the finished path brings up the survey card.
            Assert.True(Host.RunUntil(() => SurveyCard() != null, 10f));

            Assert.True(Host.Click(SurveyCard().transform.Find("button").gameObject));
            Assert.True(Host.RunUntil(() => Video("NpsVideoPlayer").Control.IsPlaying(), 5f));
            app.Execute("tap nextButton");
            app.Execute("tap imAParentButton");
            // A wrong answer closes the gate and opens no link.
            Answer(app, false);
            Assert.Empty(Host.OpenedUrls);

            app.Execute("tap previousButton");
            app.Execute("tap imAParentButton");
            // Previous brings the gate back; the right answer then opens exactly one link, after
            // which the survey card goes and the progress tracker records the survey as done.
            Answer(app, true);
            Assert.Equal("https://survey.medallia.com/?legoproduct&sku=30101&instplus=1&parentapp=Player&lang=en", Host.OpenedUrls.Single());
            Assert.True(Host.RunUntil(() => SurveyCard() == null, 5f));
            Assert.True(DbixApplication.Instance.BiProgressTracker.IsNpsCompleted());
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void AStepWithTwoVariantsOffersTheOtherOneAndSwapsTheModelToIt()
        {
            App app = OpenBoat();
            OpenPath(app, "Mast");
            // Steps through the Mast path until the swap offer shows, at most ten taps two seconds
            // apart.
            for (int i = 0; i < 10 && !app.Shows("showSwapButton"); i++)
            {
                app.Execute("tap nextStepButton");
                Host.RunFor(2f);
            }
            string screen = app.Execute("screen");
            // The offer shows on step 3 of 4, and the swap button itself stays hidden until the
            // offer is tapped.
            Assert.Contains("[stepsSlider] 3 of 4", screen);
            Assert.DoesNotContain("[doSwapButton]", screen);
            app.Execute("tap showSwapButton");
            app.Execute("tap doSwapButton");
            // After the swap the player shows view 1; stepping back hides the offer and returns to
            // view 0.
            Assert.Equal(1, DbixApplication.Instance.Player.GetCurrentView());
            app.Execute("tap closeButton");
            app.Execute("tap prevStepButton");
            Assert.True(Host.RunUntil(() => !app.Shows("showSwapButton"), 5f));
            Assert.Equal(0, DbixApplication.Instance.Player.GetCurrentView());
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void ARightVsWrongStepShowsBothSnapshotsAndKeepsTheStepButtonsLockedUntilItsPanelHasFadedIn()
        {
            App app = OpenBoat();
            OpenPath(app, "Deck");
            // The Deck's first step brings its bag.
            Phone.OpenBag(app);
            // Opening the bag leaves the first step's parts full screen; tapping the panel away
            // lets Next reach the right-versus-wrong step.
            Assert.True(Host.RunUntil(() => DbixApplication.Instance.DbixUI.EopManager.State == LEGO.DBIX.UI.EOP.EopManager.EopState.FULLSCREEN, 10f));
            app.Execute("tap eopButton");
            Phone.Next(app);
            Assert.True(Host.RunUntil(() => app.Shows("imageWrong"), 5f));
            Assert.Contains("<imageRight 1920x544>", app.Execute("screen"));
            Assert.DoesNotContain("[exitBiButton]", app.Execute("screen"));
            // Checked as soon as the wrong snapshot appears: Prev and Next are still locked then,
            // and the lock must lift within five seconds, once the panel has faded in.
            Assert.True(InputManager.Instance.LockedZone.HasFlag(InputManager.Zone.PREVNEXT));
            Assert.True(Host.RunUntil(() => !InputManager.Instance.LockedZone.HasFlag(InputManager.Zone.PREVNEXT), 5f));
            app.Execute("tap prevStepButton");
            Assert.True(Host.RunUntil(() => !app.Shows("imageWrong") && app.Shows("exitBiButton"), 5f));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        /// <summary>Types the answer to the gate's question, or a wrong one of as many digits, and waits for the gate to close.</summary>
        private static void Answer(App app, bool right)
        {
            // Reads the active question text, split on spaces into a number, an operator and a
            // number: "12 x 3" gives 12, "x" and 3.
            string[] question = UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshProUGUI>()
                .Single(t => t.name == "problemText" && t.isActiveAndEnabled).text.Split(' ');
            int left = int.Parse(question[0]), by = int.Parse(question[2]);
            // Any operator other than x is taken as integer division: "12 / 3" gives 4.
            int answer = question[1] == "x" ? left * by : left / by;
            // A wrong answer keeps the digit count: 36 becomes 35, but 10 becomes 11 rather than
            // 9, and 0 becomes 1 rather than -1.
            app.Execute("type AnswerField " + (right ? answer : answer % 10 == 0 ? answer + 1 : answer - 1));
            Assert.True(Host.RunUntil(() => !app.Shows("AnswerField"), 3f));
        }

        [Fact]
        public void TheBackKeyLeavesThePathOnceTheSettingsMenuIsShut()
        {
            App app = OpenBoat();
            OpenPath(app, "Hull");
            app.Execute("wait 1");
            // Next first takes the parts panel out of full screen, whose own back action would come first.
            app.Execute("tap nextStepButton");
            app.Execute("wait 1");
            app.Execute("tap moreSettingsButton");
            // The menu opens with sound on; a second tap on its button closes it, so the back key
            // then reaches the path and leads to the path list.
            Assert.Contains("[soundButton] on", app.Execute("screen"));
            app.Execute("tap moreSettingsButton");
            Assert.DoesNotContain("[soundButton]", app.Execute("screen"));
            app.Execute("back");
            // The screen dump is the assertion's message when the path list does not come back.
            Assert.True(Host.RunUntil(() => PathCard("Hull") != null, 10f), app.Execute("screen"));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void SoundTurnedOffInThePlayerStaysOffInTheApp()
        {
            App app = OpenBoat();
            OpenPath(app, "Hull");
            app.Execute("tap moreSettingsButton");
            app.Execute("tap soundButton");
            // Sound off shows at once in the menu; Next's output then holds no sound entry.
            Assert.Contains("[soundButton] off", app.Execute("screen"));
            app.Execute("tap moreSettingsButton");
            Assert.DoesNotContain("sound:", app.Execute("tap nextStepButton"));
            app.Execute("tap exitBiButton");
            Assert.True(Host.RunUntil(() => PathCard("Hull") != null, 10f));
            app.Execute("tap backButton");
            Assert.True(Host.RunUntil(() => app.State == "ProductDetails" && app.Shows("BuildButton"), 10f));

            app.Execute("tap SettingsButton");
            // In the app's own settings a tap plays no sound and the switch reads off, so the
            // player's setting carried over.
            Assert.DoesNotContain("sound:", app.Execute("tap Chinese"));
            Assert.Contains("[SoundSwitch] off", app.Execute("screen"));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }
    }
}
