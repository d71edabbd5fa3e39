using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Entities.EntityFoundation;
using torneTec.SystemDesk.Entities.EntityFoundation.Collections;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;

namespace torneTec.SystemDesk.Example
{
    /// <summary>
    /// An element of the example's model: a named entity in a package group, which may refer to
    /// other elements.
    /// </summary>
    public class Element : NamedEntity, IPackageElement
    {
        private static readonly Image Icon = new Bitmap(16, 16);

        public Element(string name, IBaseElement packageGroup)
            : base(name)
        {
            this.PackageGroup = packageGroup;
            this.References = new ObjectReferenceList<ObjectReference>();
            this.ActualImageInformation = new KeyValuePair<string, Image>("Element", Icon);
        }

        public IBaseElement PackageGroup { get; private set; }

        public ObjectReferenceList<ObjectReference> References { get; private set; }
    }

    /// <summary>
    /// The node of an element: it offers 'Locate Containing Package', and a double click edits
    /// its name.
    /// </summary>
    public class ElementTreeNode : NamedEntityTreeNode<INamedEntity>
    {
        public ElementTreeNode(int id, TreeListNodes owner)
            : base(id, owner)
        {
        }

        protected override bool ShowLocateInPackageManagerContextMenuItem
        {
            get { return true; }
        }

        public override void OnGetDefaultGuiCommand(object sender, IDefaultGuiCommands defaultGuiCommands, object contextObject)
        {
            base.OnGetDefaultGuiCommand(sender, defaultGuiCommands, contextObject);
            GuiCommand edit = new GuiCommand("Edit", null, null, Keys.None);
            edit.PrimaryEventHandler += (commandSender, e) => this.SelectAndEdit();
            defaultGuiCommands.DefaultGuiCommand = edit;
        }
    }

    /// <summary>
    /// Does the host application's part: a tree with the host's services, under a root node for
    /// the namespace a node with its elements and a node with the references of one element, and
    /// the calls that the host's tree view makes.
    /// </summary>
    public class ExampleHost
    {
        public ExampleHost(Namespace model, Element referencing)
        {
            this.BarKeeper = new BarKeeper();
            this.ProjectManager = new ProjectManager();
            ServiceContainer services = new ServiceContainer();
            services.AddService(typeof(IBarKeeper), this.BarKeeper);
            services.AddService(typeof(IProjectManager), this.ProjectManager);
            services.AddService(typeof(IDialogManager), new DialogManager());
            this.TreeList = new TreeList { Name = "ModelTree", Tag = services };
            this.TreeList.Columns.Add();
            this.TreeList.BeforeExpand += (sender, e) => ((IEntityTreeNode)e.Node).ToggleClick(sender, e);

            this.Root = new NamedEntityTreeNode<Namespace>(0, this.TreeList.Nodes);
            this.Root.Entity = model;

            this.Elements = new EntityTreeNodeCollection<ElementTreeNode, INamedEntity> { LazyLoading = true };
            this.Elements.CreateEntity = () => new Element("NewElement", model);
            this.ElementsNode = new CollectionParentTreeNode<ElementTreeNode, INamedEntity>(1, this.Root.Nodes, this.Elements);
            this.ElementsNode.Text = "Elements";
            this.Elements.CollectionParentTreeNode = this.ElementsNode;
            this.Elements.Owner = this.Root;
            this.Elements.SourceCollection = model.Elements;

            this.References = new ObjectReferenceTreeNodeCollection<ObjectReferenceTreeNode<Element>, Element>();
            this.ReferencesNode = new CollectionParentTreeNode<ObjectReferenceTreeNode<Element>, Element>(2, this.Root.Nodes, this.References);
            this.ReferencesNode.Text = "References of " + referencing.Name;
            this.References.CollectionParentTreeNode = this.ReferencesNode;
            this.References.Owner = this.Root;
            this.References.SourceCollection = referencing.References;
        }

        public TreeList TreeList { get; private set; }

