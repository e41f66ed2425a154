// Stand-in for AlgoLib's Trie<TValue>: a small working trie (dictionary-of-children nodes).
// The game fills it on a worker thread, then reads it from the main thread.
using System.Collections.Generic;

namespace AlgoLib
{
    public class Trie<TValue>
    {
        class Node
        {
            public readonly Dictionary<char, Node> Children = new Dictionary<char, Node>();
            public bool HasValue;
        }

        readonly Node root = new Node();

        public void Add(string key, TValue value)
        {
            Node node = root;
            foreach (char c in key)
            {
                if (!node.Children.TryGetValue(c, out Node child)) { child = new Node(); node.Children[c] = child; }
                node = child;
            }
            node.HasValue = true;
        }

        public bool ContainsKey(string key)
        {
            Node node = Find(key);
            return node != null && node.HasValue;
        }

        public bool ContainsKeyAsPrefix(string prefix)
        {
            return Find(prefix) != null;
        }

        Node Find(string key)
        {
            Node node = root;
            foreach (char c in key)
                if (!node.Children.TryGetValue(c, out node)) return null;
            return node;
        }
    }
}
