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
            Host.QuietLog = true;
            using var server = Start(Path.Combine(Path.GetTempPath(), "modelgenerator"));
            bool web = args[0].Contains("://");
            var result = Order(new ModelGeneratorService.ModelOrder
            {
                Url = web ? args[0] : Path.GetFullPath(args[0]),
                Method = web ? LoadMethod.WEB : LoadMethod.FILESYSTEM
            });
            if (result == null)
            {
                Console.WriteLine("the model generator did not answer");
                return 1;
            }
            if (result.Value.error != ModelErrorLoadCode.None)
            {
                Console.WriteLine("error: " + result.Value.error);
                return 1;
            }
            Console.WriteLine("model " + result.Value.model.name);
            foreach (SceneBrick brick in result.Value.model.GetComponentsInChildren<SceneBrick>())
            {
                Console.WriteLine($"  {brick.Id} colour {brick.Brick.Parts[0].Surfaces[0].ColorId} at {brick.transform.position}");
            }
            return 0;
        }

        /// <summary>
        /// The host's part: the engine on the shipped resources, the content server stand-in with every host the
        /// generator names mapped to it, and the generator's prefab.
        /// </summary>
        public static ContentServer.Server Start(string persistentDataPath)
        {
            Host.Reset();
            string shipped = AppContext.BaseDirectory;
            Host.SetFolders(persistentDataPath, shipped, shipped, Path.Combine(shipped, "Resources"));
            var server = new ContentServer.Server(ContentServer.Server.DefaultDataFolder);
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
            return server;
        }

        /// <summary>
        /// Starts the generator with its default configuration (Base_ExampleConfig from the resources, bricks from
        /// the web) and places the order: the model or the error code that came back, or null when the generator did
        /// not initialise or gave no answer.
        /// </summary>
        public static (GameObject model, ModelErrorLoadCode error)? Order(ModelGeneratorService.ModelOrder order)
        {
            bool? initialized = null;
            var service = ModelGeneratorService.CreateInstance(new ModelGeneratorConfiguration(), success => initialized = success);
            if (!Host.RunUntil(() => initialized != null, 10f) || initialized == false)
            {
                return null;
            }
            (GameObject model, ModelErrorLoadCode error)? result = null;
            order.FinishedModelCallback = (model, error) => result = (model, error);
            service.PlaceModelOrder(order);
            Host.RunUntil(() => result != null, 30f);
            return result;
        }
    }
}
