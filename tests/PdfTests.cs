using System;
using System.Globalization;
using System.IO;
using System.Linq;
using LEGO.CollectAndBuild;
using Player;
using UnityEngine;
using Xunit;

public class PdfTests : IDisposable
{
    private readonly string data = Path.Combine(Path.GetTempPath(), "pdf-" + Guid.NewGuid().ToString("N"));
    private readonly App app = new App();

    public void Dispose()
    {
        app.Stop();
        Directory.Delete(data, true);
    }

    private int Downloads(string file) => app.Server.Requests.Count(r => r.Contains("/pdf/" + file));

    [Fact]
    public void BookletIsDownloadedOnceAndResumesAtItsPage()
    {
        app.Start(data);
        // TODO
    }

    [Fact]
    public void CachedBookletIsKeptForItsUrlAndLifetime()
    {
        app.Start(data);
        var downloader = new GameObject("Downloader").AddComponent<CachedFileDownloader>();
        string Url(string file, int minutesAgo) => "https://assets.example/pdf/" + file + "?X-Amz-Date=" +
            DateTime.UtcNow.AddMinutes(-minutesAgo).ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture) + "&X-Amz-Expires=3600";
        bool Open(string url)
        {
            bool? done = null;
            downloader.DownloadAndCacheFile(url, (success, path, asked) => done = success);
            Host.RunUntil(() => done != null, 5f);
            return done == true;
        }

        // A booklet signed again is served from the cache; another booklet replaces it.
        Assert.True(Open(Url("30102_bi1.pdf", 1)));
        Assert.True(Open(Url("30102_bi1.pdf", 0)));
        Assert.Equal(1, Downloads("30102_bi1.pdf"));
        Assert.True(Open(Url("30102_bi2.pdf", 0)));
        Assert.Equal(File.ReadAllBytes(Path.Combine(ContentServer.Server.DefaultDataFolder, "pdf", "30102_bi2.pdf")),
            File.ReadAllBytes(downloader.CachedDocumentFullPath));

        // The file is kept for 16 whole days after it was saved and deleted after that.
        var monitor = new GameObject("Monitor").AddComponent<CachedFileLifeTimeMonitor>();
        monitor.cachedFileDownloader = downloader;
        foreach (int days in new[] { 16, 17 })
        {
            PlayerPrefs.SetString("BI_CACHED_DOCUMENT_SAVEDATE", DateTime.Now.AddDays(-days).AddHours(-1).ToString(new CultureInfo("en-US")));
            monitor.Start();
            Assert.Equal(days == 16, File.Exists(downloader.CachedDocumentFullPath));
        }

        // A broken download fails and leaves nothing cached, so the booklet is fetched again.
        Assert.True(Open(Url("30102_bi1.pdf", 0)));
        Assert.False(Open(Url("missing.pdf", 0)));
        Assert.True(Open(Url("30102_bi1.pdf", 0)));
        Assert.Equal(3, Downloads("30102_bi1.pdf"));
    }
}
