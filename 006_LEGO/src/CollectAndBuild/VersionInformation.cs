/*
 * An asset of version strings for the app and its libraries, edited in the Inspector.
 */
using UnityEngine;

namespace LEGO.CollectAndBuild
{
    [CreateAssetMenu(fileName = "VersionInformation", menuName = "ScriptableObjects/VersionInformation", order = 51)]
    public class VersionInformation : ScriptableObject
    {
        // APP and SDK version
        public const string PDF_VIEWER_VERSION = "4.0";

        /// <summary>
        /// AppVersion returns the Android field on every platform.
        /// </summary>
        public string AppVersion => AppVersionAndroid;
        public string AppVersionAndroid = "";
        public string AppVersionIOS = "";

        public string IntegrationHubVersion = "";
        public string DBIXVersion = "";
        /// <summary>
        /// Defaults to the PDF_VIEWER_VERSION constant, but a value saved in the asset takes its
        /// place.
        /// </summary>
        public string PDFViewerVersion = PDF_VIEWER_VERSION;
        public string QRCodeScannerVersion = "";
    }
}
