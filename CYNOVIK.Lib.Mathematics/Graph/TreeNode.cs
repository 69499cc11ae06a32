/*
 * A generic tree in which each node keeps its child list, a parent link and a depth counted from
 * the root it hangs under. Parent and depth are set only through AddNode, which re-numbers the
 * whole attached subtree. The search and listing methods walk the children depth-first. Of these,
 * only the two Find methods can return the node they are called on.
 */
namespace CYNOVIK.Lib.Mathematics.Graph
{
    using System;
    using System.Collections.Generic;

    public class TreeNode<T>
    {
        List<TreeNode<T>> _children = new List<TreeNode<T>>();
        TreeNode<T>       _parent;
        /// <summary>
        /// Zero for a node that was never added; only AddNode, through SetDepth, changes it.
        /// </summary>
        int               _depth;
        public string     Name;               // Optionally assigned name of node.
        public T          Data;               // Optionally asssigned data on node.
        public object     Tag;                // Optionally assigned "extra" data.

        public TreeNode<T> Parent               // Get the parent node.
        {
            get { return _parent; }
        }

        public List<TreeNode<T>> Children       // Gets the list of child nodes.
        {
            get { return _children; }
        }

        public int Depth                        // Gets the depth of this node.
        {
            get { return _depth; }
        }

        // Add a child node to this node.
        public void AddNode(TreeNode<T> child)
        {
            _children.Add(child);           // Add the child node to _children.
            child._parent = this;           // Set the childs 'parent' property this.
            // SetDepth re-bases the whole subtree: a child with two levels below it, added to a
            // node at depth 2, becomes depth 3 and its descendants become 4 and 5.
            child.SetDepth(this._depth + 1);// Depth of child nodes is depth+1.
        }

        private void SetDepth(int depth)
        {
            _depth = depth;
            foreach (var c in _children)
                c.SetDepth(depth + 1);
        }

        public TreeNode<T> FindByName(string name)
        {
            // Pre-order search: this node is tested before its children, and the first match in
            // child order wins; null when nothing matches.
            if (Name == name)
                return this;

            foreach (var child in Children)
            {
                var node = child.FindByName(name);
                if (node != null) 
                    return node;
            }

            return null;
        }

        public TreeNode<T> FindByData(T data)
        {
            if (EqualityComparer<T>.Default.Equals(Data, data))
                return this;

            foreach (var child in Children)
            {
                var node = child.FindByData(data);
                if (node != null)
                    return node;
            }

            return null;
        }

        public List<TreeNode<T>> GetPath()
        {
            List<TreeNode<T>> path = new List<TreeNode<T>>();

            // Walks upward from the parent, so the list is built from parent to root and reversed
            // below; this node is not included, and a root gets an empty list.
            for (var node = _parent; node != null; node = node._parent)
            {
                path.Add(node);
            }

            path.Reverse();

            return path;
        }

        public List<TreeNode<T>> GetLeaves()
        {
            List<TreeNode<T>> list = new List<TreeNode<T>>();

            foreach (var node in _children)
            {
                // A node with no children of its own counts as a leaf; calling this on a childless
                // node returns an empty list.
                if (node.Children.Count > 0)
                {
                    list.AddRange(node.GetLeaves());
                }
                else
                {
                    list.Add(node);
                } 
            }

            return list;
        }

        public List<TreeNode<T>> GetNodesAtDepth(int depth)
        {
            // When the direct children are at the wanted depth, the node's own child list is
            // returned rather than a copy, so changes to the result change the tree.
            if(_depth + 1 == depth)
            {
                return _children;
            }

            List<TreeNode<T>> list = new List<TreeNode<T>>();

            // Depth is absolute, counted from the root; asking for a depth at or above this node's
            // own gives an empty list.
            foreach (var node in _children)
            {
                if (node.Children.Count > 0)
                {
                    list.AddRange(node.GetNodesAtDepth(depth));
                }
                else if (node._depth == depth)
                {
                    list.Add(node);
                }
            }

            return list;
        }

        public List<TreeNode<T>> GetAllNodes()
        {
            List<TreeNode<T>> list = new List<TreeNode<T>>();

            foreach(var node in _children)
            {
                // Pre-order: each child is listed before its own descendants, and this node is
                // left out.
                list.Add(node);

                if (node.Children.Count > 0)
                {
                    list.AddRange(node.GetAllNodes());
                }
            }

            return list;
        }
    }
}
