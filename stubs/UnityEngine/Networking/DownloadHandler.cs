// Stand-in for UnityEngine.Networking download and upload handlers and the request shortcuts for textures and asset
// bundles: the handlers receive the body on the main thread as the request is polled, through the same virtual
// methods a DownloadHandlerScript overrides.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal bool m_IsDone;
        private bool? m_ReportsOwnProgress;

        public bool isDone { get { return m_IsDone; } }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }

        protected virtual byte[] GetData() { return null; }

        /// <summary>
        /// The body as UTF-8 text, or an empty string when there is none.
        /// </summary>
        protected virtual string GetText()
        {
            var bytes = GetData();
            return bytes != null && bytes.Length > 0 ? Encoding.UTF8.GetString(bytes) : string.Empty;
        }

        /// <summary>
        /// Called with each part of the body as it arrives; returning false aborts the request.
        /// </summary>
        protected virtual bool ReceiveData(byte[] data, int dataLength) { return true; }

        protected virtual void ReceiveContentLengthHeader(ulong contentLength) { }

        protected virtual void CompleteContent() { }

        protected virtual float GetProgress() { return 0f; }

        public virtual void Dispose() { }

        internal virtual bool InvokeReceiveData(byte[] chunk) { return ReceiveData(chunk, chunk.Length); }

        internal void InvokeReceiveContentLength(ulong contentLength) { ReceiveContentLengthHeader(contentLength); }

        internal void InvokeCompleteContent() { CompleteContent(); }

        internal float InvokeGetProgress() { return GetProgress(); }

        /// <summary>
        /// Whether a derived handler overrides GetProgress, so the request reports that value as its progress.
        /// </summary>
        internal bool ReportsOwnProgress
        {
            get
            {
                if (m_ReportsOwnProgress == null)
                {
                    var method = GetType().GetMethod("GetProgress", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    m_ReportsOwnProgress = method != null && method.DeclaringType != typeof(DownloadHandler);
                }
                return m_ReportsOwnProgress.Value;
            }
        }
    }

    /// <summary>
    /// Keeps the whole body in memory.
    /// </summary>
    public class DownloadHandlerBuffer : DownloadHandler
    {
        private readonly MemoryStream m_Stream = new MemoryStream();
        private byte[] m_Data;

        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            m_Stream.Write(data, 0, dataLength);
            m_Data = null;
            return true;
        }

        protected override byte[] GetData()
        {
            return m_Data ?? (m_Data = m_Stream.ToArray());
        }
    }

    /// <summary>
    /// Hands each part of the body to ReceiveData in pieces no longer than the preallocated buffer, copied into it.
    /// </summary>
    public class DownloadHandlerScript : DownloadHandler
    {
        private readonly byte[] m_Buffer;

        public DownloadHandlerScript(byte[] preallocatedBuffer)
        {
            if (preallocatedBuffer == null || preallocatedBuffer.Length < 1)
                throw new ArgumentException("Cannot create a preallocated-buffer DownloadHandlerScript backed by a null or zero-length array");
            m_Buffer = preallocatedBuffer;
        }

        internal override bool InvokeReceiveData(byte[] chunk)
        {
            for (var offset = 0; offset < chunk.Length; offset += m_Buffer.Length)
            {
                var length = Math.Min(m_Buffer.Length, chunk.Length - offset);
                Buffer.BlockCopy(chunk, offset, m_Buffer, 0, length);
                if (!ReceiveData(m_Buffer, length))
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Keeps the body and reads it as a PNG or JPEG texture.
    /// </summary>
    public sealed class DownloadHandlerTexture : DownloadHandlerBuffer
    {
        private Texture2D m_Texture;

        public DownloadHandlerTexture() { }

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null)
                {
                    m_Texture = new Texture2D(2, 2);
                    var bytes = GetData();
                    if (bytes != null && bytes.Length > 0)
                        m_Texture.LoadImage(bytes);
                }
                return m_Texture;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (!(www.downloadHandler is DownloadHandlerTexture handler))
                throw new InvalidOperationException("Can't get texture from a request without a DownloadHandlerTexture");
            return handler.texture;
        }
    }

    /// <summary>
    /// Keeps the body and opens it as a bundle (see AssetBundle for the format).
    /// </summary>
    public sealed class DownloadHandlerAssetBundle : DownloadHandlerBuffer
    {
        private AssetBundle m_Bundle;
        private bool m_Opened;

        public AssetBundle assetBundle
        {
            get
            {
                if (!m_Opened && isDone)
                {
                    m_Opened = true;
                    var bytes = GetData();
                    m_Bundle = bytes != null && bytes.Length > 0 ? AssetBundle.LoadFromMemory(bytes) : null;
                }
                return m_Bundle;
            }
        }

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            if (!(www.downloadHandler is DownloadHandlerAssetBundle handler))
                throw new InvalidOperationException("Can't get asset bundle from a request without a DownloadHandlerAssetBundle");
            return handler.assetBundle;
        }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_Data;

        public byte[] data { get { return m_Data; } }

        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            m_Data = data;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(), null);
        }

        /// <summary>
        /// The cache entry (name and hash) is not used: the bundle is always downloaded.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri, CachedAssetBundle cachedAssetBundle, uint crc = 0)
        {
            return GetAssetBundle(uri);
        }
    }
}
