/*
 * Checks PDF building-instruction booklets through the app and the cache downloader on its own.
 * Each test gets its own data folder and app, and Dispose stops the app and deletes the folder.
 * Downloads counts server requests for a booklet file, which is how the tests tell a cache hit
 * from a new download. The first test walks to the booklet list and viewer; the second drives
 * CachedFileDownloader and CachedFileLifeTimeMonitor directly, with signed URLs and a backdated
 * save date.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using LEGO.CollectAndBuild;
using Player;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>PDF building instructions: the booklet list, download and cache, the viewer and its resumed page.</summary>
    [Collection("Engine")]
    public class PdfTests : IDisposable
    {
        private readonly string data = Phone.NewDataFolder();
        private readonly App app = new App();

        public void Dispose()
        {
            app.Stop();
            Directory.Delete(data, true);
        }

        /// <summary>
        /// Contains matches any query string, so every signed variant of one file counts.
        /// </summary>
        private int Downloads(string file) => app.Server.Requests.Count(r => r.Contains("/pdf/" + file));

        [Fact]
        public void BookletIsDownloadedOnceAndResumesAtItsPage()
        {
            app.Start(data);
            app.Execute("tap AcceptButton");
            Assert.True(Host.RunUntil(() => app.State == "Welcome", 10f));
            // The set added to My sets offers its building instructions there.
            foreach (string step in new[] { "CatalogButton", "ThemeButton1", "CategoryButton(Clone)" })
                Assert.True(Host.RunUntil(() => app.Execute("tap " + step) == "", 10f));
            Assert.True(Host.RunUntil(() => app.Shows("AddToMySetsButton"), 10f));
            foreach (string step in new[] { "AddToMySetsButton", "BackButton", "HomeButton", "CategoryButton(Clone)" })
                Assert.True(Host.RunUntil(() => app.Execute("tap " + step) == "", 10f));
            Assert.True(Host.RunUntil(() => app.Shows("PdfInstructionsButton"), 10f));
            app.Execute("tap PdfInstructionsButton");
            // Three pieces means two 1000x1000 images, one for each listed booklet.
            Assert.True(Host.RunUntil(() => app.Execute("screen").Split("<Image 1000x1000>").Length == 3, 10f));

            // References are taken before the viewer opens, so that they can be checked after
            // returning.
            var booklets = UnityEngine.Object.FindObjectsOfType<PDFInstructionsButton>();
            app.Execute("tap PDFInstructionsButton(Clone)");
            Assert.True(Host.RunUntil(() => app.Execute("screen").Contains("\"Page 1 / 4\""), 10f));
            app.Execute("tap NextPageButton");
            // Two page turns go from page 1 to page 3.
            app.Execute("tap NextPageButton");
            app.Execute("back");
            Assert.True(Host.RunUntil(() => app.State == "PdfInstructions", 5f));
            // Back from the viewer the list is kept, not built again.
            Assert.All(booklets, booklet => Assert.True(booklet != null));
            app.Execute("tap PDFInstructionsButton(Clone)");
            // The booklet reopens at page 3 of 4, and the single download of 30101_bi2.pdf served
            // both openings.
            Assert.True(Host.RunUntil(() => app.Execute("screen").Contains("\"Page 3 / 4\""), 10f));
            Assert.Equal(1, Downloads("30101_bi2.pdf"));
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void CachedBookletIsKeptForItsUrlAndLifetime()
        {
            app.Start(data);
            var downloader = new GameObject("Downloader").AddComponent<CachedFileDownloader>();
            // Builds a signed URL whose signing time is minutesAgo minutes before now, with a
            // 3600-second lifetime.
            string Url(string file, int minutesAgo) => "https://assets.example/pdf/" + file + "?X-Amz-Date=" +
                DateTime.UtcNow.AddMinutes(-minutesAgo).ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture) + "&X-Amz-Expires=3600";
            // Returns false if the download fails or if no callback arrives within five seconds,
            // leaving done null.
            bool Open(string url)
            {
                bool? done = null;
                downloader.DownloadAndCacheFile(url, (success, path, asked) => done = success);
                Host.RunUntil(() => done != null, 5f);
                return done == true;
            }

            // A booklet signed again is served from the cache; another booklet replaces it.
            Assert.True(Open(Url("30101_bi1.pdf", 1)));
            // The query differs from the first URL, yet the file is served from the cache with
            // only one download.
            Assert.True(Open(Url("30101_bi1.pdf", 0)));
            Assert.Equal(1, Downloads("30101_bi1.pdf"));
            // The second booklet replaces the first: the cached file's bytes equal the server's
            // copy of bi2.
            Assert.True(Open(Url("30101_bi2.pdf", 0)));
            Assert.Equal(File.ReadAllBytes(Path.Combine(ContentServer.Server.DefaultDataFolder, "pdf", "30101_bi2.pdf")),
                File.ReadAllBytes(downloader.CachedDocumentFullPath));

            // The file is kept for 16 whole days after it was saved and deleted after that.
            var monitor = new GameObject("Monitor").AddComponent<CachedFileLifeTimeMonitor>();
            monitor.cachedFileDownloader = downloader;
            foreach (int days in new[] { 16, 17 })
            {
                // The save date is stored as en-US text, 16 or 17 days plus one hour ago, and
                // Start reads it.
                PlayerPrefs.SetString("BI_CACHED_DOCUMENT_SAVEDATE", DateTime.Now.AddDays(-days).AddHours(-1).ToString(new CultureInfo("en-US")));
                monitor.Start();
                // At 16 days and 1 hour the file is kept; at 17 days and 1 hour it is deleted.
                Assert.Equal(days == 16, File.Exists(downloader.CachedDocumentFullPath));
            }

            // A broken download fails and leaves nothing cached, so the booklet is fetched again.
            Assert.True(Open(Url("30101_bi1.pdf", 0)));
            Assert.False(Open(Url("missing.pdf", 0)));
            Assert.True(Open(Url("30101_bi1.pdf", 0)));
            // Three downloads of bi1: the first, the one after the lifetime deletion, and the one
            // after the failed download.
            Assert.Equal(3, Downloads("30101_bi1.pdf"));
        }
    }
}
