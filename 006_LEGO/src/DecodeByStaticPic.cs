/*
 * Decodes a QR code from an assigned static texture on demand and shows the decoded string in a UI
 * text label.
 */
using UnityEngine;
using UnityEngine.UI;
using ZXing.QrCode;
using ZXing.Common;

public class DecodeByStaticPic : MonoBehaviour
{
    public Texture2D targetTex;
    public Text resultText;
    void Start()
    {
    }

    void Update()
    {
        
    }

    public void Decode()
    {
        string testString=QRCodeDecodeController.DecodeByStaticPic(targetTex);
        resultText.text = testString;
    }
}
