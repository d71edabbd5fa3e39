/*
 * Tests copy, cut and paste through the tree's context menu, and drag and drop between tree nodes.
 * Clipboard state lives in two places, the Windows clipboard and the static
 * ProjectClipboard.ClipboardData map from ids to entities, and neither is reset between tests, so
 * each test that reads the clipboard first sets or clears both itself. The drag tests build
 * DragEventArgs by hand and call the node and collection drag methods directly, without a real
 * drag. In those calls a key state of 8 is the Windows Forms Ctrl bit and 0 means no key is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Entities.EntityFoundation;
using torneTec.SystemDesk.Entities.EntityFoundation.Collections;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Entities.Projects.Clipboard;
using torneTec.SystemDesk.Example;
using Xunit;

namespace torneTec.SystemDesk.Tests
{
    /// <summary>
    /// Copy, cut and paste, and drag and drop.
    /// </summary>
    public class ClipboardTests : HostTest
    {
        /// <summary>
        /// The allowed effects of a drag whose source permits both copying and moving.
        /// </summary>
        private const DragDropEffects CopyOrMove = DragDropEffects.Copy | DragDropEffects.Move;

        /// <summary>
        /// One copy has to satisfy every lookup: by interface type, by id list, by type list and by
        /// multi-selection type check. A check with the set Namespace and Element passes because
        /// Element is in it, while NamedEntity alone fails.
        /// </summary>
        [Fact]
        public void CopyCommand_PutsTheElementWhereEveryClipboardLookUpFindsIt()
        {
            // Element nodes are built only when their branch expands, so ElementNode finds nothing
            // without this.
            this.ExpandAll();

            this.Host.RunMenuItem(this.ElementNode(this.Wheel), "CopyMenuItem");

            Assert.Same(this.Wheel, EntityTreeNodeBase.GetDataFromClipboard<INamedEntity>());
            Assert.True(EntityTreeNodeBase.IsTypeInClipboard<INamedEntity>());
            Assert.Equal(new[] { this.Wheel.Id }, EntityTreeNodeBase.GetEntityIdListFromClipboard());
            Assert.Equal(new[] { typeof(Element) }, EntityTreeNodeBase.GetEntityTypeListFromClipboard());
            Assert.True(EntityTreeNodeBase.ClipboardContainsMultiSelectionOf(typeof(Element)));
            Assert.True(EntityTreeNodeBase.ClipboardContainsMultiSelectionOf(new[] { typeof(Namespace), typeof(Element) }));
            Assert.False(EntityTreeNodeBase.ClipboardContainsMultiSelectionOf(typeof(NamedEntity)));
            List<BaseElement> pasted = new List<BaseElement>();
            // The paste delegate gets each clipboard entity in turn, and the call returns true
            // once something was pasted. Pasting from a copy leaves the Wheel in the model list,
            // which the next assertion checks.
            Assert.True(EntityTreeNodeBase.PasteMultiSelection(element => { pasted.Add(element); return true; }));
            Assert.Equal(new BaseElement[] { this.Wheel }, pasted);
            Assert.Contains(this.Wheel, this.Model.Elements);
        }

        /// <summary>
        /// Cut puts the Wheel on the clipboard just as copy does, then removes it from the model
        /// list, and the subtree drops its node.
        /// </summary>
        [Fact]
        public void CutCommand_CopiesTheElement_AndRemovesItFromItsList()
        {
            this.ExpandAll();

            this.Host.RunMenuItem(this.ElementNode(this.Wheel), "CutMenuItem");

            Assert.Same(this.Wheel, EntityTreeNodeBase.GetDataFromClipboard<INamedEntity>());
            Assert.DoesNotContain(this.Wheel, this.Model.Elements);
            Assert.Equal(new[] { "Engine", "Brake" }, Texts(this.Host.ElementsNode));
        }

        /// <summary>
        /// Both stores are emptied, and then loaded with data that does not resolve to an entity,
        /// and every lookup and paste must come back empty.
        /// </summary>
        [Fact]
        public void ClipboardLookUps_FindNothingInAnEmptyOrForeignClipboard()
        {
            // The Windows clipboard and the project map are cleared separately, since either one
            // alone could still hold an earlier test's copy.
            Clipboard.Clear();
            ProjectClipboard.ClipboardData.Clear();

            Assert.Null(EntityTreeNodeBase.GetDataFromClipboard<INamedEntity>());
            Assert.False(EntityTreeNodeBase.IsTypeInClipboard<INamedEntity>());
            Assert.Null(EntityTreeNodeBase.GetEntityIdListFromClipboard());
            Assert.Null(EntityTreeNodeBase.GetEntityTypeListFromClipboard());
            Assert.False(EntityTreeNodeBase.ClipboardContainsMultiSelectionOf(typeof(Element)));
            Assert.False(EntityTreeNodeBase.PasteMultiSelection(element => true));
            // A null type and an empty type array both throw ArgumentNullException, and so does a
            // null paste delegate.
            Assert.Throws<ArgumentNullException>(() => EntityTreeNodeBase.ClipboardContainsMultiSelectionOf((Type)null));
            Assert.Throws<ArgumentNullException>(() => EntityTreeNodeBase.ClipboardContainsMultiSelectionOf(new Type[0]));
            Assert.Throws<ArgumentNullException>(() => EntityTreeNodeBase.PasteMultiSelection(null));

            // An id the project clipboard doesn't hold, and data that is not an id.
            DataObject data = new DataObject();
            // A well-formed id that ClipboardData does not hold, so the lookup has no entity to
            // return.
            data.SetData(EntityTreeNodeBase.CreateClipboardId<INamedEntity>(), Guid.NewGuid());
            // A string where an id is expected under the Element format.
            data.SetData(EntityTreeNodeBase.CreateClipboardId<Element>(), "Wheel");
            // The id list holds a single unknown id, so PasteMultiSelection finds nothing to paste
            // and returns false.
            data.SetData("CF_EntityIdList", new List<Guid> { Guid.NewGuid() });
            Clipboard.SetDataObject(data);

            Assert.Null(EntityTreeNodeBase.GetDataFromClipboard<INamedEntity>());
            Assert.Null(EntityTreeNodeBase.GetDataFromClipboard<Element>());
            Assert.False(EntityTreeNodeBase.PasteMultiSelection(element => true));
        }

        /// <summary>
        /// Ids are pasted in list order and unknown ids are skipped. The list here is unknown,
        /// Brake, Wheel, so the delegate first sees Brake. It returns false, which stops the loop
        /// before Wheel, yet the call still returns true because Brake was pasted.
        /// </summary>
        [Fact]
        public void PasteMultiSelection_PastesInIdOrder_UntilTheDelegateRefuses()
        {
            ProjectClipboard.ClipboardData.Clear();
            // Only the Wheel and Brake are in the project map; the random id in the list below is
            // not.
            ProjectClipboard.ClipboardData[this.Wheel.Id] = this.Wheel;
            ProjectClipboard.ClipboardData[this.Brake.Id] = this.Brake;
            DataObject data = new DataObject();
            data.SetData("CF_EntityIdList", new List<Guid> { Guid.NewGuid(), this.Brake.Id, this.Wheel.Id });
            Clipboard.SetDataObject(data);
            List<BaseElement> pasted = new List<BaseElement>();

            Assert.True(EntityTreeNodeBase.PasteMultiSelection(element => { pasted.Add(element); return false; }));

            Assert.Equal(new BaseElement[] { this.Brake }, pasted);
        }

        /// <summary>
        /// Whether paste is enabled comes from the node's CanPasteEntity delegate, and a locked tag
        /// disables paste whatever the delegate returns.
        /// </summary>
        [Fact]
        public void PasteCommand_IsEnabledOnlyWhenAPasteDelegateAllows_AndRunsThePasteHandler()
        {
            // The tag is the model, whose IsLocked flag is set at the end of the test.
            IntermediateTreeNode group = new IntermediateTreeNode(9, this.Host.Root.Nodes) { RedirectContextMenu = false, Tag = this.Model };
            bool allow = false;
            int pastes = 0;
            group.CanPasteEntity = () => allow;
            group.AttachToPasteEventHandler((sender, e) => pastes++);

            // The paste command's Enabled state is set when the commands are connected, so after
            // allow changes they are connected a second time before Enabled is checked again.
            group.ConnectGuiCommands(null);
            // The named context command object is fetched from the bar keeper so its Enabled state
            // can be checked.
            IGuiCommand paste = this.Host.BarKeeper.GuiCommands.CreateOrGetContextCommand("EditPasteGuiCommand", null, null, null, 0, null, Keys.None);
            Assert.False(paste.Enabled);

            allow = true;
            group.ConnectGuiCommands(null);
            Assert.True(paste.Enabled);
            // Running the command's primary handler calls the handler attached to the node once.
            paste.CallPrimaryEventHandler(EventArgs.Empty);
            Assert.Equal(1, pastes);

            // The delegate still returns true, yet a locked model makes CanPaste false.
            this.Model.IsLocked = true;
            Assert.False(group.CanPaste);
        }

        /// <summary>
        /// A node's data object carries its entity under DraggedEntityCF and under a format built
        /// from "CF_" and the full type name, with the node text as plain text. A collection's data
        /// object holds under "CF_Multiple" an array of the data objects of its nodes, in tree
        /// order.
        /// </summary>
        [Fact]
        public void DragData_CarriesTheEntityUnderTheDraggedEntityAndTypeFormats_AndItsText_AndACollectionCarriesAllItsNodes()
        {
            this.ExpandAll();

            DataObject data = this.ElementNode(this.Wheel).GetDataObject();

            Assert.Same(this.Wheel, data.GetData(EntityTreeNodeBase.DraggedEntityCF));
            Assert.Same(this.Wheel, data.GetData("CF_" + typeof(Element).FullName));
            Assert.Equal("Wheel", data.GetText());

            DataObject[] all = (DataObject[])this.Host.Elements.GetDataObject().GetData("CF_Multiple");
            Assert.Equal(new[] { "Engine", "Wheel", "Brake" }, all.Select(node => node.GetText()));
        }

        /// <summary>
        /// A locked entity loses Move but keeps Copy. The parent node of the elements offers only
        /// Link and Scroll. Each kind of collection has a fixed set of effects: a plain collection
        /// All, a read-only one Copy and Link, a filtered one None.
        /// </summary>
        [Fact]
        public void DragActions_FollowTheCanFlags_AndTheKindOfCollection()
        {
            this.ExpandAll();
            EntityTreeNodeBase node = this.ElementNode(this.Wheel);
            DragDropEffects linkOrScroll = DragDropEffects.Link | DragDropEffects.Scroll;

            Assert.Equal(linkOrScroll | CopyOrMove, node.GetDragAction());
            this.Wheel.IsLocked = true;
            Assert.Equal(linkOrScroll | DragDropEffects.Copy, node.GetDragAction());
            Assert.Equal(linkOrScroll, this.Host.ElementsNode.GetDragAction());
            Assert.Equal(DragDropEffects.All, this.Host.Elements.GetDragAction());
            Assert.Equal(DragDropEffects.Copy | DragDropEffects.Link, new ReadOnlyEntityTreeNodeCollection<ElementTreeNode, INamedEntity>().GetDragAction());
            Assert.Equal(DragDropEffects.None, new FilteredEntityTreeNodeCollection<ElementTreeNode, INamedEntity>().GetDragAction());
        }

        [Fact]
        public void DragDropEffect_IsCopyWithCtrl_MoveWhereValid_ElseCopyOrNone()
        {
            // Ctrl with Copy allowed gives Copy.
            Assert.Equal(DragDropEffects.Copy, EntityTreeNodeBase.DetermineDragDropEffect(Drag(null, 8, CopyOrMove, DragDropEffects.None), true));
            // No key, Move allowed and a true second argument gives Move.
            Assert.Equal(DragDropEffects.Move, EntityTreeNodeBase.DetermineDragDropEffect(Drag(null, 0, CopyOrMove, DragDropEffects.None), true));
            // With a false second argument the result is Copy, even though the drag only allowed
            // Move.
            Assert.Equal(DragDropEffects.Copy, EntityTreeNodeBase.DetermineDragDropEffect(Drag(null, 0, DragDropEffects.Move, DragDropEffects.None), false));
            // Ctrl when only Link is allowed gives None.
            Assert.Equal(DragDropEffects.None, EntityTreeNodeBase.DetermineDragDropEffect(Drag(null, 8, DragDropEffects.Link, DragDropEffects.None), true));
        }

        /// <summary>
        /// Ctrl over the parts node gives Copy and the drop goes through AddDraggedEntity; a drag
        /// without a key gives Move and goes through MoveDraggedEntity. Both effects are checked on
        /// the same args after DragOver and after DragDrop.
        /// </summary>
        [Fact]
        public void CollectionParentNode_TakesADraggedEntityOfItsTypeThroughItsAddOrMoveDelegate()
        {
            this.ExpandAll();
            EntityList<Element> parts = new EntityList<Element>();
            CollectionParentTreeNode<NamedEntityTreeNode<Element>, Element> partsNode = this.AddParts(parts);

            DragEventArgs copy = Drag(this.ElementNode(this.Wheel).GetDataObject(), 8, CopyOrMove, DragDropEffects.None);
            partsNode.DragOver(this.Host.TreeList, copy);
            Assert.Equal(DragDropEffects.Copy, copy.Effect);
            partsNode.DragDrop(this.Host.TreeList, copy);
            Assert.Equal(DragDropEffects.Copy, copy.Effect);

            DragEventArgs move = Drag(this.ElementNode(this.Brake).GetDataObject(), 0, CopyOrMove, DragDropEffects.None);
            partsNode.DragOver(this.Host.TreeList, move);
            Assert.Equal(DragDropEffects.Move, move.Effect);
            partsNode.DragDrop(this.Host.TreeList, move);

            // The copied Wheel stays in the model, and the moved Brake leaves it, as the delegates
            // in AddParts do.
            Assert.Equal(new[] { "Wheel", "Brake" }, Texts(partsNode));
            Assert.Equal(new[] { "Engine", "Wheel" }, Texts(this.Host.ElementsNode));

            // An entity the collection has already can't be moved into it.
            DragEventArgs again = Drag(this.ElementNode(this.Wheel).GetDataObject(), 0, CopyOrMove, DragDropEffects.Move);
            partsNode.DragOver(this.Host.TreeList, again);
            Assert.Equal(DragDropEffects.None, again.Effect);
        }

        /// <summary>
        /// An intermediate node has no drop delegates of its own, so its DragOver and DragDrop
        /// reach the parts node above it and the Wheel lands in parts.
        /// </summary>
        [Fact]
        public void NodesWithoutDropDelegates_HandTheDragOnToTheirParent()
        {
            this.ExpandAll();
            EntityList<Element> parts = new EntityList<Element>();
            CollectionParentTreeNode<NamedEntityTreeNode<Element>, Element> partsNode = this.AddParts(parts);
            IntermediateTreeNode group = new IntermediateTreeNode(9, partsNode.Nodes);

            DragEventArgs copy = Drag(this.ElementNode(this.Wheel).GetDataObject(), 8, DragDropEffects.Copy, DragDropEffects.None);
            group.DragOver(this.Host.TreeList, copy);
            group.DragDrop(this.Host.TreeList, copy);
            Assert.Equal(DragDropEffects.Copy, copy.Effect);
            Assert.Equal(new[] { this.Wheel }, parts);

            // Without delegates the collection parent hands on to the root, which refuses drops.
            partsNode.AddDraggedEntity = null;
            partsNode.MoveDraggedEntity = null;
            DragEventArgs handedOn = Drag(this.ElementNode(this.Brake).GetDataObject(), 8, DragDropEffects.Copy, DragDropEffects.Copy);
            partsNode.DragOver(this.Host.TreeList, handedOn);
            Assert.Equal(DragDropEffects.None, handedOn.Effect);
        }

        /// <summary>
        /// Builds drag args at mouse position 0, 0 with the given key state, allowed effects and
        /// starting effect.
        /// </summary>
        private static DragEventArgs Drag(IDataObject data, int keyState, DragDropEffects allowed, DragDropEffects effect)
        {
            return new DragEventArgs(data, keyState, 0, 0, allowed, effect);
        }

        /// <summary>
        /// Adds under the root a node for a list of elements that takes dragged elements: copied
        /// ones are added, moved ones leave the model's elements.
        /// </summary>
        private CollectionParentTreeNode<NamedEntityTreeNode<Element>, Element> AddParts(EntityList<Element> parts)
        {
            // The collection and its parent node are tied to each other in both directions, and
            // the owner and source list are set before Expand builds the nodes.
            EntityTreeNodeCollection<NamedEntityTreeNode<Element>, Element> collection = new EntityTreeNodeCollection<NamedEntityTreeNode<Element>, Element>();
            CollectionParentTreeNode<NamedEntityTreeNode<Element>, Element> partsNode =
                new CollectionParentTreeNode<NamedEntityTreeNode<Element>, Element>(3, this.Host.Root.Nodes, collection);
            partsNode.Text = "Parts";
            // Copying only appends the element to parts. Moving also takes it out of the model
            // list, which removes its node from the elements subtree.
            partsNode.AddDraggedEntity = element => { parts.Add(element); return true; };
            partsNode.MoveDraggedEntity = element => { this.Model.Elements.Remove(element); parts.Add(element); return true; };
            collection.CollectionParentTreeNode = partsNode;
            collection.Owner = this.Host.Root;
            collection.SourceCollection = parts;
            partsNode.Expand();
            return partsNode;
        }
    }
}
