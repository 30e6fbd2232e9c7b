using System;
using System.IO;
using System.Linq;
using LEGO.DBIX;
using LEGO.DBIX.UI;
using LEGO.DBIX.UI.EOP;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The steps the tests share: a fresh data folder, a fresh phone past the terms of use, the boat set
    /// registered by its code, its product page opened from My sets, Next with the parts shown full screen, a path's card
    /// and the opening of a bag.</summary>
    internal static class Phone
    {
        public static string NewDataFolder() => Path.Combine(Path.GetTempPath(), "dbix-" + Guid.NewGuid().ToString("N"));

        public static App StartAccepted(string serverData = null)
        {
            var app = new App(serverData);
            app.Start(NewDataFolder());
            app.Execute("tap AcceptButton");
            Assert.True(Host.RunUntil(() => app.State == "Welcome", 10f));
            return app;
        }

        public static void RegisterBoat(App app)
        {
            app.Execute("tap CameraButton");
            app.Execute("wait 1");
            app.Execute("qr " + Path.Combine("Data", "dbix", "ferry_qr.png"));
            Assert.True(Host.RunUntil(() => app.State == "Confirmation", 10f));
            app.Execute("wait 1");
            app.Execute("tap BackButton");
        }

        public static void OpenFromMySets(App app)
        {
            Assert.True(Host.RunUntil(() => app.Shows("HomeButton"), 10f));
            app.Execute("tap HomeButton");
            Assert.True(Host.RunUntil(() => app.Shows("CategoryButton(Clone)"), 10f));
            app.Execute("tap CategoryButton(Clone)");
            Assert.True(Host.RunUntil(() => app.Shows("BuildButton"), 10f));
        }

        public static App OpenBoatPage(string serverData = null)
        {
            App app = StartAccepted(serverData);
            RegisterBoat(app);
            OpenFromMySets(app);
            return app;
        }

        /// <summary>
        /// Next as a user taps it once the player has settled, with each step's parts shown full screen before the
        /// step plays: the parts that come up are tapped away, and the step plays.
        /// </summary>
        public static void Next(App app)
        {
            BiPlayer player = DbixApplication.Instance.Player;
            EopManager eop = DbixApplication.Instance.DbixUI.EopManager;
            app.Execute("wait 1");
            app.Execute("tap nextStepButton");
            Assert.True(Host.RunUntil(() => eop.State == EopManager.EopState.FULLSCREEN || player.CurrentStep == player.TargetStep, 10f));
            if (eop.State == EopManager.EopState.FULLSCREEN)
            {
                app.Execute("wait 1");
                app.Execute("tap eopButton");
            }
        }

        public static PathElement PathCard(string name) =>
            UnityEngine.Object.FindObjectsOfType<PathElement>().FirstOrDefault(p => p.SubmodelPath?.PathName == name);

        /// <summary>Taps the bag shown, which played its sound as it appeared: the first tap brings the loose part's snapshot beside it, the second opens the bag.</summary>
        public static void OpenBag(App app)
        {
            app.Execute("wait 1");
            Assert.Contains("bagAppearClip", Host.PlayedSounds);
            app.Execute("tap");
            Assert.True(Host.RunUntil(() => app.Execute("screen").Contains("\"1x\""), 10f));
            Assert.IsType<RenderTexture>(UnityEngine.Object.FindObjectOfType<LooseBrickImage>().GetComponentInChildren<UnityEngine.UI.RawImage>().texture);
            app.Execute("tap");
        }
    }
}
