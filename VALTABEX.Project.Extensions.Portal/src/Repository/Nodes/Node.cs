using System.Collections.Generic;

namespace VALTABEX.Repository.Nodes
{
    /// <summary>
    /// A value with its child nodes, kept in the order they were added.
    /// </summary>
    public class Node<T>
    {
        private List<Node<T>> _Children = new List<Node<T>>();

        public Node(T value)
        {
            Value = value;
        }

        public virtual T Value { get; set; }

        public IEnumerable<Node<T>> Children
        {
            get { return _Children; }
        }

        public bool HasChildren
        {
            get { return _Children.Count > 0; }
        }

        public void Add(Node<T> child)
        {
            _Children.Add(child);
        }
    }
}
