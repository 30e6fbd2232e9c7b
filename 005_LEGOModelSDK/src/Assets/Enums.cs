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
        STREAMING_ASSETS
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
    }
}
