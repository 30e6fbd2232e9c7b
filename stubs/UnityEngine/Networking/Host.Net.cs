// Stand-in for the engine's network layer: the host's map from the host names the code calls to local servers.
// No request leaves this machine: a URL whose host is mapped is sent to the mapped base URL (path and query kept);
// any other host except localhost/127.0.0.1/[::1] fails with a ConnectionError ("Cannot resolve destination host").
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static partial class Host
    {
        private static readonly Dictionary<string, string> s_HostMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Sends every request whose host is hostName, or ends with "." + hostName, to baseUrl instead.
        /// </summary>
        public static void MapHost(string hostName, string baseUrl)
        {
            lock (s_HostMap)
                s_HostMap[hostName.Trim().TrimStart('*', '.')] = baseUrl.TrimEnd('/');
        }

        /// <summary>
        /// Turns a request URL into the URI actually fetched: a local file, a mapped host rewritten to its base URL, or
        /// a loopback URL as it is. Returns null (with the engine's error text) for any other host.
        /// </summary>
        internal static Uri ResolveRequestUrl(string url, out string error)
        {
            error = null;
            if (string.IsNullOrEmpty(url))
            {
                error = "Cannot resolve destination host";
                return null;
            }
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                if (Path.IsPathRooted(url))
                    return new Uri(Path.GetFullPath(url));
                if (!Uri.TryCreate("http://" + url, UriKind.Absolute, out uri))
                {
                    error = "Cannot resolve destination host";
                    return null;
                }
            }
            if (uri.IsFile)
                return uri;

            string best = null;
            lock (s_HostMap)
            {
                foreach (var entry in s_HostMap)
                {
                    var host = uri.Host;
                    var matches = string.Equals(host, entry.Key, StringComparison.OrdinalIgnoreCase)
                        || host.EndsWith("." + entry.Key, StringComparison.OrdinalIgnoreCase);
                    if (matches && (best == null || entry.Key.Length > best.Length))
                        best = entry.Key;
                }
                if (best != null && Uri.TryCreate(s_HostMap[best] + uri.PathAndQuery, UriKind.Absolute, out var mapped))
                    uri = mapped;
            }
            if (uri.IsLoopback && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                return uri;
            error = "Cannot resolve destination host";
            return null;
        }
    }
}
