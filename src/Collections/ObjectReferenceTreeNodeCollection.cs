/*
 * Shows, as tree nodes under a parent node, the entities targeted by the ObjectReferences of a
 * source list, and keeps those nodes in step with the list. Setting SourceCollection subscribes
 * ListChanged to the list and then either builds the nodes at once through SynchronizeInternal or,
 * with lazy loading, only flags the parents as having children. While the parent chain is
 * expanded, ListChanged applies each removal, addition, insertion, move or reset directly.
 * Otherwise it records the change through WasChanged and null placeholders for a later full
 * rebuild. The ContainedObjectReferences map ties each shown entity to its reference, so that
 * removed or moved references can be traced back to their nodes. Delete commands and the move
 * methods change only the source list, and the tree is updated in ListChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Collections
{
    /// <summary>
    /// Tree node collection that shows the targets of a list of ObjectReferences
    /// </summary>
    /// <typeparam name="TreeNodeType">Tree node type, that is used for the entities</typeparam>
    /// <typeparam name="EntityType">Entity type, that is referenced by the source collection</typeparam>
    public class ObjectReferenceTreeNodeCollection<TreeNodeType, EntityType> : LazyLoadableTreeNodeCollection<TreeNodeType, EntityType>
        where TreeNodeType : EntityTreeNode<EntityType>
        where EntityType : class, INamedEntity
    {
        /// <summary>
        /// Read when a node is created: when true, the node's delete command is wired to
        /// DeleteEventHandler. The constructor sets it to true.
        /// </summary>
        private bool automaticallyAttachToDeleteEventHandler;

        /// <summary>
        /// Null until SourceCollection is set. ListChanged returns at once and SynchronizeInternal
        /// finds no references while it is null.
        /// </summary>
        private IObjectReferenceList<ObjectReference> sourceCollection;

        /// <summary>
        /// The single delegate instance that is added to and removed from the source's ListChanged
        /// event. SynchronizeInternal also tests for this instance to learn whether the handler was
        /// attached.
        /// </summary>
        private ListChangedEventHandler sourceCollectionChangedEventHandler;

        /// <summary>
        /// Gives derived classes the entity-to-reference map that ListChanged, RemoveTreeNode and
        /// SynchronizeInternal maintain.
        /// </summary>
        protected ContainedObjectReferences<EntityType> ContainedObjectReferences
        {
            get
            {
                return this.containedObjectReferences;
            }
        }

        public bool AutomaticallyAttachToDeleteEventHandler
        {
            get
            {
                return this.automaticallyAttachToDeleteEventHandler;
            }
            set
            {
                this.automaticallyAttachToDeleteEventHandler = value;
            }
        }

        /// <summary>
        /// Links the shown entities to their ObjectReferences
        /// </summary>
        private ContainedObjectReferences<EntityType> containedObjectReferences = new ContainedObjectReferences<EntityType>();

        public ObjectReferenceTreeNodeCollection()
        {
            this.sourceCollectionChangedEventHandler = new ListChangedEventHandler(this.ListChanged);
            this.automaticallyAttachToDeleteEventHandler = true;
        }

        protected ListChangedEventHandler SourceCollectionChangedEventHandler
        {
            get
            {
                return this.sourceCollectionChangedEventHandler;
            }
        }

        public IObjectReferenceList<ObjectReference> SourceCollection
        {
            get
            {
                return this.sourceCollection;
            }
            set
            {
                // Detaching an old list unhooks the handler. With the source now null,
                // SynchronizeInternal finds no references, so its cleanup drops the old list's
                // nodes and map entries. WasChanged is set first because SynchronizeInternal
                // rebuilds only when it is true, and passing true for expanding lets it run even
                // while the parent is collapsed.
                if (this.sourceCollection != null)
                {
                    // Collapses only when there is a parent node in a tree; a collection not yet
                    // placed, or a detached node, has no view to collapse.
                    if (this.CollectionParentTreeNode != null && this.CollectionParentTreeNode.TreeView != null)
                    {
                        this.CollectionParentTreeNode.Collapse();
                    }
                    this.sourceCollection.ListChanged -= this.sourceCollectionChangedEventHandler;
                    this.sourceCollection = null;
                    this.WasChanged = true;
                    this.SynchronizeInternal(default(EntityType), true);
                }
                this.sourceCollection = value;
                if (value != null)
                {
                    this.WasChanged = true;
                    if (this.CollectionParentTreeNode != null && this.Owner != null
                        && this.Owner.Text != this.CollectionParentTreeNode.Text)
                    {
                        this.CollectionParentTreeNode.Tag = this.sourceCollection;
                    }
                    // Without lazy loading the nodes are built now; with it, only the children
                    // flags are set so the parent can be expanded.
                    if (!this.LazyLoading)
                    {
                        this.SynchronizeInternal(default(EntityType), true);
                    }
                    else if (this.LazyLoadedTreeNode == null)
                    {
                        this.AddLazyLoadedTreeNode();
                    }
                    // Subscribing last means the synchronization above runs while the handler is
                    // detached. SynchronizeInternal's finally therefore does not re-add it, and
                    // the handler ends up attached once.
                    this.sourceCollection.ListChanged += this.sourceCollectionChangedEventHandler;
                }
            }
        }

        /// <summary>
        /// Sets WasChanged and flags the parent node and the owner as having children while no
        /// child node has been created yet.
        /// </summary>
        private void AddLazyLoadedTreeNode()
        {
            this.WasChanged = true;
            if (this.CollectionParentTreeNode != null)
            {
                this.CollectionParentTreeNode.HasChildren = true;
            }
            if (this.Owner != null)
            {
                this.Owner.HasChildren = true;
            }
        }

        protected virtual void ListChanged(object sender, ListChangedEventArgs e)
        {
            if (this.sourceCollection == null)
            {
                return;
            }
            // Falls back to the owner when there is no collection parent. With neither, or with a
            // node not placed in a TreeList, the handler unsubscribes itself, and later events go
            // unhandled until SourceCollection is set again.
            EntityTreeNodeBase parentNode = this.CollectionParentTreeNode;
            if (parentNode == null)
            {
                parentNode = this.Owner;
            }
            if (parentNode == null || parentNode.TreeList == null)
            {
                this.sourceCollection.ListChanged -= new ListChangedEventHandler(this.ListChanged);
                return;
            }
            // The event arguments must be EntityListChangedEventArgs, since the switch reads their
            // change type and entity lists.
            EntityListChangedEventArgs args = e as EntityListChangedEventArgs;
            TreeList treeView = null;
            // Changes are applied only when there is a collection parent node; with just an owner,
            // the event passes without effect.
            if (this.CollectionParentTreeNode != null)
            {
                treeView = this.CollectionParentTreeNode.TreeView;
                if (treeView != null)
                {
                    // BeginUpdate here and EndUpdate in finally batch the node changes into one
                    // update, and the update ends even when a case throws.
                    treeView.BeginUpdate();
                }
                try
                {
                    switch (args.EntityListChangedType)
                    {
                        case EntityListChangedType.ItemDeleted:
                        case EntityListChangedType.ItemsDeleted:
                        case EntityListChangedType.Cleared:
                        case EntityListChangedType.ItemReplaced:
                        case EntityListChangedType.ItemsReplaced:
                            // Each removed reference is traced back to its entity through the
                            // reverse map. A null placeholder is dropped from both maps directly,
                            // while a real node goes through RemoveTreeNode, which also clears
                            // both maps.
                            foreach (object removedItem in args.RemovedEntityList)
                            {
                                ObjectReference reference = removedItem as ObjectReference;
                                EntityType entity = this.containedObjectReferences[reference];
                                if (entity != null && this.ContainedTreeNodes.ContainsKey(entity))
                                {
                                    if (this.ContainedTreeNodes[entity] == null)
                                    {
                                        this.ContainedTreeNodes.Remove(entity);
                                        this.containedObjectReferences.Remove(entity);
                                    }
                                    else
                                    {
                                        this.RemoveTreeNode(this.ContainedTreeNodes[entity]);
                                    }
                                }
                            }
                            break;
                        case EntityListChangedType.ItemAdded:
                        case EntityListChangedType.ItemsAdded:
                            {
                                EntityTreeNodeBase collectionParent = this.CollectionParentTreeNode;
                                // Nodes are added at once when the whole parent chain is expanded
                                // or no node has been created yet; otherwise the change is
                                // deferred.
                                bool addTreeNodes = this.TreeNodeTypeList.Count == 0;
                                if (collectionParent != null)
                                {
                                    addTreeNodes = collectionParent.AllParentEntityTreeNodesAreExpanded || addTreeNodes;
                                }
                                foreach (object newItem in args.NewEntityList)
                                {
                                    ObjectReference reference = newItem as ObjectReference;
                                    IBaseElement target = reference.Target;
                                    // References whose target is null or not an EntityType are
                                    // skipped.
                                    if (target != null)
                                    {
                                        EntityType entity = target as EntityType;
                                        if (entity != null)
                                        {
                                            // The map holds one reference per entity, so a
                                            // reference to an entity that is already mapped makes
                                            // this Add throw.
                                            this.containedObjectReferences.Add(entity, reference);
                                            if (collectionParent == null || addTreeNodes)
                                            {
                                                this.AddTreeNodeForEntity(entity);
                                            }
                                            else
                                            {
                                                // Deferred: a null placeholder records the entity,
                                                // and WasChanged lets the next SynchronizeInternal
                                                // rebuild create its node. Example: with the parent
                                                // collapsed and nodes shown, adding two references
                                                // leaves two null entries until that rebuild.
                                                this.WasChanged = true;
                                                if (!this.ContainedTreeNodes.ContainsKey(entity))
                                                {
                                                    this.ContainedTreeNodes.Add(entity, default(TreeNodeType));
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        // Works like ItemAdded for a single reference, but the node is inserted at
                        // NewIndex so it keeps the reference's position in the list.
                        case EntityListChangedType.ItemInserted:
                            {
                                ObjectReference reference = args.NewEntity as ObjectReference;
                                IBaseElement target = reference.Target;
                                if (target != null)
                                {
                                    EntityType entity = target as EntityType;
                                    if (entity != null)
                                    {
                                        this.containedObjectReferences.Add(entity, reference);
                                        EntityTreeNodeBase collectionParent = this.CollectionParentTreeNode;
                                        if (collectionParent == null)
                                        {
                                            this.InsertTreeNodeForEntity(args.NewIndex, entity);
                                        }
                                        else if (collectionParent.AllParentEntityTreeNodesAreExpanded || this.TreeNodeTypeList.Count == 0)
                                        {
                                            this.InsertTreeNodeForEntity(args.NewIndex, entity);
                                        }
                                        else
                                        {
                                            this.WasChanged = true;
                                            if (!this.ContainedTreeNodes.ContainsKey(entity))
                                            {
                                                this.ContainedTreeNodes.Add(entity, default(TreeNodeType));
                                            }
                                        }
                                    }
                                }
                                break;
                            }
                        case EntityListChangedType.ItemMoved:
                        case EntityListChangedType.ItemsMoved:
                            // A move to the same index needs no work. When the parent chain is not
                            // fully expanded and nodes exist, only WasChanged is set. Otherwise
                            // each moved reference's node is moved from OldIndex to NewIndex.
                            if (args.NewIndex != args.OldIndex)
                            {
                                EntityTreeNodeBase collectionParent = this.CollectionParentTreeNode;
                                bool moveTreeNodes = this.TreeNodeTypeList.Count == 0;
                                if (collectionParent != null)
                                {
                                    moveTreeNodes = collectionParent.AllParentEntityTreeNodesAreExpanded || moveTreeNodes;
                                }
                                if (collectionParent != null && !moveTreeNodes)
                                {
                                    this.WasChanged = true;
                                }
                                else
                                {
                                    foreach (object newItem in args.NewEntityList)
                                    {
                                        ObjectReference reference = newItem as ObjectReference;
                                        EntityType entity = this.containedObjectReferences[reference];
                                        if (entity != null)
                                        {
                                            this.MoveTreeNode(args.OldIndex, args.NewIndex, entity);
                                        }
                                    }
                                }
                            }
                            break;
                        // Reset always marks the collection as changed, and it rebuilds at once
                        // only under the same expansion rule as additions.
                        case EntityListChangedType.Reset:
                            {
                                EntityTreeNodeBase collectionParent = this.CollectionParentTreeNode;
                                bool synchronize = this.TreeNodeTypeList.Count == 0;
                                if (collectionParent != null)
                                {
                                    synchronize = collectionParent.AllParentEntityTreeNodesAreExpanded || synchronize;
                                }
                                this.WasChanged = true;
                                if (synchronize)
                                {
                                    this.SynchronizeInternal(default(EntityType), true);
                                }
                                break;
                            }
                    }
                }
                finally
                {
                    if (treeView != null)
                    {
                        treeView.EndUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Runs for a node's delete command: the command's Tag is the tree node, and the node's Tag
        /// is the entity, whose reference is looked up in the source list. Only the source list is
        /// changed here. When CheckRemove refuses, its message is shown instead.
        /// </summary>
        public virtual void DeleteEventHandler(object sender, EventArgs e)
        {
            TreeNodeType treeNode = (sender as IGuiCommand).Tag as TreeNodeType;
            EntityType entity = treeNode.Tag as EntityType;
            ObjectReference reference = this.sourceCollection.GetReferenceForTarget(entity);
            ElementCheckResult checkResult = this.SourceCollection.CheckRemove(reference);
            if (checkResult)
            {
                // A wait cursor covers the removal and is reset to the default in finally, even
                // when Remove throws.
                Cursor.Current = Cursors.WaitCursor;
                Cursor.Show();
                TreeList treeView = this.CollectionParentTreeNode.TreeView;
                try
                {
                    if (treeView != null)
                    {
                        treeView.BeginUpdate();
                    }
                    this.SourceCollection.Remove(reference);
                }
                finally
                {
                    if (treeView != null)
                    {
                        treeView.EndUpdate();
                    }
                    Cursor.Current = Cursors.Default;
                }
            }
            else
            {
                EntityTreeNodeBase.SubmitDisplayDeleteErrorMessage(checkResult.Message);
            }
        }

        public override void MoveUpEntity(EntityType entityToMove)
        {
            if (entityToMove != null)
            {
                // index >= 1 skips both the first item and a reference that is not found (-1).
                // Example: an entity at index 3 is moved to index 2. Only the source list is
                // reordered, and the move case of ListChanged is what moves nodes.
                int index = this.sourceCollection.IndexOf(this.sourceCollection.GetReferenceForTarget(entityToMove));
                if (index >= 1)
                {
                    this.sourceCollection.Move(index, index - 1);
                }
            }
        }

        public override void MoveDownEntity(EntityType entityToMove)
        {
            if (entityToMove != null)
            {
                // index < Count - 1 keeps the last item in place: with 5 references, index 4 is
                // not moved and index 2 moves to 3.
                int index = this.sourceCollection.IndexOf(this.sourceCollection.GetReferenceForTarget(entityToMove));
                if (index >= 0 && index < this.sourceCollection.Count - 1)
                {
                    this.sourceCollection.Move(index, index + 1);
                }
            }
        }

        protected override void MoveTreeNode(int from, int to, EntityType entity)
        {
            // Moves the node both in the TreeList and in TreeNodeTypeList, so that the two keep
            // the same order. Example: moving from 1 to 3 in [a, b, c, d] removes b, giving [a, c,
            // d], then inserts it at 3, giving [a, c, d, b]. If the node at from is not this
            // entity's node, StartSynchronizeBecauseOfAnError is called instead.
            if (from >= 0 && from < this.sourceCollection.Count
                && to >= 0 && to < this.sourceCollection.Count
                && entity != null)
            {
                TreeNodeType treeNode = this.TreeNodeTypeList[from];
                // == compares references here, since EntityType is only constrained to a class.
                if (treeNode.Entity == entity)
                {
                    treeNode.TreeList.SetNodeIndex(treeNode, to);
                    this.TreeNodeTypeList.Remove(treeNode);
                    this.TreeNodeTypeList.Insert(to, treeNode);
                    return;
                }
                this.StartSynchronizeBecauseOfAnError();
            }
        }

        protected override TreeNodeType AddTreeNodeForEntityWithoutSynchronize(EntityType entity)
        {
            // Both node-creation overrides pass the new node through AttachDeleteEventHandler, so
            // every node created through them gets the delete handler when the flag is set.
            return this.AttachDeleteEventHandler(base.AddTreeNodeForEntityWithoutSynchronize(entity));
        }

        protected override TreeNodeType InsertTreeNodeForEntityWithoutSynchronize(int index, EntityType entity)
        {
            return this.AttachDeleteEventHandler(base.InsertTreeNodeForEntityWithoutSynchronize(index, entity));
        }

        /// <summary>
        /// Gives a created node DeleteEventHandler when AutomaticallyAttachToDeleteEventHandler is
        /// set; RemoveTreeNode detaches it again.
        /// </summary>
        private TreeNodeType AttachDeleteEventHandler(TreeNodeType treeNode)
        {
            if (this.automaticallyAttachToDeleteEventHandler && treeNode != null)
            {
                treeNode.AttachToDeleteEventHandler(this.DeleteEventHandler);
            }
            return treeNode;
        }

        protected override void RemoveTreeNode(TreeNodeType tn)
        {
            // Undoes what node creation and ListChanged set up, and CleanupForRemove runs last.
            // The detach uses a new delegate, which matches the attached one because delegates
            // with the same target and method compare equal.
            tn.DisconnectGuiCommands(tn.Tag);
            tn.DetachFromDeleteEventHandler(new EventHandler(this.DeleteEventHandler));
            if (this.TreeNodeTypeList.Contains(tn))
            {
                this.TreeNodeTypeList.Remove(tn);
            }
            if (this.containedObjectReferences.ContainsKey(tn.Entity))
            {
                this.containedObjectReferences.Remove(tn.Entity);
            }
            if (tn.Entity != null && this.ContainedTreeNodes.ContainsKey(tn.Entity))
            {
                this.ContainedTreeNodes.Remove(tn.Entity);
            }
            // The node is taken out of the parent's Nodes only while it is still below that
            // parent.
            if (tn.HasAsParent(this.CollectionParentTreeNode))
            {
                this.CollectionParentTreeNode.Nodes.Remove(tn);
            }
            tn.CleanupForRemove();
        }

        protected override void SynchronizeInternal(EntityType addedEntity, bool expanding)
        {
            // A full rebuild runs only when WasChanged is set and the call is expanding or the
            // parent is already expanded. Otherwise, when ChildListWasChanged is set, only the
            // child nodes of existing nodes are refreshed.
            if (this.WasChanged && (expanding || this.CollectionParentTreeNode.IsExpanded))
            {
                this.WasChanged = false;
                TreeList treeView = null;
                if (this.CollectionParentTreeNode != null)
                {
                    treeView = this.CollectionParentTreeNode.TreeView;
                    if (treeView != null)
                    {
                        treeView.BeginUpdate();
                    }
                }
                bool wasAttached = false;
                try
                {
                    // Each pass stamps every node it keeps or creates with a fresh Guid, and nodes
                    // left with another stamp are removed afterwards. Example: with nodes for A
                    // and B and a source holding A and C, A's node is re-added and stamped, C gets
                    // a new stamped node, and B's node is removed.
                    Guid updateGuid = Guid.NewGuid();
                    if (this.sourceCollection != null)
                    {
                        // The handler is detached for the rebuild and re-added in finally only if
                        // it was attached before. A detached collection thus stays detached, and
                        // an attached one is not subscribed twice.
                        wasAttached = this.SourceCollection.IsIncludedInEventHandlerList(this.sourceCollectionChangedEventHandler);
                        this.SourceCollection.ListChanged -= this.sourceCollectionChangedEventHandler;
                        // TreeNodeTypeList is refilled in source order from index 0.
                        this.TreeNodeTypeList.Clear();
                        for (int index = 0; index < this.sourceCollection.Count; index++)
                        {
                            ObjectReference reference = this.sourceCollection[index];
                            // References whose target type is not an EntityType are skipped, as is
                            // addedEntity. Every call in this class passes null for addedEntity,
                            // which excludes nothing.
                            if (typeof(EntityType).IsAssignableFrom(reference.TargetType))
                            {
                                EntityType entity = default(EntityType);
                                if (reference.TryTargetAs<EntityType>(out entity) && entity != null && !entity.Equals(addedEntity))
                                {
                                    TreeNodeType treeNode = default(TreeNodeType);
                                    // An entity seen before keeps its node, which may be a null
                                    // placeholder. A new entity is first mapped to its reference
                                    // and given a placeholder.
                                    if (this.ContainedTreeNodes.ContainsKey(entity))
                                    {
                                        treeNode = this.ContainedTreeNodes[entity];
                                    }
                                    else
                                    {
                                        this.containedObjectReferences.Add(entity, reference);
                                        this.ContainedTreeNodes[entity] = default(TreeNodeType);
                                    }
                                    // A placeholder gets a newly created node. An existing node is
                                    // re-added at its source index, and when ChildListWasChanged
                                    // is set and the node is expanded, its children are refreshed.
                                    if (treeNode == null)
                                    {
                                        treeNode = this.AddTreeNodeForEntityWithoutSynchronize(entity);
                                        treeNode.updateGuid = updateGuid;
                                    }
                                    else
                                    {
                                        this.TreeNodeTypeList.Add(treeNode);
                                        treeNode.updateGuid = updateGuid;
                                        this.AddToCollectionParentNodesCollection(treeNode, index);
                                        if (this.ChildListWasChanged && treeNode.IsExpanded)
                                        {
                                            treeNode.UpdateAllChildNodes();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (this.CollectionParentTreeNode != null && this.CollectionParentTreeNode.TreeView != null
                        && this.CollectionParentTreeNode.TreeView.Nodes.Count > 0)
                    {
                        // A copy is enumerated because RemoveTreeNode and the removals below
                        // change ContainedTreeNodes, which a Dictionary does not allow during its
                        // own enumeration.
                        Dictionary<EntityType, TreeNodeType> containedTreeNodesCopy =
                            new Dictionary<EntityType, TreeNodeType>(this.ContainedTreeNodes);
                        foreach (KeyValuePair<EntityType, TreeNodeType> pair in containedTreeNodesCopy)
                        {
                            // Remaining null placeholders are dropped from both maps.
                            if (pair.Value != null)
                            {
                                if (pair.Value.updateGuid != updateGuid)
                                {
                                    this.RemoveTreeNode(pair.Value);
                                }
                            }
                            else
                            {
                                this.ContainedTreeNodes.Remove(pair.Key);
                                this.containedObjectReferences.Remove(pair.Key);
                            }
                        }
                    }
                    else
                    {
                        // With no nodes in the tree view, both maps are simply cleared.
                        this.ContainedTreeNodes.Clear();
                        this.containedObjectReferences.Clear();
                    }
                }
                finally
                {
                    if (this.SourceCollection != null && wasAttached)
                    {
                        this.SourceCollection.ListChanged += this.sourceCollectionChangedEventHandler;
                    }
                    if (treeView != null)
                    {
                        treeView.EndUpdate();
                    }
                }
            }
            else if (this.ChildListWasChanged)
            {
                foreach (KeyValuePair<EntityType, TreeNodeType> pair in this.ContainedTreeNodes)
                {
                    if (pair.Value != null)
                    {
                        TreeNodeType treeNode = pair.Value;
                        treeNode.UpdateAllChildNodes();
                    }
                }
            }
        }
    }
}
