using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Model;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ModelGeneratorTests : IDisposable
{
    private static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data", "modelgen");

    private readonly HttpListener _server = new HttpListener();
    private readonly string _baseUrl;

    public ModelGeneratorTests()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _baseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
        probe.Stop();
        _server.Prefixes.Add(_baseUrl + "/");
        _server.Start();
        Task.Run(Serve);

        Host.Reset();
        var temp = Path.Combine(Path.GetTempPath(), "modelgen-tests");
        Host.SetFolders(temp, temp, temp, Path.Combine(DataFolder, "Resources"));
        Host.MapHost("assets.example", _baseUrl);
        Host.RegisterResource("ModelSDK/LEGOModelGenerator", Host.BuildAsset(() =>
        {
            var prefab = new GameObject("LEGOModelGenerator");
            prefab.AddComponent<ModelGenerator>();
            prefab.AddComponent<ModelGeneratorService>();
            return prefab;
        }));
        Host.RegisterResource("LEGOMaterials/1", new Material(Shader.Find("Standard")));
    }

    public void Dispose() => _server.Close();

    /// <summary>
    /// Files of the data folder by path; /bricks/{id} is a bundle holding the brick's geometry as the asset "{id}".
    /// </summary>
    private async Task Serve()
    {
        while (_server.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _server.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            var path = context.Request.Url.AbsolutePath;
            var file = Path.Combine(DataFolder, path.TrimStart('/'));
            byte[] body = null;
            if (path.StartsWith("/bricks/"))
            {
                body = BrickBundle(path.Substring("/bricks/".Length));
            }
            else if (File.Exists(file))
            {
                body = File.ReadAllBytes(file);
            }
            context.Response.StatusCode = body == null ? 404 : 200;
            await context.Response.OutputStream.WriteAsync(body ?? Array.Empty<byte>());
            context.Response.Close();
        }
    }

    private static byte[] BrickBundle(string id)
    {
        var memory = new MemoryStream();
        using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
        using (var writer = new StreamWriter(zip.CreateEntry(id + ".prefab.json").Open()))
        {
            writer.Write("{\"name\": \"" + id + "\", \"children\": [{\"name\": \"Shell\", " +
                "\"mesh\": {\"vertices\": [0,0,0, 1,0,0, 0,1,0], \"triangles\": [0,1,2]}}]}");
        }
        return memory.ToArray();
    }

    private static ModelGeneratorService StartService()
    {
        bool? initialized = null;
        var service = ModelGeneratorService.CreateInstance(new ModelGeneratorConfiguration(), success => initialized = success);
        Assert.True(Host.RunUntil(() => initialized != null, 10f));
        Assert.True(initialized);
        return service;
    }

    private static (GameObject model, ModelErrorLoadCode error) Build(ModelGeneratorService.ModelOrder order)
    {
        var service = StartService();
        (GameObject, ModelErrorLoadCode)? result = null;
        order.FinishedModelCallback = (model, error) => result = (model, error);
        service.PlaceModelOrder(order);
        Assert.True(Host.RunUntil(() => result != null, 10f));
        Assert.Empty(Host.Exceptions);
        return result.Value;
    }

    [Fact]
    public void ModelFromLxfmlTextHasOneSceneBrickPerBrick()
    {
        var (model, error) = Build(new ModelGeneratorService.ModelOrder { Lxfml = File.ReadAllText(Path.Combine(DataFolder, "model.lxfml")) });

        Assert.Equal(ModelErrorLoadCode.None, error);
        Assert.Equal("Tower", model.name);
        var bricks = model.GetComponentsInChildren<SceneBrick>();
        Assert.Equal(new[] { "3001", "3001", "3003" }, Array.ConvertAll(bricks, b => b.Id));
        Assert.Equal(1.92f, bricks[2].transform.position.y, 3);
    }

    [Fact]
    public void ModelFromLxfmlUrlHasOneSceneBrickPerBrick()
    {
        var (model, error) = Build(new ModelGeneratorService.ModelOrder { Url = "https://assets.example/model.lxfml", Method = LoadMethod.WEB });

        Assert.Equal(ModelErrorLoadCode.None, error);
        Assert.Equal(3, model.GetComponentsInChildren<SceneBrick>().Length);
    }

    [Fact]
    public void UnsupportedLxfmlVersionIsReportedWithoutAModel()
    {
        var (model, error) = Build(new ModelGeneratorService.ModelOrder { Lxfml = "<LXFML versionMajor=\"4\" versionMinor=\"0\"/>" });

        Assert.Equal(ModelErrorLoadCode.Unsupported, error);
        Assert.Null(model);
    }

    [Fact]
    public void MissingLxfmlUrlIsReportedAsAMissingRecipe()
    {
        var (model, error) = Build(new ModelGeneratorService.ModelOrder { Url = "https://assets.example/none.lxfml", Method = LoadMethod.WEB });

        Assert.Equal(ModelErrorLoadCode.MissingModelRecipe, error);
        Assert.Null(model);
    }
}
