// Stand-in for the vendor's tree control (DevExpress.XtraTreeList.Nodes): nodes and node lists
// held in memory, with parent and child links, order, a value per column and the expand state.
using System.Collections;
using System.Collections.Generic;

namespace DevExpress.XtraTreeList.Nodes
{
    public class TreeListNode
    {
        private readonly Dictionary<int, object> values = new Dictionary<int, object>();
        private bool expanded;
        private bool hasChildren;

        /// <summary>
        /// Creates the node as the last node of the given owner list.
        /// </summary>
        public TreeListNode(int id, TreeListNodes owner)
        {
            this.Id = id;
            this.Nodes = new TreeListNodes(null, this);
            this.ImageIndex = -1;
            this.SelectImageIndex = -1;
            owner.Add(this);
        }

        public int Id { get; private set; }

        public TreeListNodes Nodes { get; private set; }

        /// <summary>
        /// The list that holds this node; null once the node has left the tree.
        /// </summary>
        internal TreeListNodes Owner { get; set; }

        public TreeList TreeList
        {
            get { return this.Owner == null ? null : this.Owner.TreeList; }
        }

        public TreeListNode ParentNode
        {
            get { return this.Owner == null ? null : this.Owner.ParentNode; }
        }

        public object Tag { get; set; }

        public int ImageIndex { get; set; }

        public int SelectImageIndex { get; set; }

        /// <summary>
        /// True when the node has child nodes or was marked as having some still to load.
        /// </summary>
        public bool HasChildren
        {
            get { return this.hasChildren || this.Nodes.Count > 0; }
            set { this.hasChildren = value; }
        }

        /// <summary>
        /// Expanding raises the tree's BeforeExpand first, while Expanded is still false.
        /// </summary>
        public bool Expanded
        {
            get { return this.expanded; }
            set
            {
                if (value && !this.expanded && this.TreeList != null)
                {
                    this.TreeList.RaiseBeforeExpand(this);
                }
                this.expanded = value;
            }
        }

        internal int Level
        {
            get { return this.ParentNode == null ? 0 : this.ParentNode.Level + 1; }
        }

        /// <summary>
        /// True when the given node is an ancestor of this node, at any depth.
        /// </summary>
        public bool HasAsParent(TreeListNode node)
        {
            for (TreeListNode parent = this.ParentNode; parent != null; parent = parent.ParentNode)
            {
                if (parent == node)
                {
                    return true;
                }
            }
            return false;
        }

        public string GetDisplayText(int column)
        {
            object value;
            return this.values.TryGetValue(column, out value) && value != null ? value.ToString() : string.Empty;
        }

        public void SetValue(int column, object value)
        {
            this.values[column] = value;
        }
    }

    /// <summary>
    /// The ordered child nodes of a node, or the root nodes of a tree.
    /// </summary>
    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        private readonly List<TreeListNode> nodes = new List<TreeListNode>();
        private readonly TreeList treeList;

        internal TreeListNodes(TreeList treeList, TreeListNode parentNode)
        {
            this.treeList = treeList;
            this.ParentNode = parentNode;
        }

        public TreeListNode ParentNode { get; private set; }

        public TreeList TreeList
        {
            get { return this.ParentNode == null ? this.treeList : this.ParentNode.TreeList; }
        }

        public int Count
        {
            get { return this.nodes.Count; }
        }

        public TreeListNode this[int index]
        {
            get { return this.nodes[index]; }
        }

        public int IndexOf(TreeListNode node)
        {
            return this.nodes.IndexOf(node);
        }

        /// <summary>
        /// The node and its subtree leave the tree.
        /// </summary>
        public void Remove(TreeListNode node)
        {
            if (this.nodes.Remove(node))
            {
                node.Owner = null;
            }
        }

        internal void Add(TreeListNode node)
        {
            this.nodes.Add(node);
            node.Owner = this;
        }

        internal void Move(TreeListNode node, int index)
        {
            if (this.nodes.Remove(node))
            {
                this.nodes.Insert(System.Math.Max(0, System.Math.Min(index, this.nodes.Count)), node);
            }
        }

        public IEnumerator<TreeListNode> GetEnumerator()
        {
            return this.nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
