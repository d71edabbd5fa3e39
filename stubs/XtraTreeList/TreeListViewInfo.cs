// Stand-in for the vendor's tree control (DevExpress.XtraTreeList): the row layout. Rows of the
// visible nodes (every ancestor expanded) are laid out top to bottom below the column header, and
// each row's data is indented by its level and the image.
using System.Collections.Generic;
using System.Drawing;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    public class TreeListViewInfo
    {
        internal TreeListViewInfo(TreeList treeList)
        {
            this.RowsInfo = new TreeListRowsInfo(treeList);
        }

        public TreeListRowsInfo RowsInfo { get; private set; }
    }

    public class TreeListRowsInfo
    {
        public const int ColumnPanelHeight = 20;
        public const int RowHeight = 18;
        public const int LevelIndent = 18;
        public const int ImageWidth = 18;

        private readonly TreeList treeList;

        internal TreeListRowsInfo(TreeList treeList)
        {
            this.treeList = treeList;
        }

        /// <summary>
        /// The row of a visible node, or null for a node that is not laid out.
        /// </summary>
        public RowInfo this[TreeListNode node]
        {
            get
            {
                int row = 0;
                foreach (TreeListNode visibleNode in this.VisibleNodes())
                {
                    if (visibleNode == node)
                    {
                        int top = ColumnPanelHeight + row * RowHeight;
                        int dataLeft = DataLeft(node);
                        return new RowInfo(
                            new Rectangle(0, top, this.treeList.Width, RowHeight),
                            new Rectangle(dataLeft, top, System.Math.Max(0, this.treeList.Width - dataLeft), RowHeight),
                            this.treeList.Font);
                    }
                    row++;
                }
                return null;
            }
        }

        /// <summary>
        /// The node whose row holds the point, or null.
        /// </summary>
        public TreeListNode GetNodeAt(Point point)
        {
            if (point.Y < ColumnPanelHeight)
            {
                return null;
            }
            int row = (point.Y - ColumnPanelHeight) / RowHeight;
            foreach (TreeListNode node in this.VisibleNodes())
            {
                if (row-- == 0)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// Where a node's data starts in its row: indented by its level, after the image.
        /// </summary>
        internal static int DataLeft(TreeListNode node)
        {
            return node.Level * LevelIndent + ImageWidth;
        }

        internal IEnumerable<TreeListNode> VisibleNodes()
        {
            return VisibleNodes(this.treeList.Nodes);
        }

        private static IEnumerable<TreeListNode> VisibleNodes(TreeListNodes nodes)
        {
            foreach (TreeListNode node in nodes)
            {
                yield return node;
                if (node.Expanded)
                {
                    foreach (TreeListNode child in VisibleNodes(node.Nodes))
                    {
                        yield return child;
                    }
                }
            }
        }
    }

    public class RowInfo
    {
        internal RowInfo(Rectangle bounds, Rectangle dataBounds, Font font)
        {
            this.Bounds = bounds;
            this.DataBounds = dataBounds;
            this.Appearance = new AppearanceObject { Font = font };
        }

        public Rectangle Bounds { get; private set; }

        public Rectangle DataBounds { get; private set; }

        public AppearanceObject Appearance { get; private set; }
    }

    public class AppearanceObject
    {
        public Font Font { get; set; }
    }
}
