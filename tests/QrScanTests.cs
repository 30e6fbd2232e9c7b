using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Player;
using UnityEngine;
using Xunit;
using ZXing;
using ZXing.QrCode;

namespace Tests
{
    /// <summary>Scanning a set's box code: confirmation and My Sets, the owned set's page, refused codes.</summary>
    [Collection("Engine")]
    public class QrScanTests
    {
        private const string FerryCode = "https://lego.com/qr/0030101/K7Q2M9/1";

        [Fact]
        public void ScanningAKnownSetConfirmsItAddsItToMySetsAndAScanOfAnOwnedSetOpensItsPage()
        {
            var app = StartAtCamera();
            Scan(app, FerryCode);
            Assert.True(Host.RunUntil(() => app.State == "Confirmation" && app.Shows("CongratulationsMessage"), 10f));
            string confirmation = app.Execute("screen");
            Assert.Contains("\"Harbour Ferry\"", confirmation);
            Assert.Contains("<Checkmark", confirmation);
            Assert.True(Host.RunUntil(() => app.Server.Requests.Contains("POST /api/v1/registrations"), 5f));

            app.Execute("tap BackButton");
            app.Execute("tap HomeButton");
            Assert.True(Host.RunUntil(() => app.Shows("CategoryButton(Clone)"), 10f));
            Assert.Matches("\"My sets\"\\s+\\[CategoryButton\\(Clone\\)\\][^\"]+\"Harbour Ferry\"", app.Execute("screen"));

            app.Execute("tap CameraButton");
            Scan(app, FerryCode);
            Assert.True(Host.RunUntil(() => app.State == "ProductDetails", 10f));
            Assert.Contains("\"A ferry with a car deck and a captain's bridge.\"", app.Execute("screen"));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void ARefusedCameraLeavesAndCodesOfAnotherSiteOrAnUnknownSetAreRefusedOnce()
        {
            Host.GrantPermissionRequests = false;
            var app = StartAtCamera();
            Assert.True(Host.RunUntil(() => app.State == "Welcome" && !app.Shows("Crosshair"), 5f));
            Host.GrantPermissionRequests = true;
            app.Execute("tap CameraButton");

            Scan(app, "https://example.com/qr/0030101/K7Q2M9/1");
            Assert.True(Host.RunUntil(() => Host.Vibrations == 1, 5f));
            Assert.DoesNotContain(app.Server.Requests, r => r.StartsWith("GET /api/v1/products/code"));
            Host.RunFor(2f);
            Assert.Equal(1, Host.Vibrations);
            Scan(app, "https://lego.com/qr/0099999/ZZZZZZ/1");
            Assert.True(Host.RunUntil(() => Host.Vibrations == 2, 5f));
            Assert.Contains(app.Server.Requests, r => r.StartsWith("GET /api/v1/products/code?value=https%3A%2F%2Flego.com%2Fqr%2F0099999"));
            Host.RunFor(2f);
            Assert.Equal("Camera", app.State);
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        private static App StartAtCamera()
        {
            var app = new App();
            bool grant = Host.GrantPermissionRequests;
            app.Start(Path.Combine(Path.GetTempPath(), "qr-" + Guid.NewGuid().ToString("N")));
            Host.GrantPermissionRequests = grant;
            app.Execute("tap AcceptButton");
            Assert.True(Host.RunUntil(() => app.State == "Welcome", 10f));
            app.Execute("tap CameraButton");
            Assert.True(Host.RunUntil(() => app.State == "Camera", 5f));
            return app;
        }

        /// <summary>Holds a QR code of the text before the camera, as a grey PNG written here.</summary>
        private static void Scan(App app, string text)
        {
            var pixels = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions { Width = 200, Height = 200, Margin = 2 }
            }.Write(text);
            var rows = new MemoryStream();
            using (var zlib = new ZLibStream(rows, CompressionLevel.Optimal, true))
            {
                for (int i = 0; i < pixels.Width * pixels.Height; i++)
                {
                    if (i % pixels.Width == 0)
                        zlib.WriteByte(0);
                    zlib.WriteByte(pixels.Pixels[i * 4]);
                }
            }
            var header = new byte[13];
            header[8] = 8;
            BigEndian(header, 0, pixels.Width);
            BigEndian(header, 4, pixels.Height);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", rows.ToArray());
            Chunk(png, "IEND", new byte[0]);
            string file = Path.Combine(Path.GetTempPath(), "qr-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(file, png.ToArray());
            app.Execute("qr " + file);
            File.Delete(file);
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            BigEndian(chunk, 0, data.Length);
            Encoding.ASCII.GetBytes(type).CopyTo(chunk, 4);
            data.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < chunk.Length - 4; i++)
            {
                crc ^= chunk[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
            }
            BigEndian(chunk, chunk.Length - 4, (int)~crc);
            png.Write(chunk);
        }

        private static void BigEndian(byte[] bytes, int offset, int value)
        {
            for (int i = 0; i < 4; i++)
                bytes[offset + i] = (byte)(value >> (24 - 8 * i));
        }
    }
}
