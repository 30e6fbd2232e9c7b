// Stand-in for the product registration service's catalogue: themes and products in several languages, read from the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ContentServer
{
    /// <summary>
    /// The themes (themes.json) and products (products.json) of the data folder, answered in the
    /// shapes the app reads: BackendThemeData, BackendProductData and ProductInfoModel. Texts are
    /// kept per culture ("en-US", "zh-CN"); a text missing in a culture is sent as "EMPTY", as the
    /// backend does. Image and PDF fields hold file names, turned into URLs by the server.
    /// </summary>
    public class Catalogue
    {
        public class Text
        {
            public string Title;
            public string Description;
            public string ShortDescription;
        }

        public class Theme
        {
            public string ThemeId;
            public string Image;
            public string Logo;
            public string Background;
            public Dictionary<string, Text> Text = new Dictionary<string, Text>();
        }

        public class BuildingInstruction
        {
            public string Pdf;
            public string Cover;
        }

        public class Product
        {
            public string ProductNumber;
            public string InvariantId;
            public string ThemeId;
            public int BrickCount;
            public bool HasDBIX;
            public bool HideDBIXAvailability;
            public string Image;
            public List<string> Images = new List<string>();
            public List<List<string>> InspirationalBuilds = new List<List<string>>();
            public List<BuildingInstruction> BuildingInstructions = new List<BuildingInstruction>();
            /// <summary>The texts of the codes printed in the box; a scan sends one of them.</summary>
            public List<string> Codes = new List<string>();
            public Dictionary<string, Text> Text = new Dictionary<string, Text>();
        }

        public const string DefaultCulture = "en-US";

        public List<Theme> Themes { get; }
        public List<Product> Products { get; }

        private readonly Func<string, string> imageUrl;
        private readonly Func<string, string> pdfUrl;

        /// <param name="imageUrl">Turns an image file name into the URL the app downloads it from.</param>
        /// <param name="pdfUrl">Turns a PDF file name into its URL.</param>
        public Catalogue(string dataFolder, Func<string, string> imageUrl, Func<string, string> pdfUrl)
        {
            Themes = Read<List<Theme>>(Path.Combine(dataFolder, "themes.json"));
            Products = Read<List<Product>>(Path.Combine(dataFolder, "products.json"));
            this.imageUrl = imageUrl;
            this.pdfUrl = pdfUrl;
        }

        private static T Read<T>(string path)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        /// <summary>
        /// The culture to answer in: the one asked for, ignoring case; else one of the same
        /// language ("zh-cn" or "zh-hans" give "zh-CN"); else en-US.
        /// </summary>
        public string ResolveCulture(string culture)
        {
            var known = Themes.SelectMany(t => t.Text.Keys).Concat(Products.SelectMany(p => p.Text.Keys)).Distinct().ToList();
            if (string.IsNullOrEmpty(culture))
            {
                return DefaultCulture;
            }
            string match = known.FirstOrDefault(c => string.Equals(c, culture, StringComparison.OrdinalIgnoreCase));
            if (match == null)
            {
                string language = culture.Split('-', '_')[0];
                match = known.FirstOrDefault(c => string.Equals(c.Split('-')[0], language, StringComparison.OrdinalIgnoreCase));
            }
            return match ?? DefaultCulture;
        }

        private static Text TextIn(Dictionary<string, Text> texts, string culture)
        {
            return texts.TryGetValue(culture, out var text) ? text : new Text();
        }

        private static string OrEmpty(string text)
        {
            return string.IsNullOrEmpty(text) ? "EMPTY" : text;
        }

        private JObject Image(string file)
        {
            return new JObject { ["Url"] = string.IsNullOrEmpty(file) ? null : imageUrl(file) };
        }

        /// <summary>Every theme, as the array of BackendThemeData the app asks for by culture.</summary>
        public JArray GetThemes(string culture)
        {
            culture = ResolveCulture(culture);
            var result = new JArray();
            foreach (var theme in Themes)
            {
                Text text = TextIn(theme.Text, culture);
                result.Add(new JObject
                {
                    ["Title"] = OrEmpty(text.Title),
                    ["Description"] = OrEmpty(text.Description),
                    ["ShortDescription"] = OrEmpty(text.ShortDescription),
                    ["ThemeId"] = theme.ThemeId,
                    ["Language"] = culture,
                    ["PrimaryImage"] = Image(theme.Image),
                    ["Thumbnail"] = Image(theme.Image),
                    ["Logo"] = Image(theme.Logo),
                    ["BoxLogo"] = Image(theme.Logo)
                });
            }
            return result;
        }

        /// <summary>
        /// The products of one theme (all products when themeId is empty), as BackendProductData.
        /// An unknown theme has no products.
        /// </summary>
        public JArray GetProducts(string themeId, string culture)
        {
            culture = ResolveCulture(culture);
            var result = new JArray();
            foreach (var product in Products.Where(p => string.IsNullOrEmpty(themeId) ||
                                                        string.Equals(p.ThemeId, themeId, StringComparison.OrdinalIgnoreCase)))
            {
                Text text = TextIn(product.Text, culture);
                result.Add(new JObject
                {
                    ["BrickCount"] = product.BrickCount,
                    ["ProductNumber"] = product.ProductNumber,
                    ["Title"] = OrEmpty(text.Title),
                    ["Description"] = OrEmpty(text.Description),
                    ["PrimaryImage"] = Image(product.Image),
                    ["InvariantId"] = product.InvariantId,
                    ["ThemeId"] = product.ThemeId,
                    ["Thumbnail"] = Image(product.Image),
                    ["HideDBIXAvailability"] = product.HideDBIXAvailability,
                    ["HasDBIX"] = product.HasDBIX
                });
            }
            return result;
        }

        /// <summary>The product with this number, leading zeros ignored; null when there is none.</summary>
        public Product FindByNumber(string number)
        {
            string wanted = (number ?? "").Trim().TrimStart('0');
            return Products.FirstOrDefault(p => p.ProductNumber.TrimStart('0') == wanted);
        }

        /// <summary>The product whose box carries this code; null when no product does.</summary>
        public Product FindByCode(string code)
        {
            string wanted = (code ?? "").Trim().TrimEnd('/');
            return Products.FirstOrDefault(p => p.Codes.Any(c => string.Equals(c.TrimEnd('/'), wanted, StringComparison.OrdinalIgnoreCase)));
        }

        /// <summary>Everything about one product, as a ProductInfoModel.</summary>
        public JObject GetProductInfo(Product product, string culture)
        {
            culture = ResolveCulture(culture);
            Text text = TextIn(product.Text, culture);
            return new JObject
            {
                ["ProductNumber"] = product.ProductNumber,
                ["Title"] = OrEmpty(text.Title),
                ["Description"] = OrEmpty(text.Description),
                ["ThemeId"] = product.ThemeId,
                ["DigitalBuildingInstructionAvailable"] = product.HasDBIX,
                ["PrimaryImage"] = Image(product.Image),
                ["IconImage"] = Image(product.Image),
                ["Images"] = new JArray(product.Images.Select(Image)),
                ["InspirationalBuilds"] = new JArray(product.InspirationalBuilds.Select(build =>
                    new JObject { ["Images"] = new JArray(build.Select(Image)) })),
                ["BuildingInstructions"] = new JArray(product.BuildingInstructions.Select(bi =>
                    new JObject { ["Url"] = pdfUrl(bi.Pdf), ["Thumbnail"] = Image(bi.Cover) }))
            };
        }

        /// <summary>
        /// The app configuration of the product registration service: one background image a theme,
        /// under "bg_" and the theme id without dashes.
        /// </summary>
        public JObject GetPlatformConfiguration()
        {
            var assets = new JObject();
            foreach (var theme in Themes.Where(t => !string.IsNullOrEmpty(t.Background)))
            {
                assets["bg_" + theme.ThemeId.Replace("-", "")] = imageUrl(theme.Background);
            }
            return new JObject { ["configuration"] = new JObject { ["assets"] = assets } };
        }
    }
}
