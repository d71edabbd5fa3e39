/*
 * Drives the example host's tree to test entity tree nodes: text and icon tracking, tree path and
 * on-screen geometry, label editing and its refusals, and context menus bound to shared GUI
 * commands. It also covers double click, sorting of children, the locate commands and help. Tests
 * that read rows on screen expand the tree first with the fixture's ExpandAll. Nodes are found by
 * entity through ElementNode and ReferenceNode. Errors are read from the fixture's Displayed and
 * Submitted lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.EntityFoundation;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Example;
using Xunit;

namespace torneTec.SystemDesk.Tests
{
    /// <summary>
    /// A node's text and icon, rename, context menu, double click, sorting, locate and help.
    /// </summary>
    public class NodeTests : HostTest
    {
        [Fact]
        public void Node_ShowsNameAndIcon_AndFollowsNameAndImageChanges()
        {
            this.ExpandAll();
            EntityTreeNodeBase node = this.ElementNode(this.Wheel);
            // The icon is looked up by key in the shared image list, and the node uses the same
            // index whether selected or not.
            int icon = EntityTreeNodeBase.TreeNodeIcons.Images.IndexOfKey("Element");
            Assert.Equal("Wheel", node.Text);
            Assert.True(icon >= 0);
            Assert.Equal(icon, node.ImageIndex);
            Assert.Equal(icon, node.SelectImageIndex);

            this.Wheel.Name = "Tyre";
            // Giving new image information under the key 'Tyre' moves the node's icon to that
            // key's index in the shared list.
            this.Wheel.ActualImageInformation = new KeyValuePair<string, Image>("Tyre", new Bitmap(16, 16));

            Assert.Equal("Tyre", node.Text);
            Assert.Equal(EntityTreeNodeBase.TreeNodeIcons.Images.IndexOfKey("Tyre"), node.ImageIndex);
            // The reference node for Wheel follows the rename too, not just the element node.
            Assert.Equal("Tyre", this.ReferenceNode(this.Wheel).Text);
        }

        [Fact]
        public void ReferenceNode_ShowsTheTargetsIconWithTheReferenceOverlay()
        {
            EntityTreeNodeBase node = this.ReferenceNode(this.Wheel);
            ImageList.ImageCollection images = EntityTreeNodeBase.TreeNodeIcons.Images;
            // A reference node uses its own key, the target's key plus '_Reference', rather than
            // the plain element icon.
            int icon = images.IndexOfKey("Element_Reference");

            Assert.Equal(icon, node.ImageIndex);
            Assert.Equal(icon, node.SelectImageIndex);
            // At pixel (1, 14), near the lower left of a 16 by 16 icon, the plain icon is
            // transparent but the reference icon is not; that is where the overlay is drawn.
            Assert.Equal(0, ((Bitmap)images[images.IndexOfKey("Element")]).GetPixel(1, 14).A);
            Assert.NotEqual(0, ((Bitmap)images[icon]).GetPixel(1, 14).A);
        }

        [Fact]
        public void NameThatCannotBeRead_ShowsUnknown_AndSubmitsTheReason()
        {
            Element deleted = new Element("Gone", this.Model);
            deleted.Delete();
            // The node is built under the root with id 9 and no entity; setting Entity afterwards
            // fills in its text.
            NamedEntityTreeNode<Element> node = new NamedEntityTreeNode<Element>(9, this.Host.Root.Nodes);

            node.Entity = deleted;

            Assert.Equal("<Unknown>", node.Text);
            // An unreadable name is reported through Submitted, not Displayed, and the node shows
            // '<Unknown>'.
            Assert.Contains("deleted", Assert.Single(this.Submitted).Text);
        }

        [Fact]
        public void PathBoundsAndLocation_ComeFromTheTree()
        {
            this.ExpandAll();
            EntityTreeNodeBase node = this.ElementNode(this.Wheel);
            // Bounds end after the node's text, so the text width is measured with the tree's own
            // font.
            int textWidth = TextRenderer.MeasureText("Wheel", this.Host.TreeList.Font).Width;

            // Rows: Model, Elements, Engine, Wheel; Wheel is two levels deep.
            Assert.Equal(@"Model\Elements\Wheel", node.Path);
            Assert.Equal(new Point(54, 74), node.Location);
            // Bounds start at column 0 and end after the text at 54 plus the measured width. They
            // are one row of 18 pixels tall, from y 74.
            Assert.Equal(new Rectangle(0, 74, 54 + textWidth, 18), node.Bounds);

            // Collapsing Elements hides Wheel's row, so Location and Bounds both become empty.
            this.Host.ElementsNode.Collapse();
            Assert.Equal(Point.Empty, node.Location);
            Assert.Equal(Rectangle.Empty, node.Bounds);
        }

        [Fact]
        public void RenameCommand_OpensTheEditor_AndTheLabelEditRenames()
        {
            this.ExpandAll();
            EntityTreeNodeBase node = this.ElementNode(this.Wheel);

            // Menu items are run by name; the rename item opens the in-place editor on that node.
            this.Host.RunMenuItem(node, "RenameMenuItem");
            Assert.Same(node, this.Host.TreeList.EditingNode);

            // An accepted edit returns true and renames the entity, and the node text follows.
            Assert.True(this.Host.EditLabel(node, "Tyre"));
            Assert.Equal("Tyre", this.Wheel.Name);
            Assert.Equal("Tyre", node.Text);
        }

        [Fact]
        public void InvalidName_CancelsTheEdit_WithCheckSetNameError()
        {
            this.ExpandAll();
            EntityTreeNodeBase node = this.ElementNode(this.Wheel);

            // A blank name fails CheckSetName, so the edit is cancelled, the old name stays and
            // error 1001 is displayed with the check's reason.
            Assert.False(this.Host.EditLabel(node, " "));

            Assert.Equal("Wheel", this.Wheel.Name);
            AssertMessage(Assert.Single(this.Displayed), 1001, "must not be empty");
        }

        [Fact]
        public void Editing_IsCancelledWhereRenamingIsNotAllowed()
        {
            this.ExpandAll();
            ElementTreeNode lockedNode = (ElementTreeNode)this.ElementNode(this.Wheel);
            // Locking happens after the node exists, so the refusal is checked at edit time.
            this.Wheel.IsLocked = true;
            FixedNameNode fixedNode = new FixedNameNode(9, this.Host.Root.Nodes);
            fixedNode.Entity = this.Brake;

            // A locked element refuses renaming, so no editor opens.
            lockedNode.SelectAndEdit();

            Assert.Null(this.Host.TreeList.EditingNode);
            Assert.False(this.Host.EditLabel(lockedNode, "Tyre"));
            Assert.False(this.Host.EditLabel(fixedNode, "Disc"));
            // Three refusals are checked: a locked element, a node that hides its rename item, and
            // the collection node, whose text is fixed.
            Assert.False(this.Host.EditLabel(this.Host.ElementsNode, "Parts"));
            Assert.Equal(new[] { "Engine", "Wheel", "Brake" }, this.Model.Elements.Select(element => element.Name));
            Assert.Equal("Elements", this.Host.ElementsNode.Text);
        }

        [Fact]
        public void ContextMenuOfAnElement_BindsItsItemsToCommandsWithTextImageShortcutAndState()
        {
            this.ExpandAll();
            EntityTreeNodeBase node = this.ElementNode(this.Wheel);

            // Menu order and state below are for an unlocked element. Rename and 'Locate
            // Containing Package...' have no image. Each item's Tag holds its IGuiCommand.
            ContextMenuItems items = this.Host.OpenContextMenu(node);

            ToolStripItem[] menu = items.Menu.Items.Cast<ToolStripItem>().ToArray();
            Assert.Equal(new[] { "Paste", "Rename", "Delete", "Cut", "Copy", "Help", "Locate Containing Package..." }, menu.Select(item => item.Text));
            Assert.Equal(new[] { false, true, true, true, true, true, true }, menu.Select(item => item.Enabled));
            Assert.Equal(new[] { true, false, true, true, true, true, false }, menu.Select(item => item.Image != null));
            Assert.Equal(Keys.F2, ((IGuiCommand)menu[1].Tag).Keys);
            Assert.Equal(Keys.C | Keys.Control, ((IGuiCommand)menu[4].Tag).Keys);

            // The menu is closed before the element is locked and the menu reopened, as each open
            // is paired with a close.
            this.Host.CloseContextMenu(node, items);
            this.Wheel.IsLocked = true;
            items = this.Host.OpenContextMenu(node);
            // When locked, Paste, Rename, Delete and Cut are disabled, while Copy, Help and Locate
            // stay enabled.
            Assert.Equal(new[] { false, false, false, false, true, true, true }, items.Menu.Items.Cast<ToolStripItem>().Select(item => item.Enabled));
            this.Host.CloseContextMenu(node, items);

            // Closed, the node's handlers are gone from the shared commands.
            Clipboard.Clear();
            ((IGuiCommand)menu[4].Tag).CallPrimaryEventHandler(EventArgs.Empty);
            // The clipboard was cleared just before, so only a Copy handler still attached could
            // have put an entity there.
            Assert.False(EntityTreeNodeBase.IsTypeInClipboard<INamedEntity>());
        }

        [Fact]
        public void ContextMenuOfAReference_OffersRemoveAndLocateDefinition()
        {
            ContextMenuItems items = this.Host.OpenContextMenu(this.ReferenceNode(this.Wheel));

            // A reference node offers only rename, remove and locate definition, with none of the
            // clipboard items.
            Assert.Equal(new[] { "Rename", "Remove", "Locate Definition in Project..." }, items.Menu.Items.Cast<ToolStripItem>().Select(item => item.Text));
        }

        [Fact]
        public void CollectionParentAndIntermediateNodes_HandTheMenuOnToTheirParent()
        {
            IntermediateTreeNode group = new IntermediateTreeNode(9, this.Host.Root.Nodes);

            // Both the collection node and the intermediate node get a menu holding the rename
            // item, which they take from their parent.
            Assert.NotNull(this.Host.OpenContextMenu(this.Host.ElementsNode).Menu.Items["RenameMenuItem"]);
            Assert.NotNull(this.Host.OpenContextMenu(group).Menu.Items["RenameMenuItem"]);

            group.RedirectContextMenu = false;
            // With redirection turned off, the intermediate node has no menu and OpenContextMenu
            // returns null.
            Assert.Null(this.Host.OpenContextMenu(group));
        }

        [Fact]
        public void DoubleClick_RunsTheDefaultCommandOfTheNodeAtThePoint()
        {
            this.ExpandAll();
            EntityTreeNodeBase engineNode = this.ElementNode(this.Engine);

            // For an element, the default command is rename, so the double-clicked node goes into
            // edit mode.
            this.Host.DoubleClick(engineNode);
            Assert.Same(engineNode, this.Host.TreeList.EditingNode);

            // At the row of 'Wheel', its default command runs.
            engineNode.DoubleClick(this.Host.TreeList, new TreeNodeMouseClickEventArgs(null, MouseButtons.Left, 2, 60, 80));
            // The point (60, 80) falls inside Wheel's row, which spans y 74 to 92 in this layout,
            // so the node at the point decides, not the sender.
            Assert.Same(this.ElementNode(this.Wheel), this.Host.TreeList.EditingNode);
        }

        [Fact]
        public void SetChildsSorted_SortsAnEntityThatSortsItsChildren_AndTheSubtreeFollows()
        {
            this.ExpandAll();

            Assert.True(this.Host.ElementsNode.AreChildsSortable);
            // Sorting reorders the model's own element list, and the tree's children are rebuilt
            // in that order.
            Assert.True(this.Host.ElementsNode.SetChildsSorted(true));

            Assert.Equal(new[] { "Brake", "Engine", "Wheel" }, this.Model.Elements.Select(element => element.Name));
            Assert.Equal(new[] { "Brake", "Engine", "Wheel" }, Texts(this.Host.ElementsNode));
        }

        [Fact]
        public void Sorting_IsRefusedWhereNoEntitySortsItsChildren_AndIntermediateNodesAskTheirParent()
        {
            this.ExpandAll();
            EntityTreeNodeBase reference = this.ReferenceNode(this.Wheel);
            IntermediateTreeNode group = new IntermediateTreeNode(9, this.Host.Root.Nodes);

            // Neither the root, a single element nor a reference sorts its children, so all refuse
            // and the model order stays as added.
            Assert.False(this.Host.Root.SetChildsSorted(false));
            Assert.False(this.ElementNode(this.Wheel).SetChildsSorted(true));
            Assert.False(reference.AreChildsSortable);
            Assert.False(reference.SetChildsSorted(true));
            Assert.False(this.Host.ElementsNode.AreChildsSorted);
            Assert.Equal(new[] { "Engine", "Wheel", "Brake" }, this.Model.Elements.Select(element => element.Name));

            Assert.True(group.AreChildsSortable);
            // The intermediate node reports itself sortable, and sorting through it reorders the
            // model's elements, even though the root refused.
            Assert.True(group.SetChildsSorted(true));
            Assert.Equal(new[] { "Brake", "Engine", "Wheel" }, this.Model.Elements.Select(element => element.Name));
        }

        [Fact]
        public void LocateCommands_SelectTheTargetAndThePackageGroup()
        {
            this.ExpandAll();
            // The loose element is built with null instead of the model but added to the model's
            // list, so it has no package to locate.
            Element loose = new Element("Loose", null);
            this.Model.Elements.Add(loose);

            this.Host.RunMenuItem(this.ReferenceNode(this.Wheel), "LocateDefinitionContextMenuItem");
            this.Host.RunMenuItem(this.ElementNode(this.Brake), "LocateInPackageManagerMenuItem");
            ContextMenuItems items = this.Host.OpenContextMenu(this.ElementNode(loose));

            // Locate definition selects the reference's target, and locate in package selects the
            // element's package group.
            Assert.Same(this.Wheel, this.Host.ProjectManager.Projects.SelectedInProjectExplorer);
            Assert.Same(this.Model, this.Host.ProjectManager.Projects.SelectedPackageGroup);
            // For the element without a package, the item is disabled in the opened menu.
            Assert.False(items.Menu.Items["LocateInPackageManagerMenuItem"].Enabled);
        }

        [Fact]
        public void HelpCommand_ShowsTheElementsHelp_OrTheIndexWithoutAnEntity()
        {
            this.ExpandAll();
            // This node never gets an entity, so help has no element type to show.
            ElementTreeNode empty = new ElementTreeNode(9, this.Host.Root.Nodes);

            this.Host.RunMenuItem(this.ElementNode(this.Wheel), "HelpMenuItem");
            // An element's help page is named by the full name of its type.
            Assert.Equal(typeof(Element).FullName, HelpManager.ShownPage);

            this.Host.RunMenuItem(empty, "HelpMenuItem");
            Assert.Equal(HelpManager.IndexPage, HelpManager.ShownPage);
        }

        /// <summary>
        /// A node that hides its rename item.
        /// </summary>
        private class FixedNameNode : NamedEntityTreeNode<Element>
        {
            public FixedNameNode(int id, TreeListNodes owner)
                : base(id, owner)
            {
            }

            /// <summary>
            /// Returning false hides the rename item, and label edits on such a node are then
            /// refused, as the editing test checks.
            /// </summary>
            protected override bool ShowRenameContextMenuItem
            {
                get { return false; }
            }
        }
    }
}
