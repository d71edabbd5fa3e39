/*
 * Tests how entity lists fill tree subtrees and keep them in step, for plain, filtered and
 * object-reference collections, along with the add, delete, remove and move commands. Nodes are
 * built lazily on expand. A list change behind a collapsed branch is kept back until that branch
 * is rebuilt, though removals still show at once. Filtered collections keep a
 * FilteredSourceCollection that follows the list through the filter. The tests run against the
 * base class's model, whose elements start as Engine, Wheel, Brake, and whose Engine references
 * the Wheel and the Brake. Errors go to the base class's Displayed list, and the expand timing
 * lines go to LogLines.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Entities.EntityFoundation;
using torneTec.SystemDesk.Entities.EntityFoundation.Collections;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Example;
using Xunit;

namespace torneTec.SystemDesk.Tests
{
    /// <summary>
    /// Subtrees filled from entity lists and kept in step with them, and the add, delete and move
    /// commands.
    /// </summary>
    public class CollectionTests : HostTest
    {
        /// <summary>
        /// Traced from Engine, Wheel, Brake: the add gives E W B Seat; the insert gives E Door W B
        /// S; the remove gives E D B S; Move(0, 2) gives D B E S; replacing index 0 gives Mirror B
        /// E S.
        /// </summary>
        [Fact]
        public void Subtree_FollowsAddsInsertsRemovesReplacesAndMovesOfTheList()
        {
            this.ExpandAll();
            Assert.Equal(new[] { "Engine", "Wheel", "Brake" }, Texts(this.Host.ElementsNode));

            this.AddElement("Seat");
            this.Model.Elements.Insert(1, new Element("Door", this.Model));
            this.Model.Elements.Remove(this.Wheel);
            this.Model.Elements.Move(0, 2);
            this.Model.Elements[0] = new Element("Mirror", this.Model);

            Assert.Equal(new[] { "Mirror", "Brake", "Engine", "Seat" }, Texts(this.Host.ElementsNode));
            Assert.Null(this.ElementNode(this.Wheel));

            // Clearing the list empties the subtree.
            this.Model.Elements.Clear();
            Assert.Empty(Texts(this.Host.ElementsNode));
        }

        /// <summary>
        /// Before its first expand the node has no child nodes yet reports HasChildren, so the tree
        /// shows an expander. Expanding builds the nodes, logs a timing line naming the node, and
        /// leaves the tree list out of its update state.
        /// </summary>
        [Fact]
        public void LazyLoading_BuildsTheNodesOnExpand_WithAPerformanceLogEntry()
        {
            Assert.Equal(0, this.Host.ElementsNode.Nodes.Count);
            Assert.True(this.Host.ElementsNode.HasChildren);

            this.Host.ElementsNode.Expand();

            Assert.Equal(new[] { "Engine", "Wheel", "Brake" }, Texts(this.Host.ElementsNode));
            Assert.Contains(this.LogLines, line => line.StartsWith("TreeNode aufklappen (") && line.Contains("Elements") && line.EndsWith(" ms"));
            Assert.False(this.Host.TreeList.IsUpdating);
        }

        /// <summary>
        /// Behind a collapsed root, the add and the move are held back while the remove shows at
        /// once. Expanding the root alone does not rebuild the elements, so the elements node is
        /// collapsed and expanded again. The rebuilt list is E W B Seat, then W E B S after Move(0,
        /// 1), then W E S once Brake is removed.
        /// </summary>
        [Fact]
        public void CollapsedBranch_DefersAddsAndMovesUntilExpand()
        {
            this.ExpandAll();
            this.Host.Root.Collapse();

            Element seat = this.AddElement("Seat");
            this.Model.Elements.Move(0, 1);
            Assert.Equal(new[] { "Engine", "Wheel", "Brake" }, Texts(this.Host.ElementsNode));

            this.Model.Elements.Remove(this.Brake);
            Assert.Equal(new[] { "Engine", "Wheel" }, Texts(this.Host.ElementsNode));

            this.Host.Root.Expand();
            this.Host.ElementsNode.Collapse();
            this.Host.ElementsNode.Expand();
            Assert.Equal(new[] { "Wheel", "Engine", "Seat" }, Texts(this.Host.ElementsNode));
            // The rebuilt node is tagged with the very entity that was added.
            Assert.Same(seat, this.ElementNode(seat).Tag);

            // The rebuild re-attached the list handler, so later changes still show at once.
            this.Model.Elements.Remove(seat);
            Assert.Equal(new[] { "Wheel", "Engine" }, Texts(this.Host.ElementsNode));
        }

        /// <summary>
        /// A deleted model's node is not expanded, so no timing line mentions it.
        /// </summary>
        [Fact]
        public void DeletedElement_IsNotExpanded()
        {
            this.Model.Delete();
            this.Host.Root.Expand();
            Assert.DoesNotContain(this.LogLines, line => line.Contains("Model"));
        }

        /// <summary>
        /// A new source list detaches the old nodes and the old list is no longer followed: an
        /// element added to the model afterwards does not appear.
        /// </summary>
        [Fact]
        public void ReplacingTheSourceList_RemovesTheOldNodes()
        {
            this.ExpandAll();
            EntityList<INamedEntity> parts = new EntityList<INamedEntity> { new Element("Seat", this.Model) };
            EntityTreeNodeBase engineNode = this.ElementNode(this.Engine);

            this.Host.Elements.SourceCollection = parts;
            this.Host.ElementsNode.Expand();

            Assert.Equal(new[] { "Seat" }, Texts(this.Host.ElementsNode));
            Assert.Null(engineNode.TreeList);
            this.AddElement("Door");
            Assert.Equal(new[] { "Seat" }, Texts(this.Host.ElementsNode));
        }

        /// <summary>
        /// Setting EntityFilter rebuilds both the nodes and FilteredSourceCollection, keeping the
        /// order of the source list.
        /// </summary>
        [Fact]
        public void FilteredSubtree_ShowsOnlyPassingEntities_AndANewFilterRebuilds()
        {
            FilteredEntityTreeNodeCollection<ElementTreeNode, INamedEntity> filtered = this.AddFilteredCollection(element => element.Name != "Wheel");
            Assert.Equal(new[] { "Engine", "Brake" }, Texts(filtered.CollectionParentTreeNode));

            filtered.EntityFilter = element => element.Name.StartsWith("B") || element.Name.StartsWith("W");

            Assert.Equal(new[] { "Wheel", "Brake" }, Texts(filtered.CollectionParentTreeNode));
            Assert.Equal(new[] { "Wheel", "Brake" }, filtered.FilteredSourceCollection.Select(element => element.Name));
        }

        /// <summary>
        /// The filter drops only the exact name "Wheel". List trace: E W B, then Seat and Wheel2
        /// appended, then Door and Wheel3 each inserted at 2, then Engine removed, giving W Wheel3
        /// D B S Wheel2, of which all but W pass.
        /// </summary>
        [Fact]
        public void FilteredSubtree_FollowsAddsInsertsRemovesAndResetsThroughTheFilter()
        {
            FilteredEntityTreeNodeCollection<ElementTreeNode, INamedEntity> filtered = this.AddFilteredCollection(element => element.Name != "Wheel");

            this.AddElement("Seat");
            this.AddElement("Wheel2");
            this.Model.Elements.Insert(2, new Element("Door", this.Model));
            this.Model.Elements.Insert(2, new Element("Wheel3", this.Model));
            this.Model.Elements.Remove(this.Engine);

            Assert.Equal(new[] { "Wheel3", "Door", "Brake", "Seat", "Wheel2" }, Texts(filtered.CollectionParentTreeNode));
            Assert.Equal(Texts(filtered.CollectionParentTreeNode), filtered.FilteredSourceCollection.Select(element => element.Name));

            // Sorting the model's children reorders the filtered nodes into ordinal name order.
            this.Model.SortChilds();
            Assert.Equal(new[] { "Brake", "Door", "Seat", "Wheel2", "Wheel3" }, Texts(filtered.CollectionParentTreeNode));

            // A move reaches the filtered list; the nodes of a filtered subtree keep their places.
            this.Model.Elements.Move(0, 5);
            Assert.Equal(new[] { "Door", "Seat", "Wheel2", "Wheel3", "Brake" }, filtered.FilteredSourceCollection.Select(element => element.Name));
        }

        [Fact]
        public void FilteredSubtree_WithoutAFilter_ShowsTheWholeList()
        {
            FilteredEntityTreeNodeCollection<ElementTreeNode, INamedEntity> filtered = this.AddFilteredCollection(element => element.Name != "Wheel");

            // A null filter lets every element through, and later inserts land at their list
            // positions.
            filtered.EntityFilter = null;
            Assert.Equal(new[] { "Engine", "Wheel", "Brake" }, Texts(filtered.CollectionParentTreeNode));

            this.AddElement("Seat");
            this.Model.Elements.Insert(0, new Element("Door", this.Model));

            Assert.Equal(new[] { "Door", "Engine", "Wheel", "Brake", "Seat" }, this.Model.Elements.Select(element => element.Name));
            Assert.Equal(new[] { "Door", "Engine", "Wheel", "Brake", "Seat" }, Texts(filtered.CollectionParentTreeNode));
        }

        /// <summary>
        /// Changes made after the source is set but before the collection is placed still reach the
        /// filtered list: E W B gains Seat and loses Engine, leaving Brake and Seat after the
        /// filter.
        /// </summary>
        [Fact]
        public void FilteredCollection_NotYetPlaced_KeepsItsFilteredListInStepWithTheList()
        {
            FilteredEntityTreeNodeCollection<ElementTreeNode, INamedEntity> filtered =
                new FilteredEntityTreeNodeCollection<ElementTreeNode, INamedEntity>(element => element.Name != "Wheel") { LazyLoading = true };
            filtered.SourceCollection = this.Model.Elements;

            this.AddElement("Seat");
            this.Model.Elements.Remove(this.Engine);
            CollectionParentTreeNode<ElementTreeNode, INamedEntity> parent = this.Place(filtered, "Filtered");
            this.Host.Root.Expand();
            parent.Expand();

            Assert.Equal(new[] { "Brake", "Seat" }, filtered.FilteredSourceCollection.Select(element => element.Name));
            Assert.Equal(new[] { "Brake", "Seat" }, Texts(parent));
        }

        /// <summary>
        /// A source list replaced before placement is not shown; only the last one set is, for
        /// plain and for object-reference collections alike.
        /// </summary>
        [Fact]
        public void CollectionsNotYetPlaced_TakeAnotherList_AndShowItOncePlaced()
        {
            EntityTreeNodeCollection<ElementTreeNode, INamedEntity> elements = new EntityTreeNodeCollection<ElementTreeNode, INamedEntity> { LazyLoading = true };
            elements.SourceCollection = new EntityList<INamedEntity> { new Element("Seat", this.Model) };
            elements.SourceCollection = this.Model.Elements;
            ObjectReferenceTreeNodeCollection<ObjectReferenceTreeNode<Element>, Element> references =
                new ObjectReferenceTreeNodeCollection<ObjectReferenceTreeNode<Element>, Element> { LazyLoading = true };
            references.SourceCollection = new ObjectReferenceList<ObjectReference> { new ObjectReference(this.Engine) };
            references.SourceCollection = this.Engine.References;

            CollectionParentTreeNode<ElementTreeNode, INamedEntity> parts = this.Place(elements, "Parts");
            CollectionParentTreeNode<ObjectReferenceTreeNode<Element>, Element> links = this.Place(references, "Links");
            this.Host.Root.Expand();
            parts.Expand();
            links.Expand();

            Assert.Equal(new[] { "Engine", "Wheel", "Brake" }, Texts(parts));
            Assert.Equal(new[] { "Wheel", "Brake" }, Texts(links));
        }

        /// <summary>
        /// The map keeps a one-to-one pairing. Setting a pair first drops any old pair of the
        /// entity and any old pair of the reference, so the first reference loses the Wheel, and
        /// then the Wheel loses the second reference when that reference is given the Brake,
        /// leaving a single pair.
        /// </summary>
        [Fact]
        public void ContainedObjectReferences_SettingAPair_DropsTheOldPairsOfTheEntityAndOfTheReference()
        {
            ContainedObjectReferences<Element> map = new ContainedObjectReferences<Element>();
            ObjectReference first = new ObjectReference(this.Wheel);
            ObjectReference second = new ObjectReference(this.Wheel);

            map[this.Wheel] = first;
            map[this.Wheel] = second;
            Assert.Null(map[first]);
            Assert.Same(this.Wheel, map[second]);

            map[second] = this.Brake;
            Assert.Null(map[this.Wheel]);
            Assert.Same(second, map[this.Brake]);
            Assert.Single(map);
        }

        /// <summary>
        /// Seat is added before expanding, so the elements list holds it. References trace: W B,
        /// add Seat gives W B S, insert Engine at 0 gives E W B S, Move(1, 3) gives E B S W,
        /// RemoveAt(1) gives E S W.
        /// </summary>
        [Fact]
        public void ReferenceSubtree_FollowsAddsInsertsRemovesAndMoves()
        {
            Element seat = this.AddElement("Seat");
            this.ExpandAll();
            Assert.Equal(new[] { "Wheel", "Brake" }, Texts(this.Host.ReferencesNode));

            this.Engine.References.Add(new ObjectReference(seat));
            this.Engine.References.Insert(0, new ObjectReference(this.Engine));
            this.Engine.References.Move(1, 3);
            this.Engine.References.RemoveAt(1);

            Assert.Equal(new[] { "Engine", "Seat", "Wheel" }, Texts(this.Host.ReferencesNode));
            // MoveUp on a reference node moves the reference in the list, and a descending sort by
            // target name reorders the nodes to W S E.
            this.ReferenceNode(this.Wheel).MoveUp();
            Assert.Equal(new[] { "Engine", "Wheel", "Seat" }, Texts(this.Host.ReferencesNode));
            this.Engine.References.Sort((left, right) => string.CompareOrdinal(((Element)right.Target).Name, ((Element)left.Target).Name));
            Assert.Equal(new[] { "Wheel", "Seat", "Engine" }, Texts(this.Host.ReferencesNode));
        }

        /// <summary>
        /// Deleting a reference node removes only the ObjectReference; the target element and its
        /// node remain.
        /// </summary>
        [Fact]
        public void RemoveCommandOfAReference_RemovesTheReferenceButNotTheTarget()
        {
            this.ExpandAll();

            this.Host.RunMenuItem(this.ReferenceNode(this.Wheel), "DeleteMenuItem");

            Assert.Equal(new[] { "Brake" }, Texts(this.Host.ReferencesNode));
            Assert.Null(this.Engine.References.GetReferenceForTarget(this.Wheel));
            Assert.Contains(this.Wheel, this.Model.Elements);
            Assert.False(this.Wheel.IsDeleted);
            Assert.NotNull(this.ElementNode(this.Wheel));
        }

        /// <summary>
        /// Multi-select is turned on so the selection check is meaningful; the new node ends up
        /// selected, focused and in edit mode.
        /// </summary>
        [Fact]
        public void AddCommand_AddsTheNewEntity_AndSelectsFocusesAndEditsItsNode()
        {
            this.ExpandAll();
            this.Host.TreeList.OptionsSelection.MultiSelect = true;

            this.Host.Elements.AddEventHandler(this.Host, EventArgs.Empty);

            INamedEntity added = this.Model.Elements.Last();
            EntityTreeNodeBase node = this.ElementNode(added);
            Assert.Equal("NewElement", added.Name);
            Assert.Equal(new[] { "Engine", "Wheel", "Brake", "NewElement" }, Texts(this.Host.ElementsNode));
            Assert.True(this.Host.TreeList.Selection.Contains(node));
            Assert.Same(node, this.Host.TreeList.FocusedNode);
            Assert.Same(node, this.Host.TreeList.EditingNode);
        }

        /// <summary>
        /// The second add creates another "NewElement", which the list refuses. Only the first add
        /// counts, and a single message with code 1002 carries the list's reason.
        /// </summary>
        [Fact]
        public void AddCommand_RefusedByTheList_DisplaysAddErrorWithTheReason()
        {
            this.Host.Elements.AddEventHandler(this.Host, EventArgs.Empty);
            this.Host.Elements.AddEventHandler(this.Host, EventArgs.Empty);

            Assert.Equal(4, this.Model.Elements.Count);
            AssertMessage(Assert.Single(this.Displayed), 1002, "'NewElement' is already used");
        }

        /// <summary>
        /// An add with no CreateEntity delegate throws NotImplementedException.
        /// </summary>
        [Fact]
        public void AddCommand_WithoutCreateEntity_Throws()
        {
            this.Host.Elements.CreateEntity = null;
            Assert.Throws<NotImplementedException>(() => this.Host.Elements.AddEventHandler(this.Host, EventArgs.Empty));
        }

        /// <summary>
        /// After a delete the node is detached with its tag cleared, the shared delete command's
        /// tag is cleared, and the tree list is not left updating.
        /// </summary>
        [Fact]
        public void DeleteCommand_RemovesTheEntityAndItsNode_AndDisconnectsItsCommands()
        {
            this.ExpandAll();
            EntityTreeNodeBase node = this.ElementNode(this.Brake);

            this.Host.RunMenuItem(node, "DeleteMenuItem");

            Assert.DoesNotContain(this.Brake, this.Model.Elements);
            Assert.Equal(new[] { "Engine", "Wheel" }, Texts(this.Host.ElementsNode));
            Assert.Null(node.TreeList);
            Assert.Null(node.Tag);
            // The context command is fetched again by name to check that its tag was cleared.
            Assert.Null(this.Host.BarKeeper.GuiCommands.CreateOrGetContextCommand("EditDeleteGuiCommand", null, null, null, 0, null, 0).Tag);
            Assert.False(this.Host.TreeList.IsUpdating);
        }

        /// <summary>
        /// The handler takes the node from the command's Tag. This node's entity was never added to
        /// the list, so the list refuses the delete, the count stays 3, and message code 1003 gives
        /// the reason.
        /// </summary>
        [Fact]
        public void DeleteCommand_RefusedByTheList_DisplaysDeleteErrorWithTheReason()
        {
            this.ExpandAll();
            ElementTreeNode stray = new ElementTreeNode(9, this.Host.ElementsNode.Nodes);
            stray.Entity = new Element("Stray", this.Model);
            GuiCommand delete = new GuiCommand("Delete", null, null, Keys.None) { Tag = stray };

            this.Host.Elements.DeleteEventHandler(delete, EventArgs.Empty);

            Assert.Equal(3, this.Model.Elements.Count);
            AssertMessage(Assert.Single(this.Displayed), 1003, "not in the list");
        }

        /// <summary>
        /// Deleting an entity removes its node from the collection. RemoveScalarEntityTreeNode on
        /// the collection's Engine node removes the Engine from the list, and on a node with no
        /// collection it removes only that node, clearing its tag.
        /// </summary>
        [Fact]
        public void DeletedEntity_RemovesItsNode_AndANodeWithoutCollectionRemovesItself()
        {
            this.ExpandAll();
            EntityTreeNodeBase wheelNode = this.ElementNode(this.Wheel);

            this.Wheel.Delete();

            Assert.Equal(new[] { "Engine", "Brake" }, Texts(this.Host.ElementsNode));
            Assert.Null(wheelNode.TreeList);

            NamedEntityTreeNode<Element> scalar = new NamedEntityTreeNode<Element>(9, this.Host.Root.Nodes);
            scalar.Entity = this.Engine;
            this.ElementNode(this.Engine).RemoveScalarEntityTreeNode();
            scalar.RemoveScalarEntityTreeNode();

            Assert.Equal(new[] { "Brake" }, Texts(this.Host.ElementsNode));
            Assert.Null(scalar.TreeList);
            Assert.Null(scalar.Tag);
        }

        /// <summary>
        /// MoveUp on the first node and MoveDown on the last change nothing; the other moves change
        /// the list first and the nodes follow it.
        /// </summary>
        [Fact]
        public void MoveUpAndDown_MoveTheEntityInItsList_AndTheNodeFollows_FirstAndLastStay()
        {
            this.ExpandAll();

            this.ElementNode(this.Engine).MoveUp();
            this.ElementNode(this.Brake).MoveDown();
            Assert.Equal(new[] { "Engine", "Wheel", "Brake" }, Texts(this.Host.ElementsNode));

            this.ElementNode(this.Engine).MoveDown();
            Assert.Equal(new[] { "Wheel", "Engine", "Brake" }, this.Model.Elements.Select(element => element.Name));
            Assert.Equal(new[] { "Wheel", "Engine", "Brake" }, Texts(this.Host.ElementsNode));

            this.ElementNode(this.Brake).MoveUp();
            Assert.Equal(new[] { "Wheel", "Brake", "Engine" }, Texts(this.Host.ElementsNode));
        }

        [Fact]
        public void NodesThatDriftFromTheList_AreRebuiltAfterASynchronizeError()
        {
            // An add behind the collapsed root only leaves a placeholder, and expanding the root
            // does not synchronize the elements, so their nodes lag behind the list.
            this.ExpandAll();
            this.Host.Root.Collapse();
            this.AddElement("Seat");
            this.Host.Root.Expand();

            // List trace: E W B Seat, Move(3, 0) gives S E W B, Move(0, 1) gives E S W B. The
            // lagging nodes cannot follow these moves, so one message with code 1000 is displayed
            // and the nodes are rebuilt to match the list.
            this.Model.Elements.Move(3, 0);
            this.Model.Elements.Move(0, 1);

            Assert.Equal(new[] { "Engine", "Seat", "Wheel", "Brake" }, Texts(this.Host.ElementsNode));
            Assert.Equal(1000, Assert.Single(this.Displayed).MessageCode);
        }

        /// <summary>
        /// Places the collection before setting its source, then expands the root and the new
        /// parent so the filtered nodes are built.
        /// </summary>
        private FilteredEntityTreeNodeCollection<ElementTreeNode, INamedEntity> AddFilteredCollection(Func<INamedEntity, bool> filter)
        {
            FilteredEntityTreeNodeCollection<ElementTreeNode, INamedEntity> filtered =
                new FilteredEntityTreeNodeCollection<ElementTreeNode, INamedEntity>(entity => filter(entity));
            CollectionParentTreeNode<ElementTreeNode, INamedEntity> parent = this.Place(filtered, "Filtered");
            filtered.SourceCollection = this.Model.Elements;
            this.Host.Root.Expand();
            parent.Expand();
            return filtered;
        }

        /// <summary>
        /// Puts the collection under a new parent node below the root, as the host does.
        /// </summary>
        private CollectionParentTreeNode<TreeNodeType, EntityType> Place<TreeNodeType, EntityType>(LazyLoadableTreeNodeCollection<TreeNodeType, EntityType> collection, string text)
            where TreeNodeType : EntityTreeNode<EntityType>
            where EntityType : class, IBaseElement
        {
            // Only ties the parent node, the collection and the owner together; the source list
            // and any expanding are left to the caller.
            CollectionParentTreeNode<TreeNodeType, EntityType> parent =
                new CollectionParentTreeNode<TreeNodeType, EntityType>(3, this.Host.Root.Nodes, collection);
            parent.Text = text;
            collection.CollectionParentTreeNode = parent;
            collection.Owner = this.Host.Root;
            return parent;
        }
    }
}