        public BarKeeper BarKeeper { get; private set; }

        public ProjectManager ProjectManager { get; private set; }

        public NamedEntityTreeNode<Namespace> Root { get; private set; }

        public EntityTreeNodeCollection<ElementTreeNode, INamedEntity> Elements { get; private set; }

        public CollectionParentTreeNode<ElementTreeNode, INamedEntity> ElementsNode { get; private set; }

        public ObjectReferenceTreeNodeCollection<ObjectReferenceTreeNode<Element>, Element> References { get; private set; }

        public CollectionParentTreeNode<ObjectReferenceTreeNode<Element>, Element> ReferencesNode { get; private set; }

        /// <summary>
        /// The child node of the parent that shows the entity, or null.
        /// </summary>
        public static EntityTreeNodeBase NodeOf(TreeListNode parent, object entity)
        {
            foreach (TreeListNode node in parent.Nodes)
            {
                if (node.Tag == entity)
                {
                    return (EntityTreeNodeBase)node;
                }
            }
            return null;
        }

        /// <summary>
        /// Opens the node's context menu as the tree view does; null where the node cancels it.
        /// </summary>
        public ContextMenuItems OpenContextMenu(EntityTreeNodeBase node)
        {
            this.TreeList.SetFocusedNode(node);
            ContextMenuItems items = new ContextMenuItems();
            CancelEventArgs opening = new CancelEventArgs();
            node.ContextMenuStripOpening(items.Menu, opening);
            if (opening.Cancel)
            {
                return null;
            }
            node.OnModifyContextMenu(this.TreeList, items, node.ContextObject);
            return items;
        }

        public void CloseContextMenu(EntityTreeNodeBase node, ContextMenuItems items)
        {
            node.ContextMenuStripClosing(items.Menu, new ToolStripDropDownClosingEventArgs(ToolStripDropDownCloseReason.CloseCalled));
            node.DisconnectGuiCommands(node.ContextObject);
        }

        /// <summary>
        /// Opens the node's context menu, clicks the item of that name and closes the menu.
        /// </summary>
        public void RunMenuItem(EntityTreeNodeBase node, string itemName)
        {
            ContextMenuItems items = this.OpenContextMenu(node);
            items.Menu.Items[itemName].PerformClick();
            this.CloseContextMenu(node, items);
        }

        /// <summary>
        /// Edits the node's label to the new name as the tree view does; false where the edit is
        /// cancelled.
        /// </summary>
        public bool EditLabel(EntityTreeNodeBase node, string newName)
        {
            EntityTreeNodeLabelEditEventArgs args = new EntityTreeNodeLabelEditEventArgs(node);
            node.BeforeLabelEdit(this.TreeList, args);
            if (!args.CancelEdit)
            {
                args.NewEntityName = newName;
                node.ValidateEditedLabel(this.TreeList, args);
            }
            if (!args.CancelEdit)
            {
                node.AfterLabelEdit(this.TreeList, args);
            }
            return !args.CancelEdit;
        }

        public void DoubleClick(EntityTreeNodeBase node)
        {
            this.TreeList.SetFocusedNode(node);
            node.DoubleClick(this.TreeList, EventArgs.Empty);
        }

        /// <summary>
        /// The tree, a node a line: '-' expanded, '+' collapsed with children, then text and icon.
        /// </summary>
        public string Print()
        {
            StringBuilder text = new StringBuilder();
            Print(this.TreeList.Nodes, string.Empty, text);
            return text.ToString();
        }

        private static void Print(TreeListNodes nodes, string indent, StringBuilder text)
        {
            foreach (TreeListNode node in nodes)
            {
                string state = node.Expanded ? "-" : node.HasChildren ? "+" : " ";
                text.AppendLine(indent + state + " " + node.GetDisplayText(0) + "  (icon " + node.ImageIndex + ")");
                Print(node.Nodes, indent + "  ", text);
            }
        }
    }
}
