using System;
using System.IO;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Model;
using UnityEngine;

namespace ModelGeneratorExample
{
    /// <summary>
    /// The host's part of the model generator: it starts the content server stand-in for the generator's downloads,
    /// registers the generator's prefab, orders the model of the LXFML file or URL given and prints its bricks (part,
    /// colour, position) or the error code that came back.
    /// <c>dotnet run --project example/ModelGenerator -- example/ModelGenerator/tower.lxfml</c>
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: ModelGenerator <LXFML file or URL>");
                return 2;
            }
            Host.Reset();
            Host.QuietLog = true;
            string shipped = AppContext.BaseDirectory;
            Host.SetFolders(Path.Combine(Path.GetTempPath(), "modelgenerator"), shipped, shipped, Path.Combine(shipped, "Resources"));
            using var server = new ContentServer.Server(ContentServer.Server.DefaultDataFolder);
            server.Start();
            foreach (var host in ContentServer.Server.HostPrefixes)
            {
                Host.MapHost(host.Key, server.BaseUrl + host.Value);
            }
            Host.RegisterResource("ModelSDK/LEGOModelGenerator", Host.BuildAsset(() =>
            {
                var prefab = new GameObject("LEGOModelGenerator");
                prefab.AddComponent<ModelGenerator>();
                prefab.AddComponent<ModelGeneratorService>();
                return prefab;
            }));
            Host.RegisterResource("LEGOMaterials/1", new Material(Shader.Find("Standard")));

            // The default configuration: Base_ExampleConfig_LIVE from the resources, bricks from the web.
            bool? initialized = null;
            var service = ModelGeneratorService.CreateInstance(new ModelGeneratorConfiguration(), success => initialized = success);
            if (!Host.RunUntil(() => initialized != null, 10f) || initialized == false)
            {
                Console.WriteLine("the model generator did not initialise");
                return 1;
            }

            bool web = args[0].Contains("://");
            (GameObject model, ModelErrorLoadCode error)? result = null;
            service.PlaceModelOrder(new ModelGeneratorService.ModelOrder
            {
                Url = web ? args[0] : Path.GetFullPath(args[0]),
                Method = web ? LoadMethod.WEB : LoadMethod.FILESYSTEM,
                FinishedModelCallback = (model, error) => result = (model, error)
            });
            Host.RunUntil(() => result != null, 30f);
            if (result?.error != ModelErrorLoadCode.None)
            {
                Console.WriteLine("error: " + (result?.error.ToString() ?? "no answer"));
                return 1;
            }
            Console.WriteLine("model " + result.Value.model.name);
            foreach (SceneBrick brick in result.Value.model.GetComponentsInChildren<SceneBrick>())
            {
                Console.WriteLine($"  {brick.Id} colour {brick.Brick.Parts[0].Surfaces[0].ColorId} at {brick.transform.position}");
            }
            return 0;
        }
    }
}
