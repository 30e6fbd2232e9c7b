using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace LEGO.ModelSDK
{
    public static class StringExtensions
    {
        /// <summary>
        /// Characters no file system accepts in a name, the same on every platform.
        /// </summary>
        private static readonly char[] _invalidFileNameChars =
            Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }).Distinct().ToArray();

        /// <summary>
        /// Parses the text as an XML document; malformed XML throws XmlException.
        /// </summary>
        public static XmlDocument GetXmlDocument(this string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        /// <summary>
        /// Replaces every character a file name cannot hold with '_', so a URL such as
        /// "https://host/a.png" gives "https___host_a.png".
        /// </summary>
        public static string ToValidFileName(this string text)
        {
            var builder = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                builder.Append(_invalidFileNameChars.Contains(c) ? '_' : c);
            }
            return builder.ToString();
        }
    }
}
