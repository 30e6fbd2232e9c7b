// Stand-in for UnityEngine.Networking.UnityWebRequest and UnityWebRequestAsyncOperation: HTTP over HttpClient and
// file:// reads, with the host map of Host.MapHost (requests to any other host than this machine fail with a
// ConnectionError). The transfer runs in the background; its data reach the download handler, and the request
// finishes, on the main thread when the loop (or the caller) polls it, never in the frame it was sent.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        internal override bool IsDoneCore() => webRequest == null || webRequest.Poll();
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Lacks Unity's DataProcessingError member; in this stub a download handler that refuses
        /// data aborts the request, so it ends as ConnectionError with "Request aborted".
        /// </summary>
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        public const string kHttpVerbGET = "GET";

        private const int ChunkSize = 65536;
        /// <summary>
        /// Fixed here with no redirectLimit property to change it; Unity's redirectLimit also
        /// defaults to 32 but can be set per request.
        /// </summary>
        private const int RedirectLimit = 32;

        private static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = false,
            UseProxy = false,
            AutomaticDecompression = DecompressionMethods.All
        })
        { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentQueue<byte[]> m_Chunks = new ConcurrentQueue<byte[]>();
        private volatile Dictionary<string, string> m_ResponseHeaders;
        private CancellationTokenSource m_Cancel;
        private int m_SendFrame;
        private bool m_Started;
        private bool m_Done;
        private bool m_Polling;
        private bool m_HeadersDelivered;
        private volatile bool m_TransferDone;
        private long m_ResponseCode;
        private long m_ContentLength = -1;
        private ulong m_DownloadedBytes;
        private Result m_Result = Result.InProgress;
        private string m_Error;
        private volatile string m_TransferError;

        /// <summary>
        /// Finish as soon as the transfer is over, even within the frame the request was sent (WWW polled in a loop).
        /// </summary>
        internal bool m_FinishWithinFrame;

        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }

        public UnityWebRequest(string url, string method) : this(url, method, null, null) { }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        /// <summary>
        /// No certificate handler exists in this stub, so this flag is only stored and has no
        /// effect on Dispose.
        /// </summary>
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public void SetRequestHeader(string name, string value)
        {
            if (m_Started)
                throw new InvalidOperationException("UnityWebRequest has already been sent; its request headers cannot be altered");
            m_RequestHeaders[name] = value;
        }

        public string GetRequestHeader(string name)
        {
            return m_RequestHeaders.TryGetValue(name, out var value) ? value : null;
        }

        public string GetResponseHeader(string name)
        {
            var headers = m_ResponseHeaders;
            return headers != null && headers.TryGetValue(name, out var value) ? value : null;
        }

        public bool isDone { get { return Poll(); } }

        public Result result
        {
            get
            {
                Poll();
                return m_Result;
            }
        }

        public bool isNetworkError { get { return result == Result.ConnectionError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }

        public string error
        {
            get
            {
                Poll();
                return m_Error;
            }
        }

        public long responseCode { get { return Interlocked.Read(ref m_ResponseCode); } }

        /// <summary>
        /// 0 before sending, 1 when done; in between the handler's own progress when it reports one, else the share
        /// of the announced length received so far.
        /// </summary>
        public float downloadProgress
        {
            get
            {
                if (!m_Started)
                    return 0f;
                if (Poll())
                    return 1f;
                if (downloadHandler != null && downloadHandler.ReportsOwnProgress)
                    return downloadHandler.InvokeGetProgress();
                return m_ContentLength > 0 ? Mathf.Clamp01((float)m_DownloadedBytes / m_ContentLength) : 0f;
            }
        }

        /// <summary>
        /// Jumps straight from 0 to 1 once response headers arrive or the request finishes, with no
        /// fraction for a partly sent body as Unity reports.
        /// </summary>
        public float uploadProgress
        {
            get
            {
                if (!m_Started)
                    return 0f;
                return m_Done || m_ResponseHeaders != null ? 1f : 0f;
            }
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Started)
                throw new InvalidOperationException("UnityWebRequest has already been sent; a request can be sent only once");
            m_Started = true;
            m_SendFrame = Time.frameCount;
            m_Cancel = new CancellationTokenSource();
            if (timeout > 0)
                m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            var operation = new UnityWebRequestAsyncOperation { webRequest = this };
            // A URL the host map refuses starts no background transfer; its error is stored at
            // once and surfaces as a ConnectionError on the first poll after the send frame.
            var target = Host.ResolveRequestUrl(url, out var resolveError);
            if (target == null)
            {
                m_TransferError = resolveError;
                m_TransferDone = true;
            }
            else
            {
                var body = uploadHandler != null ? uploadHandler.data : null;
                var token = m_Cancel.Token;
                Task.Run(() => Transfer(target, method ?? kHttpVerbGET, body, token));
            }
            return operation;
        }

        public void Abort()
        {
            if (!m_Started || m_Done)
                return;
            m_Cancel?.Cancel();
            Finish(Result.ConnectionError, "Request aborted");
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose)
                downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose)
                uploadHandler?.Dispose();
            m_Cancel?.Dispose();
            m_Cancel = null;
        }

        /// <summary>
        /// Hands the data received so far to the download handler and, once the transfer is over (and not in the frame
        /// the request was sent), finishes the request. Main thread only.
        /// </summary>
        internal bool Poll()
        {
            if (m_Done || !m_Started)
                return m_Done;
            if (m_Polling)
                return false;
            m_Polling = true;
            try
            {
                var transferDone = m_TransferDone;
                if (!m_HeadersDelivered && m_ResponseHeaders != null)
                {
                    m_HeadersDelivered = true;
                    if (m_ContentLength >= 0)
                        downloadHandler?.InvokeReceiveContentLength((ulong)m_ContentLength);
                }
                while (!m_Done && m_Chunks.TryDequeue(out var chunk))
                {
                    m_DownloadedBytes += (ulong)chunk.Length;
                    if (downloadHandler != null && !downloadHandler.InvokeReceiveData(chunk))
                        Abort();
                }
                if (!m_Done && transferDone && (m_FinishWithinFrame || Time.frameCount != m_SendFrame))
                {
                    if (m_TransferError != null)
                    {
                        Finish(Result.ConnectionError, m_TransferError);
                    }
                    else
                    {
                        downloadHandler?.InvokeCompleteContent();
                        if (m_ResponseCode >= 400)
                            Finish(Result.ProtocolError, "HTTP/1.1 " + m_ResponseCode + " " + ReasonPhrase(m_ResponseCode));
                        else
                            Finish(Result.Success, null);
                    }
                }
            }
            finally
            {
                m_Polling = false;
            }
            return m_Done;
        }

        private void Finish(Result outcome, string errorText)
        {
            m_Result = outcome;
            m_Error = errorText;
            m_Done = true;
            if (downloadHandler != null)
            {
                downloadHandler.m_IsDone = true;
            }
        }

        private static string ReasonPhrase(long code)
        {
            var phrase = new HttpResponseMessage((HttpStatusCode)code).ReasonPhrase;
            return string.IsNullOrEmpty(phrase) ? "Unknown Error" : phrase;
        }

        /// <summary>
        /// Background part: fetches the file or HTTP resource (following redirects through the host map) and queues
        /// its body in chunks.
        /// </summary>
        private async Task Transfer(Uri target, string verb, byte[] body, CancellationToken token)
        {
            try
            {
                if (target.IsFile)
                {
                    var path = target.LocalPath;
                    if (!File.Exists(path))
                    {
                        m_TransferError = "Cannot connect to destination host";
                        return;
                    }
                    using (var stream = File.OpenRead(path))
                    {
                        m_ContentLength = stream.Length;
                        m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        await ReadBody(stream, token);
                    }
                    return;
                }
                for (var redirects = 0; ; redirects++)
                {
                    using (var request = BuildRequest(target, verb, body))
                    using (var response = await s_Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        var code = (int)response.StatusCode;
                        if (code >= 300 && code < 400 && response.Headers.Location != null && redirects < RedirectLimit)
                        {
                            var next = new Uri(target, response.Headers.Location);
                            target = Host.ResolveRequestUrl(next.AbsoluteUri, out var resolveError);
                            if (target == null)
                            {
                                m_TransferError = resolveError;
                                return;
                            }
                            if (code == 303)
                            {
                                verb = kHttpVerbGET;
                                body = null;
                            }
                            continue;
                        }
                        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var header in response.Headers)
                            headers[header.Key] = string.Join(", ", header.Value);
                        foreach (var header in response.Content.Headers)
                            headers[header.Key] = string.Join(", ", header.Value);
                        m_ContentLength = response.Content.Headers.ContentLength ?? -1;
                        Interlocked.Exchange(ref m_ResponseCode, code);
                        m_ResponseHeaders = headers;
                        using (var stream = await response.Content.ReadAsStreamAsync(token))
                            await ReadBody(stream, token);
                        return;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                m_TransferError = m_Done ? "Request aborted" : "Request timeout";
            }
            catch (HttpRequestException)
            {
                m_TransferError = "Cannot connect to destination host";
            }
            catch (IOException)
            {
                m_TransferError = token.IsCancellationRequested ? "Request timeout" : "Cannot connect to destination host";
            }
            finally
            {
                m_TransferDone = true;
            }
        }

        private HttpRequestMessage BuildRequest(Uri target, string verb, byte[] body)
        {
            var request = new HttpRequestMessage(new HttpMethod(verb), target);
            if (body != null)
            {
                request.Content = new ByteArrayContent(body);
                var contentType = GetRequestHeader("Content-Type") ?? "application/octet-stream";
                request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
            }
            foreach (var header in m_RequestHeaders)
            {
                if (request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    continue;
                if (request.Content != null && !string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return request;
        }

        private async Task ReadBody(Stream stream, CancellationToken token)
        {
            var buffer = new byte[ChunkSize];
            int read;
            while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
            {
                var chunk = new byte[read];
                Buffer.BlockCopy(buffer, 0, chunk, 0, read);
                m_Chunks.Enqueue(chunk);
            }
        }
    }
}
