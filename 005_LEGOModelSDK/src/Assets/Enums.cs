using System;

namespace LEGO.ModelSDK.Assets
{
    public enum LoadMethod
    {
        /// <summary>
        /// Zero is the default, so an unset load method reads as none rather than a real source.
        /// </summary>
        NONE = 0,
        FILESYSTEM,
        RESOURCES,
        WEB,
        STREAMING_ASSETS,
        /// <summary>
        /// Further names: a remote or streamed source is the web, a streaming-asset stream or
        /// asset bundle the streaming assets, a disk the file system.
        /// </summary>
        None = NONE,
        Filesystem = FILESYSTEM,
        Disk = FILESYSTEM,
        Resources = RESOURCES,
        Web = WEB,
        REMOTE = WEB,
        STREAMING = WEB,
        StreamingAssets = STREAMING_ASSETS,
        Stream = STREAMING_ASSETS,
        ASSETBUNDLE = STREAMING_ASSETS,
        /// <summary>
        /// A copy that ships with the player, read by path or URL through the web loader.
        /// </summary>
        AssetDatabase,
        /// <summary>
        /// The content is already in memory and is not loaded.
        /// </summary>
        Inline
    }

    public enum HTTPMethod
    {
        GET,
        POST,
        DELETE,
    }

    /// <summary>
    /// Type of format server should send response result
    /// </summary>
    public enum ResponseRequest
    {
        /// <summary>
        /// Zero is the default, so an unset value means no response format was requested.
        /// </summary>
        NONE = 0,
        XML,
        JSON,
        OCTETSTREAM,
        Xml = XML,
        Json = JSON,
    }
}
