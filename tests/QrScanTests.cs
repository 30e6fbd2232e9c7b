/*
 * Drives the app through its camera by rendering QR codes with ZXing into PNG frames, feeding them
 * in with the qr command, then checking screens, server requests and vibrations. StartAtCamera
 * brings a fresh data folder through the terms to the Camera state, and Scan builds each frame.
 * The first test registers a set and then meets it again as owned. The second covers a refused
 * camera permission and two rejected codes.
 */
using System;
using System.IO;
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
        /// <summary>
        /// Scanned twice in the first test, so the second scan meets a set that the first one has
        /// already added.
        /// </summary>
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
            // The registration request is awaited apart from the screen, so the confirmation may
            // show before the POST is seen.
            Assert.True(Host.RunUntil(() => app.Server.Requests.Contains("POST /api/v1/registrations"), 5f));

            app.Execute("tap BackButton");
            app.Execute("tap HomeButton");
            Assert.True(Host.RunUntil(() => app.Shows("CategoryButton(Clone)"), 10f));
            // The pattern needs the "My sets" label, then the category button, then no other
            // quoted text before the ferry's name, so the ferry must be the first title after that
            // heading.
            Assert.Matches("\"My sets\"\\s+\\[CategoryButton\\(Clone\\)\\][^\"]+\"Harbour Ferry\"", app.Execute("screen"));

            app.Execute("tap CameraButton");
            Scan(app, FerryCode);
            // An owned set leads to ProductDetails instead of Confirmation.
            Assert.True(Host.RunUntil(() => app.State == "ProductDetails", 10f));
            Assert.Contains("\"A ferry with a car deck and a captain's bridge.\"", app.Execute("screen"));
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        [Fact]
        public void ARefusedCameraLeavesAndCodesOfAnotherSiteOrAnUnknownSetAreRefusedOnce()
        {
            // Set before StartAtCamera, which keeps it across Start, so the camera's permission
            // request is refused until it is turned back on below.
            Host.GrantPermissionRequests = false;
            var app = StartAtCamera();
            Assert.True(Host.RunUntil(() => app.State == "Welcome" && !app.Shows("Crosshair"), 5f));
            Host.GrantPermissionRequests = true;
            app.Execute("tap CameraButton");

            Scan(app, "https://example.com/qr/0030101/K7Q2M9/1");
            Assert.True(Host.RunUntil(() => Host.Vibrations == 1, 5f));
            // A code from another host is rejected without asking the server.
            Assert.DoesNotContain(app.Server.Requests, r => r.StartsWith("GET /api/v1/products/code"));
            Host.RunFor(2f);
            // Two more seconds with still one vibration show the code is refused once, not again
            // while the camera stays open.
            Assert.Equal(1, Host.Vibrations);
            Scan(app, "https://lego.com/qr/0099999/ZZZZZZ/1");
            Assert.True(Host.RunUntil(() => Host.Vibrations == 2, 5f));
            // The value is URL-encoded, ':' as %3A and '/' as %2F, so an unknown set is looked up
            // on the server before it is refused.
            Assert.Contains(app.Server.Requests, r => r.StartsWith("GET /api/v1/products/code?value=https%3A%2F%2Flego.com%2Fqr%2F0099999"));
            Host.RunFor(2f);
            Assert.Equal("Camera", app.State);
            Assert.Empty(Host.Exceptions);
            app.Stop();
        }

        private static App StartAtCamera()
        {
            var app = new App();
            // Start may change the permission flag, so the caller's setting is saved and put back,
            // keeping a refusal set before this call in force.
            bool grant = Host.GrantPermissionRequests;
            app.Start(Phone.NewDataFolder());
            Host.GrantPermissionRequests = grant;
            app.Execute("tap AcceptButton");
            Assert.True(Host.RunUntil(() => app.State == "Welcome", 10f));
            app.Execute("tap CameraButton");
            Assert.True(Host.RunUntil(() => app.State == "Camera", 5f));
            return app;
        }

        /// <summary>Holds a QR code of the text before the camera, as a PNG written here.</summary>
        private static void Scan(App app, string text)
        {
            // ZXing returns 4 bytes per pixel, rows top to bottom, at 200 by 200 with a margin of
            // 2.
            var pixels = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions { Width = 200, Height = 200, Margin = 2 }
            }.Write(text);
            // The texture's rows run bottom to top.
            var frame = new Texture2D(pixels.Width, pixels.Height);
            for (int i = 0; i < pixels.Width * pixels.Height; i++)
            {
                // Only the first byte of each pixel is read; for black and white pixels the colour
                // bytes are equal, so it serves as the grey level.
                float grey = pixels.Pixels[i * 4] / 255f;
                // Pixel i is column i % width of top-down row i / width; with width 200, i = 201
                // gives x 1, row 1, written to texture row 198.
                frame.SetPixel(i % pixels.Width, pixels.Height - 1 - i / pixels.Width, new Color(grey, grey, grey));
            }
            // A fresh GUID in the name keeps frames from overwriting one another.
            string file = Path.Combine(Path.GetTempPath(), "qr-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(file, frame.EncodeToPNG());
            app.Execute("qr " + file);
            // The file is deleted only after the qr command has returned.
            File.Delete(file);
        }
    }
}
