// Stand-in for the app's servers (app and component configuration, product registration and catalogue, image and PDF hosts, connectivity check): an HTTP server on 127.0.0.1 serving its data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ContentServer
{
    /// <summary>
    /// Answers, on http://127.0.0.1:&lt;port&gt;, what the app asks its servers for. The host that the
    /// code names is mapped to BaseUrl plus the prefix of HostPrefixes, path and query kept:
    /// <code>
    /// host                                   prefix  routes
    /// config-api.example                     ""      GET /prod/api/v1/applicationconfiguration?platform=&amp;culture=
    ///                                                    (SDK app configuration, also the connectivity check)
    /// productregistration.services.example   ""      GET /api/v1/content/themes?culture=
    ///                                                GET /api/v1/content/products?themeId=&amp;culture=
    ///                                                GET /api/v1/applicationconfiguration/{iOS|Android}
    ///                                                GET /api/v1/products/{number}?culture=
    ///                                                GET /api/v1/products/code?value=&amp;culture=
    ///                                                POST /api/v1/registrations {"code","deviceId"}
    /// api.services.example                   ""      GET /prod/api/v1/componentconfiguration?platform=&amp;culture=
    /// qa.services.example                    ""      GET /api/v1/componentconfiguration?platform=&amp;culture=
    /// config.example                         ""      GET /go/313/1/{platform} (model SDK configuration)
    /// qa.config.example                      "/qa"   the same, for the QA backend
    /// dev.config.example                     "/dev"  the same, for the development backend
    /// assets.example                         ""      GET /images/{file}, /pdf/{file} (signed: X-Amz-Date and
    ///                                                X-Amz-Expires, 403 once expired); the building-instruction
    ///                                                service ("dbixservice", under /api/v1, and at the root for the
    ///                                                model SDK, whose endpoints add no version; see DbixFile)
    /// image-resizer.example                  ""      GET /resize?width=&amp;imageUrl= (the image, unscaled)
    /// connectivity-check.example             ""      GET /
    /// </code>
    /// Unknown products, codes, platforms and paths answer 404; texts follow the culture asked for.
    /// </summary>
    public class Server : IDisposable
    {
        public static readonly IReadOnlyDictionary<string, string> HostPrefixes = new Dictionary<string, string>
        {
            ["config-api.example"] = "",
            ["productregistration.services.example"] = "",
            ["api.services.example"] = "",
            ["qa.services.example"] = "",
            ["config.example"] = "",
            ["qa.config.example"] = "/qa",
            ["dev.config.example"] = "/dev",
            ["assets.example"] = "",
            ["image-resizer.example"] = "",
            ["connectivity-check.example"] = ""
        };

        /// <summary>The host the image and PDF URLs of the answers name.</summary>
        public const string AssetsHost = "https://assets.example";

        /// <summary>The data folder copied next to this assembly.</summary>
        public static string DefaultDataFolder =>
            Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "ContentServerData");

        private static readonly string[] Platforms = { "android", "ios" };

        public int Port { get; private set; }
        public string BaseUrl => "http://127.0.0.1:" + Port;
        public bool IsRunning => listener != null && listener.IsListening;

        /// <summary>How long a signed image or PDF URL stays valid, counted from the answer that carried it.</summary>
        public TimeSpan UrlLifetime { get; set; } = TimeSpan.FromDays(1);

        public Catalogue Catalogue { get; }

        private readonly string dataFolder;
        private readonly List<string> requests = new List<string>();
        private readonly Dictionary<string, string> registrations = new Dictionary<string, string>();
        private HttpListener listener;

        public Server(string dataFolder)
        {
            this.dataFolder = dataFolder;
            Catalogue = new Catalogue(dataFolder, file => SignedUrl("/images/", file), file => SignedUrl("/pdf/", file));
        }

        /// <summary>Every request served, as "METHOD /path?query", oldest first.</summary>
        public List<string> Requests
        {
            get
            {
                lock (requests)
                {
                    return new List<string>(requests);
                }
            }
        }

        /// <summary>Listens on a free port, taken on the first start and kept for later starts.</summary>
        public void Start()
        {
            if (IsRunning)
            {
                return;
            }
            if (Port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(() => Listen(listener));
        }

        public void Stop()
        {
            HttpListener running = listener;
            listener = null;
            running?.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private async Task Listen(HttpListener running)
        {
            while (running.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await running.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private string SignedUrl(string folder, string file)
        {
            return AssetsHost + folder + Uri.EscapeDataString(file) +
                   "?X-Amz-Date=" + DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture) +
                   "&X-Amz-Expires=" + (int)UrlLifetime.TotalSeconds + "&X-Amz-SignedHeaders=host";
        }

        private class Response
        {
            public int Status = 200;
            public string ContentType = "application/json; charset=utf-8";
            public byte[] Body = new byte[0];
            public DateTime? LastModified;
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            lock (requests)
            {
                requests.Add(request.HttpMethod + " " + request.RawUrl);
            }

            Response response;
            try
            {
                string body = null;
                if (request.HasEntityBody)
                {
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                }
                response = Route(request.HttpMethod, request.Url.AbsolutePath, ParseQuery(request.Url.Query), body);
            }
            catch (Exception e)
            {
                response = Json(500, new JObject { ["message"] = e.Message });
            }

            try
            {
                context.Response.StatusCode = response.Status;
                context.Response.ContentType = response.ContentType;
                if (response.LastModified.HasValue)
                {
                    context.Response.Headers["Last-Modified"] = response.LastModified.Value.ToString("R");
                }
                context.Response.ContentLength64 = response.Body.Length;
                context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client went away, or the server was stopped mid-answer.
            }
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = Uri.UnescapeDataString((equals < 0 ? pair : pair.Substring(0, equals)).Replace('+', ' '));
                string value = equals < 0 ? "" : Uri.UnescapeDataString(pair.Substring(equals + 1).Replace('+', ' '));
                result[key] = value;
            }
            return result;
        }

        private Response Route(string method, string path, Dictionary<string, string> query, string body)
        {
            // The QA and development configuration hosts answer as the live one.
            foreach (string prefix in HostPrefixes.Values.Where(p => p.Length > 0))
            {
                if (path.StartsWith(prefix + "/", StringComparison.Ordinal))
                {
                    path = path.Substring(prefix.Length);
                    break;
                }
            }
            string[] segments = path.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            query.TryGetValue("culture", out string culture);
            query.TryGetValue("platform", out string platform);

            if (method == "POST")
            {
                return path == "/api/v1/registrations" ? Register(body) : NotFound();
            }
            if (method != "GET")
            {
                return Json(405, new JObject { ["message"] = "Method not allowed" });
            }

            switch (path.TrimEnd('/'))
            {
                case "":
                    return new Response { ContentType = "text/plain", Body = Encoding.UTF8.GetBytes("OK") };
                case "/prod/api/v1/applicationconfiguration":
                    return IsPlatform(platform) ? DataFile("applicationconfiguration.json") : NotFound();
                case "/prod/api/v1/componentconfiguration":
                case "/api/v1/componentconfiguration":
                    return IsPlatform(platform) ? DataFile("componentconfiguration.json") : NotFound();
                case "/api/v1/content/themes":
                    return Json(200, Catalogue.GetThemes(culture));
                case "/api/v1/content/products":
                    query.TryGetValue("themeId", out string themeId);
                    return Json(200, Catalogue.GetProducts(themeId, culture));
                case "/api/v1/products/code":
                    query.TryGetValue("value", out string code);
                    return ProductInfo(Catalogue.FindByCode(code), culture);
                case "/resize":
                    query.TryGetValue("imageUrl", out string imageUrl);
                    return Uri.TryCreate(imageUrl ?? "", UriKind.Absolute, out Uri image)
                        ? Route("GET", image.AbsolutePath, ParseQuery(image.Query), null)
                        : NotFound();
            }

            if (segments.Length == 4 && path.StartsWith("/api/v1/products/", StringComparison.Ordinal))
            {
                return ProductInfo(Catalogue.FindByNumber(segments[3]), culture);
            }
            if (segments.Length == 4 && path.StartsWith("/api/v1/applicationconfiguration/", StringComparison.Ordinal))
            {
                return IsPlatform(segments[3]) ? Json(200, Catalogue.GetPlatformConfiguration()) : NotFound();
            }
            if (segments.Length == 4 && path.StartsWith("/go/313/1/", StringComparison.Ordinal))
            {
                return IsPlatform(segments[3]) ? DataFile("componentconfiguration.json") : NotFound();
            }
            if (segments.Length == 2 && (segments[0] == "images" || segments[0] == "pdf"))
            {
                return SignedFile(segments[0], segments[1], query);
            }
            return DbixFile(path, segments, query)
                   ?? DbixFile("/api/v1" + path, new[] { "api", "v1" }.Concat(segments).ToArray(), query) ?? NotFound();
        }

        /// <summary>
        /// The building-instruction service on the assets host, from dbix/ laid out as the player's StreamingAssets:
        /// /api/v1/buildinginstructions?ProductNumber= (the SKU recipe), /api/v1/stickersrotations,
        /// /api/v1/assetbundles/manifest, /api/v1/bricks/{id}?Revision=&amp;Platform= (a zipped brick bundle),
        /// /api/v1/stickersheets/{id}?Revision=&amp;Platform= (a zipped sticker sheet),
        /// /api/v1/difficultsteps?ProductNumber=&amp;ModelId=&amp;Revision= (a model's difficult steps),
        /// /api/v1/conflictingelements and /api/v1/alignmentelements (the look-alike and measured parts) and
        /// /dbix/{path} (the LXFML and images a recipe names). Null when the path is none of these or the file is missing.
        /// </summary>
        private Response DbixFile(string path, string[] segments, Dictionary<string, string> query)
        {
            query.TryGetValue("ProductNumber", out string sku);
            query.TryGetValue("Revision", out string revision);
            query.TryGetValue("Platform", out string platform);
            query.TryGetValue("ModelId", out string model);
            string file = path == "/api/v1/buildinginstructions" ? Path.Combine("Skus", sku ?? "", sku + ".xml")
                : path == "/api/v1/stickersrotations" ? Path.Combine("Text", "sticker_rotations.xml")
                : path == "/api/v1/assetbundles/manifest" ? Path.Combine("AssetBundles", "manifest.xml")
                : path == "/api/v1/conflictingelements" ? Path.Combine("Text", "DBIXConflictingElements.json")
                : path == "/api/v1/alignmentelements" ? Path.Combine("Text", "LayouterSettings.xml")
                : path == "/api/v1/difficultsteps" ? Path.Combine("DifficultStepsData", model + "_" + revision + ".json")
                : segments.Length == 4 && path.StartsWith("/api/v1/bricks/", StringComparison.Ordinal)
                    ? Path.Combine("AssetBundles", "BrickGeometryAsset", (platform ?? "android").ToLowerInvariant(), segments[3] + "_" + revision)
                : segments.Length == 4 && path.StartsWith("/api/v1/stickersheets/", StringComparison.Ordinal)
                    ? Path.Combine("AssetBundles", "StickerSheetAsset", (platform ?? "android").ToLowerInvariant(), segments[3] + "_" + revision)
                : segments[0] == "dbix" ? Path.Combine(segments.Skip(1).ToArray()) : null;
            if (file == null || segments.Any(s => s == ".." || s.Contains('\\')) || (sku != null && sku != Path.GetFileName(sku))
                || (model + "_" + revision) != Path.GetFileName(model + "_" + revision))
            {
                return null;
            }
            string full = Path.Combine(dataFolder, "dbix", file);
            if (!File.Exists(full))
            {
                return null;
            }
            string type = full.EndsWith(".png", StringComparison.Ordinal) ? "image/png"
                : full.EndsWith(".xml", StringComparison.Ordinal) || full.EndsWith(".lxfml", StringComparison.Ordinal) ? "application/xml"
                : full.EndsWith(".json", StringComparison.Ordinal) ? "application/json"
                : "application/octet-stream";
            return new Response { ContentType = type, Body = File.ReadAllBytes(full) };
        }

        /// <summary>A missing platform is taken as Android; any other than Android or iOS is unknown.</summary>
        private static bool IsPlatform(string platform)
        {
            return platform == null || Platforms.Contains(platform.ToLowerInvariant());
        }

        private static Response Json(int status, JToken json)
        {
            return new Response { Status = status, Body = Encoding.UTF8.GetBytes(json.ToString(Formatting.None)) };
        }

        private static Response NotFound()
        {
            return Json(404, new JObject { ["message"] = "Not found" });
        }

        private Response DataFile(string name)
        {
            return new Response { Body = File.ReadAllBytes(Path.Combine(dataFolder, name)) };
        }

        private Response ProductInfo(Catalogue.Product product, string culture)
        {
            return product == null ? NotFound() : Json(200, Catalogue.GetProductInfo(product, culture));
        }

        /// <summary>
        /// Registers the product of a scanned code for a device: 404 for a code no product carries,
        /// 409 when another device has already redeemed it.
        /// </summary>
        private Response Register(string body)
        {
            JObject request;
            try
            {
                request = JObject.Parse(body ?? "");
            }
            catch (JsonException)
            {
                return Json(400, new JObject { ["message"] = "Invalid JSON" });
            }
            string code = (string)request["code"];
            string deviceId = (string)request["deviceId"];
            if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(deviceId))
            {
                return Json(400, new JObject { ["message"] = "code and deviceId are required" });
            }
            Catalogue.Product product = Catalogue.FindByCode(code);
            if (product == null)
            {
                return NotFound();
            }
            lock (registrations)
            {
                if (registrations.TryGetValue(code, out string owner) && owner != deviceId)
                {
                    return Json(409, new JObject { ["message"] = "Code already redeemed" });
                }
                registrations[code] = deviceId;
            }
            return Json(200, new JObject { ["ProductNumber"] = product.ProductNumber, ["deviceId"] = deviceId });
        }

        /// <summary>A file of images/ or pdf/, refused with 403 once its signed URL has expired.</summary>
        private Response SignedFile(string folder, string name, Dictionary<string, string> query)
        {
            string file = Path.Combine(dataFolder, folder, name);
            if (name != Path.GetFileName(name) || !File.Exists(file))
            {
                return NotFound();
            }
            if (query.TryGetValue("X-Amz-Date", out string date) && query.TryGetValue("X-Amz-Expires", out string expires))
            {
                bool valid = DateTime.TryParseExact(date, "yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture,
                                 DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime signed) &&
                             int.TryParse(expires, out int seconds) && DateTime.UtcNow <= signed.AddSeconds(seconds);
                if (!valid)
                {
                    return new Response
                    {
                        Status = 403, ContentType = "application/xml",
                        Body = Encoding.UTF8.GetBytes("<Error><Code>AccessDenied</Code><Message>Request has expired</Message></Error>")
                    };
                }
            }
            return new Response
            {
                ContentType = folder == "pdf" ? "application/pdf" : "image/png",
                Body = File.ReadAllBytes(file),
                LastModified = File.GetLastWriteTimeUtc(file)
            };
        }
    }
}
