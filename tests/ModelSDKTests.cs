/*
 * Exercises the asset pipeline without the app: an XML asset fetched by the request operator from
 * a local HTTP listener, a bundle manifest lookup, and a file load that fails. Each test resets
 * Host and then steps frames itself until the scheduling callback reports a status or a limit is
 * reached.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using LEGO.ModelSDK;
using LEGO.ModelSDK.Assets;
using LEGO.ModelSDK.Storage;
using UnityEngine;
using Xunit;

public class ModelSDKTests
{
    private const string Manifest =
        "<LEGOAssetBundleManifest><Bricks>" +
        "<Brick id=\"3001\" revision=\"2\"><Platform name=\"ios\" checksum=\"0123456789abcdef0123456789abcdef\"/>" +
        "<Platform name=\"android\" checksum=\"fedcba9876543210fedcba9876543210\"/></Brick>" +
        "</Bricks></LEGOAssetBundleManifest>";

    [Fact]
    public void WebXmlAssetIsDownloadedThroughTheRequestOperator()
    {
        Host.Reset();
        // Binding to port 0 makes the OS pick a free port; the socket is released so that
        // HttpListener can take that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        string accept = null;
        // Serves exactly one request and records its Accept header; the body starts with a
        // byte-order mark, so the later equality checks that XmlText drops it.
        var serving = server.GetContextAsync().ContinueWith(t =>
        {
            var context = t.Result;
            accept = context.Request.Headers["Accept"];
            var body = Encoding.UTF8.GetBytes("\uFEFF" + Manifest);
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        });

        var asset = (XmlAsset)AssetFactory<XmlLoader>.Create(new AssetArgs
        {
            FullUrl = $"http://127.0.0.1:{port}/assetbundles/manifest",
            PreferredResponseType = ResponseRequest.XML
        }, LoadMethod.WEB);
        EntityStatus? result = null;
        // The callback stores the final status, and the loop below steps frames for up to ten
        // seconds of real time.
        RequestOperator.Instance.ScheduleSingle(asset, (status, caller) => result = status);

        var clock = Stopwatch.StartNew();
        while (result == null && clock.Elapsed.TotalSeconds < 10)
        {
            Host.Step();
        }

        Assert.Equal(EntityStatus.Complete, result);
        Assert.Equal(Manifest, asset.XmlText);
        // PreferredResponseType XML made the request send Accept: application/xml.
        Assert.Equal("application/xml", accept);
        Assert.True(serving.IsCompletedSuccessfully);
    }

    [Fact]
    public void ManifestGivesTheChecksumOfThisPlatformAndRevisionOnly()
    {
        Host.Reset();
        var manifest = new BundleManifest();
        // The manifest is read from an in-memory asset, with no request made.
        manifest.LoadFromAsset(new XmlAsset(null, Manifest));

        var known = manifest.GetBundleEntry(new BrickGeometryAsset(new AssetArgs { ID = "3001", Revision = "2" }, null));
        var otherRevision = manifest.GetBundleEntry(new BrickGeometryAsset(new AssetArgs { ID = "3001", Revision = "3" }, null));

        Assert.Equal("BrickGeometryAsset_3001_2", known.name);
        // The hash matches the checksum of the android entry, not the ios one.
        Assert.Equal(Hash128.Parse("fedcba9876543210fedcba9876543210"), known.hash);
        // Revision 3 is not in the manifest, so its entry's hash differs from the known one.
        Assert.NotEqual(known.hash, otherRevision.hash);
    }

    [Fact]
    public void MissingFileFailsAsBadDataWithoutARequest()
    {
        Host.Reset();
        var asset = AssetFactory<XmlLoader>.Create(new AssetArgs { FullUrl = Path.Combine(Path.GetTempPath(), "no-such-recipe.xml") }, LoadMethod.FILESYSTEM);
        EntityStatus? result = null;
        RequestOperator.Instance.ScheduleSingle(asset, (status, caller) => result = status);

        // A missing file is expected to fail within ten frames, with no timing involved.
        for (var frame = 0; frame < 10 && result == null; frame++)
        {
            Host.Step();
        }

        Assert.Equal(EntityStatus.FailedData, result);
        // WebRequest staying null shows that no request was made for the file.
        Assert.Null(asset.WebRequest);
    }
}
