/*
 * Places model orders through the example program's generator against a content server in a temp
 * folder. xUnit builds a new instance for each test, so each test gets its own server, and Dispose
 * shuts it down afterwards. Build runs one order and asserts that an answer came back with no
 * exception logged. The cases cover a model loaded by URL and the error codes for a version that
 * is too new, a missing file and an unknown brick.
 */
using System;
using System.IO;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Model;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ModelGeneratorTests : IDisposable
{
    private readonly ContentServer.Server _server = ModelGeneratorExample.Program.Start(Path.Combine(Path.GetTempPath(), "modelgen-tests"));

    public void Dispose() => _server.Dispose();

    private static (GameObject model, ModelErrorLoadCode error) Build(ModelGeneratorService.ModelOrder order)
    {
        var result = ModelGeneratorExample.Program.Order(order);
        Assert.NotNull(result);
        Assert.Empty(Host.Exceptions);
        // Order returns a nullable pair, already checked for null above.
        return result.Value;
    }

    [Fact]
    public void ModelFromLxfmlUrlHasOneSceneBrickPerBrickInItsPlace()
    {
        var (model, error) = Build(new ModelGeneratorService.ModelOrder
        {
            Url = "https://assets.example/dbix/Skus/30101/30101_Boat.lxfml", Method = LoadMethod.WEB
        });

        Assert.Equal(ModelErrorLoadCode.None, error);
        Assert.Equal("Boat", model.name);
        var bricks = model.GetComponentsInChildren<SceneBrick>();
        // Nine scene bricks, in the order the file lists them, named by design id.
        Assert.Equal(new[] { "3001", "3001", "3003", "3004", "3004", "3001", "3001", "3010", "3020" }, Array.ConvertAll(bricks, b => b.Id));
        // bricks[8] is the 3020 brick; its world position is compared to three decimal places.
        Assert.Equal(-2f, bricks[8].transform.position.x, 3);
        Assert.Equal(2.88f, bricks[8].transform.position.y, 3);
    }

    [Fact]
    public void UnsupportedLxfmlVersionIsReportedWithoutAModel()
    {
        // An inline file at version 4.0 is refused as Unsupported, and no object is built.
        var (model, error) = Build(new ModelGeneratorService.ModelOrder { Lxfml = "<LXFML versionMajor=\"4\" versionMinor=\"0\"/>" });

        Assert.Equal(ModelErrorLoadCode.Unsupported, error);
        Assert.Null(model);
    }

    [Fact]
    public void MissingLxfmlUrlIsReportedAsAMissingRecipe()
    {
        var (model, error) = Build(new ModelGeneratorService.ModelOrder { Url = "https://assets.example/dbix/none.lxfml", Method = LoadMethod.WEB });

        Assert.Equal(ModelErrorLoadCode.MissingModelRecipe, error);
        Assert.Null(model);
    }

    [Fact]
    public void AModelWithAStickerAndAMissingBrickIsReportedAsABadBrickDownload()
    {
        // Replaces design 3020 with 9999, which the server lacks; the whole model fails as a bad
        // brick download rather than loading in part.
        var lxfml = File.ReadAllText(Path.Combine(ContentServer.Server.DefaultDataFolder, "dbix", "Skus", "30101", "30101_Boat.lxfml"))
            .Replace("designID=\"3020;1\"", "designID=\"9999;1\"");
        var (model, error) = Build(new ModelGeneratorService.ModelOrder { Lxfml = lxfml });

        Assert.Equal(ModelErrorLoadCode.BadBrickDownload, error);
        Assert.Null(model);
    }
}
