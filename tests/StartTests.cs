/*
 * Checks the app's start in a running app: the terms of use panel, the loading progress bar and
 * the Welcome screen. It also checks the retry pop-up when the server is stopped, the policy links
 * on the terms panel, and quitting on denial. Accepted terms are kept in the data folder, so a
 * second start with the same folder skips the panel.
 */
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The start: terms of use, loading and the Welcome screen, driven as the program does.</summary>
    [Collection("Engine")]
    public class StartTests
    {
        [Fact]
        public void AcceptedTermsLoadToWelcomeAndAreNotAskedAgain()
        {
            string data = Phone.NewDataFolder();
            var app = new App();
            app.Start(data);
            Assert.True(app.Shows("TermsOfUsePanel/AcceptButton"));
            app.Execute("tap AcceptButton");
            bool sawProgress = false;
            // sawProgress keeps any sighting of the bar, so the wait succeeds only if it showed
            // before Welcome, even if it had gone by then.
            Assert.True(Host.RunUntil(() => (sawProgress |= app.Shows("SplashProgressBar/FullBar/Progress")) && app.State == "Welcome", 10f));
            Assert.Empty(Host.Exceptions);
            app.Stop();

            app = new App();
            app.Start(data);
            // A second start on the same folder must not ask for the terms again.
            Assert.False(app.Shows("TermsOfUsePanel"));
            Assert.True(Host.RunUntil(() => app.State == "Welcome", 10f));
            app.Stop();
        }

        [Fact]
        public void WithoutTheServerTheRetryPopUpShowsAndRetryReachesWelcome()
        {
            var app = new App();
            // The server is stopped before Start, so loading after Accept fails.
            app.Execute("server stop");
            app.Start(Phone.NewDataFolder());
            app.Execute("tap AcceptButton");
            Assert.True(Host.RunUntil(() => app.Shows("NoInternetPopUp/RetryButton"), 10f));
            // No state has been entered while the pop-up is shown.
            Assert.Null(app.State);
            app.Execute("server start");
            app.Execute("tap RetryButton");
            Assert.True(Host.RunUntil(() => app.State == "Welcome", 10f));
            Assert.False(app.Shows("NoInternetPopUp"));
            app.Stop();
        }

        [Fact]
        public void TheTermsOfUseLinksOpenTheirPoliciesInChineseAndATapBesideThemOpensNothing()
        {
            var app = new App();
            app.Start(Phone.NewDataFolder());
            // A quoted argument taps the link with that wording on the terms panel.
            app.Execute("tap \"legal notice\"");
            string legal = app.Execute("screen");
            Assert.Contains("\"法律声明\"", legal);
            Assert.Contains("本应用及其内容用于帮助您拼搭您的套装。", legal);
            app.Execute("tap CloseButton");
            Assert.False(app.Shows("PolicyPanel"));
            app.Execute("tap \"privacy policy\"");
            Assert.Contains("\"隐私政策\"", app.Execute("screen"));
            app.Execute("tap CloseButton");
            // A tap on the text beside the links must not open a policy.
            app.Execute("tap \"Read our\"");
            Assert.False(app.Shows("PolicyPanel"));
            app.Execute("tap AcceptButton");
            Assert.True(Host.RunUntil(() => app.State == "Welcome", 10f));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void DenyingTheTermsQuits()
        {
            var app = new App();
            app.Start(Phone.NewDataFolder());
            // The tap command's output reports the quit, and App.Quit must agree.
            Assert.Contains("the app quit", app.Execute("tap DenyButton"));
            Assert.True(app.Quit);
            app.Stop();
        }
    }
}
