/*
 * Drives the settings screen in a running app. StartAtSettings reaches Welcome, accepting the
 * terms only on a first start, then opens Settings. One test switches to Chinese and back,
 * checking texts, toggle states and the culture sent with the catalogue's theme request. Another
 * switches language while the catalogue opens and checks its themes still appear. The sound test
 * reuses one data folder across two starts to show the setting is kept.
 */
using System.Linq;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The settings screen: language, policies and sound, driven as the program does.</summary>
    [Collection("Engine")]
    public class SettingsTests
    {
        private static App StartAtSettings(string data, bool firstStart)
        {
            var app = new App();
            app.Start(data);
            // On a restart with the same data the terms were already accepted, so no Accept tap is
            // made.
            if (firstStart)
                app.Execute("tap AcceptButton");
            Assert.True(Host.RunUntil(() => app.State == "Welcome", 10f));
            app.Execute("tap SettingsButton");
            return app;
        }

        [Fact]
        public void ChineseChangesTheTextsAndTheCatalogueCultureAndEnglishRestoresThem()
        {
            var app = StartAtSettings(Phone.NewDataFolder(), true);
            app.Execute("tap Chinese");
            string screen = app.Execute("screen");
            Assert.Contains("\"设置\"", screen);
            Assert.Contains("\"声音\"", screen);
            // The dump shows each toggle's name in brackets with its state, so exactly one
            // language is on.
            Assert.Contains("[Chinese] on", screen);
            Assert.Contains("[English] off", screen);

            app.Execute("tap CatalogButton");
            // After the switch the catalogue must ask the server for its themes in the zh-cn
            // culture.
            Assert.True(Host.RunUntil(() => app.Server.Requests.Any(r => r.Contains("/content/themes?culture=zh-cn")), 10f));

            app.Execute("tap SettingsButton");
            app.Execute("tap English");
            app.Execute("tap PrivacyPolicyButton");
            screen = app.Execute("screen");
            Assert.Contains("\"Privacy policy\"", screen);
            Assert.Contains("anonymous device number", screen);
            // Switching back to English must leave no Chinese text on the policy screen.
            Assert.DoesNotContain("声音", screen);
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void AChangeOfLanguageWhileTheCatalogueSetsUpStillShowsItsThemes()
        {
            var app = StartAtSettings(Phone.NewDataFolder(), true);
            app.Execute("tap Chinese");
            app.Execute("tap CatalogButton");
            // Settings is reopened right after the catalogue tap, so the language changes while
            // the catalogue may still be setting up.
            app.Execute("tap SettingsButton");
            app.Execute("tap English");
            app.Execute("tap CatalogButton");
            Assert.True(Host.RunUntil(() => app.Shows("ThemeButton2"), 10f));
            Assert.Contains("Harbour Town", app.Execute("screen"));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void SoundOffSurvivesARestartAndSilencesTheToggleSounds()
        {
            string data = Phone.NewDataFolder();
            var app = StartAtSettings(data, true);
            // With sound on, a toggle tap reports its click clip in the command output.
            Assert.Contains("sound: clickClip", app.Execute("tap Chinese"));
            app.Execute("tap SoundSwitch");
            Assert.DoesNotContain("sound:", app.Execute("tap English"));
            app.Stop();

            // The same folder is reused, so the setting stored by the first run is read back.
            app = StartAtSettings(data, false);
            Assert.Contains("[SoundSwitch] off", app.Execute("screen"));
            Assert.DoesNotContain("sound:", app.Execute("tap Chinese"));
            app.Stop();
        }
    }
}
