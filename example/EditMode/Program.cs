using System;
using System.IO;
using System.Linq;
using LEGO.DBIX;
using LEGO.DBIX.UI;
using UnityEngine;

namespace EditMode
{
    /// <summary>
    /// The host's part of the player's edit mode: it opens set 30101 from My sets with edit mode on, runs the
    /// pay-attention wizard on the first step of the Hull path to its end, and prints the log and what the wizard
    /// wrote into the step's data. <c>dotnet run --project example/EditMode</c>
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            var app = new Player.App();
            Console.Write(app.Start(Path.Combine(Path.GetTempPath(), "editmode-" + Guid.NewGuid().ToString("N"))));
            Run(app, "tap AcceptButton", "wait 2", "tap CatalogButton", "tap ThemeButton1", "tap CategoryButton(Clone)",
                "tap AddToMySetsButton", "tap BackButton", "tap HomeButton", "tap CategoryButton(Clone)", "tap BuildButton");

            // The caller's part: edit mode is on for the set being opened, before the player builds its screens.
            Host.RunUntil(() => DbixApplication.Instance != null, 10f);
            DbixApplication.Instance.EditMode = true;

            Host.RunUntil(() => Card("Hull") != null, 20f);
            Host.Click(Card("Hull").transform.Find("button").gameObject);
            Host.RunUntil(() => app.Shows("stepsSlider"), 20f);
            Run(app, "wait 2", "tap nextStepButton");  // Next closes the full-screen list of the step's parts
            Host.RunUntil(() => DbixApplication.Instance.Player.CurrentStepInfo.Parent != null, 10f);
            Host.QuietLog = false;
            Run(app, "tap EditButton", "tap PayAttentionButton", "screen", "tap NextButton", "tap ImportantPartButton(Clone)",
                "hold TouchCapturePanel 0.1", "tap NextButton", "tap NextButton", "tap NextButton", "tap NextButton", "screen");
            Host.QuietLog = true;

            StepInfo step = DbixApplication.Instance.Player.CurrentStepInfo;
            Console.WriteLine("step " + (step.Index + 1) + " data: " + JsonUtility.ToJson(step.MiscData));
            app.Stop();
            return step.MiscData?.payAttention != null ? 0 : 1;
        }

        private static PathElement Card(string path) =>
            UnityEngine.Object.FindObjectsOfType<PathElement>().FirstOrDefault(p => p.SubmodelPath?.PathName == path);

        private static void Run(Player.App app, params string[] commands)
        {
            foreach (string command in commands)
            {
                Console.WriteLine("> " + command);
                Console.Write(app.Execute(command));
            }
        }
    }
}
