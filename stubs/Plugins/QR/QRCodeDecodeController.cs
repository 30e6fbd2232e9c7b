// Stand-in for the QR-code scanner asset (QRCodeDecodeController, DeviceCameraController): decodes the camera's frame with ZXing.Net, written for this project's callers.
using System.Collections.Generic;
using UnityEngine;
using ZXing;

/// <summary>
/// The device camera. What it sees is a PNG the host feeds with FeedFrame; the frame stays in
/// view until another is fed or the camera stops (the component is disabled or its object
/// deactivated). Only an active and enabled camera delivers its frame.
/// </summary>
public class DeviceCameraController : MonoBehaviour
{
    private static byte[] frame;
    private static int frameVersion;

    /// <summary>Puts a PNG picture before the camera; null takes it away.</summary>
    public static void FeedFrame(byte[] png)
    {
        frame = png;
        frameVersion++;
    }

    internal bool TryGetFrame(out byte[] png, out int version)
    {
        png = isActiveAndEnabled ? frame : null;
        version = frameVersion;
        return png != null;
    }

    private void OnDisable()
    {
        FeedFrame(null);
    }
}

/// <summary>
/// Between StartWork and StopWork, decodes each new camera frame and reports the first QR code
/// found through onQRScanFinished; after a report it waits for Reset before reporting again.
/// </summary>
public class QRCodeDecodeController : MonoBehaviour
{
    public delegate void QRScanFinished(string str);

    public event QRScanFinished onQRScanFinished;

    private bool working;
    private bool decoded;
    private int decodedVersion = -1;
    private string decodedText;

    public void StartWork()
    {
        working = true;
    }

    public void StopWork()
    {
        working = false;
    }

    public void Reset()
    {
        decoded = false;
    }

    private void Update()
    {
        if (!working || decoded)
        {
            return;
        }

        DeviceCameraController camera = FindObjectOfType<DeviceCameraController>();
        byte[] png;
        int version;
        if (camera == null || !camera.TryGetFrame(out png, out version))
        {
            return;
        }
        if (version != decodedVersion)
        {
            decodedVersion = version;
            decodedText = DecodePng(png);
        }
        if (decodedText == null)
        {
            return;
        }

        decoded = true;
        onQRScanFinished?.Invoke(decodedText);
    }

    /// <summary>The text of the QR code in the picture, or an empty string when none is found.</summary>
    public static string DecodeByStaticPic(Texture2D tex)
    {
        return DecodePng(tex.EncodeToPNG()) ?? "";
    }

    private static string DecodePng(byte[] png)
    {
        int width, height;
        byte[] grey = PngPixels.ReadGrey(png, out width, out height);
        if (grey == null)
        {
            return null;
        }

        var reader = new BarcodeReaderGeneric();
        reader.Options.PossibleFormats = new List<BarcodeFormat> { BarcodeFormat.QR_CODE };
        reader.Options.TryHarder = true;
        Result result = reader.Decode(grey, width, height, RGBLuminanceSource.BitmapFormat.Gray8);
        return result?.Text;
    }
}
