// Stand-in for the host application's context menu support (torneTec.SystemDesk.Components):
// menu items on a WinForms ContextMenuStrip that show their command's text, image, shortcut and
// enabled state and run it when clicked, and the helper that asks a tree node for its default
// command.
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

namespace torneTec.SystemDesk.Components
{
    public static class StandardMenuID
    {
        public const int Paste = 100;
    }

    public static class StandardGuiCommands
    {
        public const int Rename = 101;
        public const int Delete = 102;
        public const int Cut = 103;
        public const int Copy = 104;
        public const int Help = 105;
        public const int LocateInPackageManager = 106;
        public const int LocateDefinition = 107;
    }

    public interface IContextMenuItems
    {
        ToolStripMenuItem CreateOrGetStandardMenuItem(string name, int id, IGuiCommand command);
    }

    public class ContextMenuItems : IContextMenuItems
    {
        public ContextMenuItems()
        {
            this.Menu = new ContextMenuStrip();
        }

        public ContextMenuStrip Menu { get; private set; }

        /// <summary>
        /// Gives the item of that name, made on the first call, bound to the given command.
        /// </summary>
        public ToolStripMenuItem CreateOrGetStandardMenuItem(string name, int id, IGuiCommand command)
        {
            ToolStripMenuItem item = this.Menu.Items[name] as ToolStripMenuItem;
            if (item == null)
            {
                item = new ToolStripMenuItem { Name = name };
                item.Click += (sender, e) => ((IGuiCommand)item.Tag).CallPrimaryEventHandler(EventArgs.Empty);
                this.Menu.Items.Add(item);
            }
            if (item.Tag != command)
            {
                item.Tag = command;
                command.EnabledChanged += (sender, e) =>
                {
                    if (item.Tag == sender)
                    {
                        item.Enabled = command.Enabled;
                    }
                };
            }
            item.Text = command.Text;
            item.ToolTipText = command.ToolTip;
            item.Image = command.Image;
            item.ShortcutKeyDisplayString = command.Keys == Keys.None ? null : command.Keys.ToString();
            item.Enabled = command.Enabled;
            return item;
        }
    }

    public interface IDefaultGuiCommands
    {
        IGuiCommand DefaultGuiCommand { get; set; }
    }

    public class DefaultGuiCommands : IDefaultGuiCommands
    {
        public IGuiCommand DefaultGuiCommand { get; set; }
    }

    public class ContextMenuHelper
    {
        /// <summary>
        /// Asks the node at the point, else the focused node, for its default command.
        /// </summary>
        public IGuiCommand GetDefaultGuiCommand(TreeList treeList, Point point, object contextObject)
        {
            TreeListNode node = treeList.ViewInfo.RowsInfo.GetNodeAt(point) ?? treeList.FocusedNode;
            if (node == null)
            {
                return null;
            }
            // The nodes answer through the library's IEntityTreeNode.OnGetDefaultGuiCommand; the
            // library references this assembly, so the method is found by its name.
            MethodInfo onGetDefaultGuiCommand = node.GetType().GetMethod("OnGetDefaultGuiCommand");
            if (onGetDefaultGuiCommand == null)
            {
                return null;
            }
            DefaultGuiCommands defaultGuiCommands = new DefaultGuiCommands();
            onGetDefaultGuiCommand.Invoke(node, new object[] { treeList, defaultGuiCommands, contextObject });
            return defaultGuiCommands.DefaultGuiCommand;
        }
    }
}
