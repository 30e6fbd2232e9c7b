/*
 * Lazily projects a sequence of Node<T> to their Value fields.
 */
using System.Collections.Generic;
using System.Linq;

namespace LEGO.ModelSDK
{
    public static class NodeExtensions
    {
        public static IEnumerable<T> Values<T>(this IEnumerable<Node<T>> nodes)
        {
            return nodes.Select(n => n.Value);
        }
    }
}
