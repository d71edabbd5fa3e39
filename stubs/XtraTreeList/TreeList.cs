// Stand-in for the vendor's tree control (DevExpress.XtraTreeList.TreeList), which no registry
// serves. It keeps a real node tree in memory with focus, selection, an editor that opens only
// when the tree is editable, and a row layout computed for the visible rows. It does not paint.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    /// <summary>
    /// The tree control. The host puts an IServiceProvider into Tag and handles BeforeExpand.
    /// </summary>
    public class TreeList : Control
    {
        private int updateDepth;

        public TreeList()
        {
            this.Nodes = new TreeListNodes(this, null);
            this.Columns = new TreeListColumnCollection(this);
            this.ViewInfo = new TreeListViewInfo(this);
            this.Selection = new TreeListMultiSelection();
            this.OptionsSelection = new TreeListOptionsSelection();
            this.OptionsBehavior = new TreeListOptionsBehavior();
        }

        /// <summary>
        /// Raised before a node expands, while its Expanded is still false, so that the host can
        /// load the node's children.
        /// </summary>
        public event EventHandler<NodeEventArgs> BeforeExpand;

        public TreeListNodes Nodes { get; private set; }

        public TreeListColumnCollection Columns { get; private set; }

        public TreeListViewInfo ViewInfo { get; private set; }

        public TreeListMultiSelection Selection { get; private set; }

        public TreeListOptionsSelection OptionsSelection { get; private set; }

        public TreeListOptionsBehavior OptionsBehavior { get; private set; }

        public TreeListNode FocusedNode { get; private set; }

        /// <summary>
        /// The node whose editor is open, or null.
        /// </summary>
        public TreeListNode EditingNode { get; private set; }

        /// <summary>
        /// True between BeginUpdate and the EndUpdate that matches the outermost BeginUpdate.
        /// </summary>
        public bool IsUpdating
        {
            get { return this.updateDepth > 0; }
        }

        public void BeginUpdate()
        {
            this.updateDepth++;
        }

        public void EndUpdate()
        {
            if (this.updateDepth > 0)
            {
                this.updateDepth--;
            }
        }

        public void DeleteNode(TreeListNode node)
        {
            if (node != null && node.Owner != null)
            {
                node.Owner.Remove(node);
            }
        }

        /// <summary>
        /// Moves the node among its siblings; an index past the end puts it last.
        /// </summary>
        public void SetNodeIndex(TreeListNode node, int index)
        {
            node.Owner.Move(node, index);
        }

        public void SetFocusedNode(TreeListNode node)
        {
            this.FocusedNode = node;
        }

        /// <summary>
        /// Opens the editor on the focused node, only when the tree is editable.
        /// </summary>
        public void ShowEditor()
        {
            if (this.OptionsBehavior.Editable && this.FocusedNode != null)
            {
                this.EditingNode = this.FocusedNode;
            }
        }

        internal void RaiseBeforeExpand(TreeListNode node)
        {
            EventHandler<NodeEventArgs> handler = this.BeforeExpand;
            if (handler != null)
            {
                handler(this, new NodeEventArgs(node));
            }
        }
    }

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(TreeListNode node)
        {
            this.Node = node;
        }

        public TreeListNode Node { get; private set; }
    }

    public class TreeListOptionsSelection
    {
        public bool MultiSelect { get; set; }
    }

    public class TreeListOptionsBehavior
    {
        public bool Editable { get; set; }
    }

    public class TreeListMultiSelection
    {
        private readonly List<TreeListNode> nodes = new List<TreeListNode>();

        /// <summary>
        /// Makes the given node the only selected one.
        /// </summary>
        public void Set(TreeListNode node)
        {
            this.nodes.Clear();
            this.nodes.Add(node);
        }

        public bool Contains(TreeListNode node)
        {
            return this.nodes.Contains(node);
        }
    }

    public class TreeListColumnCollection
    {
        private readonly TreeList treeList;
        private readonly List<TreeListColumn> columns = new List<TreeListColumn>();

        internal TreeListColumnCollection(TreeList treeList)
        {
            this.treeList = treeList;
        }

        public int Count
        {
            get { return this.columns.Count; }
        }

        public TreeListColumn this[int index]
        {
            get { return this.columns[index]; }
        }

        public TreeListColumn Add()
        {
            TreeListColumn column = new TreeListColumn(this.treeList, this.columns.Count);
            this.columns.Add(column);
            return column;
        }
    }

    public class TreeListColumn
    {
        private readonly TreeList treeList;
        private readonly int index;

        internal TreeListColumn(TreeList treeList, int index)
        {
            this.treeList = treeList;
            this.index = index;
        }

        public int Width { get; set; }

        /// <summary>
        /// Sets the width to the widest text this column shows in a visible row, indent included.
        /// </summary>
        public void BestFit()
        {
            int width = 0;
            foreach (TreeListNode node in this.treeList.ViewInfo.RowsInfo.VisibleNodes())
            {
                int textWidth = TextRenderer.MeasureText(node.GetDisplayText(this.index), this.treeList.Font).Width;
                width = Math.Max(width, TreeListRowsInfo.DataLeft(node) + textWidth);
            }
            this.Width = width;
        }
    }
}
