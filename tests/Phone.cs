using System;
using System.IO;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The steps the player's tests share: a fresh phone past the terms of use, the boat set registered by its
    /// code, and its product page opened from My sets.</summary>
    internal static class Phone
    {
        public static App StartAccepted()
        {
            var app = new App();
            app.Start(Path.Combine(Path.GetTempPath(), "dbix-" + Guid.NewGuid().ToString("N")));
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

        public static App OpenBoatPage()
        {
            App app = StartAccepted();
            RegisterBoat(app);
            OpenFromMySets(app);
            return app;
        }
    }
}
