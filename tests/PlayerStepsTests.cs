using System;
using System.IO;
using System.Linq;
using LEGO.DBIX;
using LEGO.DBIX.UI;
using Player;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    [Collection("Engine")]
    public class PlayerStepsTests
    {
        private readonly ITestOutputHelper output;

        public PlayerStepsTests(ITestOutputHelper output)
        {
            this.output = output;
        }

        private static PathElement PathCard(string name) =>
            UnityEngine.Object.FindObjectsOfType<PathElement>().FirstOrDefault(p => p.SubmodelPath?.PathName == name);

        private static Slider StepSlider() =>
            UnityEngine.Object.FindObjectsOfType<Slider>().FirstOrDefault(s => s.name == "stepsSlider");

        [Fact]
        public void Scratch()
        {
            var app = new App();
            app.Start(Path.Combine(Path.GetTempPath(), "dbix-" + Guid.NewGuid().ToString("N")));
            app.Execute("tap AcceptButton");
            Assert.True(Host.RunUntil(() => app.State == "Welcome", 10f));
            LEGO.CollectAndBuild.DBIXIntegrationManager.Instance.StartDBIX("30101", "");
            Assert.True(Host.RunUntil(() => PathCard("Hull") != null && PathCard("Mast") != null, 20f));
            output.WriteLine(app.Execute("tap " + Path.Combine(PathCard("Mast").name, "button")));
            Host.RunUntil(() => StepSlider() != null && StepSlider().IsActive(), 20f);
            output.WriteLine(app.Execute("screen"));
            foreach (string c in new[] { "tap nextStepButton", "wait 3", "screen", "tap nextStepButton", "wait 3", "screen", "tap prevStepButton", "wait 3", "screen" })
            {
                output.WriteLine("> " + c);
                output.WriteLine(app.Execute(c));
                var pl = DbixApplication.Instance.Player;
                output.WriteLine($"target {pl.TargetStep} current {pl.CurrentStep} eop {DbixApplication.Instance.DbixUI.EopManager.State} anim {DbixApplication.Instance.DbixUI.EopManager.IsAnimating} exc {Host.Exceptions.Count}");
            }
            foreach (var e in Host.Exceptions.Take(10))
                output.WriteLine(e.ToString());
            app.Stop();
        }
    }
}
