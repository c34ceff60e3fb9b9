/*
 * Projects a sequence of Node<T> wrappers onto their Value properties, lazily through LINQ Select.
 */
using System.Collections.Generic;
using System.Linq;

namespace VALTABEX.Repository.Nodes
{
    public static class NodeExtensions
    {
        public static IEnumerable<T> Values<T>(this IEnumerable<Node<T>> nodes)
        {
            return nodes.Select(n => n.Value);
        }
    }
}
