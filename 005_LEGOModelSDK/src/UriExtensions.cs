/*
 * Appends path segments to a URI with exactly one slash between each. A base ending in "a/" plus
 * "/b" and "c" ends in "a/b/c".
 */
using System;
using System.Linq;

namespace LEGO.ModelSDK
{
    public static class UriExtensions
    {
        public static Uri Append(this Uri uri, params string[] paths)
        {
            return new Uri(paths.Aggregate(uri.AbsoluteUri, (current, path) => 
                $"{current.TrimEnd('/')}/{path.TrimStart('/')}")
            );
        }
    }
}
