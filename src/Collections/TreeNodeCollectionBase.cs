/*
 * Binds an entity list to the child nodes under a parent tree node and keeps the two in step.
 * Assigning SourceCollection unsubscribes from the old list and clears its nodes. It then either
 * synchronizes at once or, with lazy loading, only marks the parent as expandable, and subscribes
 * to the new list's ListChanged. ListChanged turns each list change into node removal, addition,
 * insertion, a move or a full resync. When nodes already exist and the branch is not fully
 * expanded, it instead stores new entities in ContainedTreeNodes with a null node and sets
 * WasChanged, leaving the work to SynchronizeInternal. SynchronizeInternal rebuilds
 * TreeNodeTypeList in source order, reuses existing nodes and removes nodes not stamped with the
 * current update Guid. Tree redraws are batched between BeginUpdate and EndUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using DevExpress.XtraTreeList.Nodes;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Collections
{
    public class TreeNodeCollectionBase<TreeNodeType, EntityType> : LazyLoadableTreeNodeCollection<TreeNodeType, EntityType>
        where TreeNodeType : EntityTreeNode<EntityType>
        where EntityType : class, INamedEntity
    {
        private IEntityList<EntityType> sourceCollection;
        /// <summary>
        /// A single cached delegate is used to subscribe, to unsubscribe and to check
        /// IsIncludedInEventHandlerList.
        /// </summary>
        private ListChangedEventHandler sourceCollectionChangedEventHandler;

        #region Constructors

        public TreeNodeCollectionBase()
        {
            sourceCollectionChangedEventHandler = new ListChangedEventHandler(ListChanged);
        }

        /// <summary>
        /// name and imageIndex are not passed on to the base class.
        /// </summary>
        public TreeNodeCollectionBase(String name, int imageIndex)
        {
            sourceCollectionChangedEventHandler = new ListChangedEventHandler(ListChanged);
        }

        public TreeNodeCollectionBase(String name, int imageIndex, int positionInParentNodes)
            : base(positionInParentNodes)
        {
            sourceCollectionChangedEventHandler = new ListChangedEventHandler(ListChanged);
        }

        #endregion

        #region Properties

        protected ListChangedEventHandler SourceCollectionChangedEventHandler 
        {
            get
            {
                return sourceCollectionChangedEventHandler;
            }
        }

        public IEntityList<EntityType> SourceCollection
        {
            get
            {
                return sourceCollection;
            }

            // Order matters: the old list is detached and its nodes removed before the new list is
            // stored and synchronized, and the new subscription is made last.
            set
            {
                if (sourceCollection != null)
                {

                    if (CollectionParentTreeNode != null && CollectionParentTreeNode.TreeView != null)
                    {
                        CollectionParentTreeNode.Collapse();
                    }

                    // sourceCollection is set to null before the sync, so the rebuild loop is
                    // skipped. Every existing node then carries an old Guid and is removed; if the
                    // tree view has no nodes, ContainedTreeNodes is simply cleared.
                    sourceCollection.ListChanged -= sourceCollectionChangedEventHandler;
                    sourceCollection = null;
                    WasChanged = true;
                    SynchronizeInternal(default(EntityType), true);
                };

                sourceCollection = value;
                if (value != null)
                {
                    // WasChanged must be true, or SynchronizeInternal returns at once without
                    // building nodes.
                    WasChanged = true;
                    // The list is stored as the parent node's Tag only when the parent's text
                    // differs from the owner's text.
                    if (CollectionParentTreeNode != null && Owner != null && Owner.Text != CollectionParentTreeNode.Text)
                    {
                        CollectionParentTreeNode.Tag = sourceCollection;
                    }
                    // With lazy loading no nodes are built here; only the parent and owner are
                    // marked as having children.
                    if (!LazyLoading)
                    {
                        SynchronizeInternal(default(EntityType), true);
                    }
                    else if (LazyLoadedTreeNode == null)
                    {
                        AddLazyLoadedTreeNode();
                    }

                    // Subscribing after the sync means the sync ran unsubscribed and its finally
                    // block did not resubscribe (wasAttached was false), so exactly one
                    // subscription results.
                    sourceCollection.ListChanged += sourceCollectionChangedEventHandler;
                }
            }
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Despite its name, this creates no node: it sets WasChanged and HasChildren so the branch
        /// shows an expander, and nodes are built by a later sync.
        /// </summary>
        private void AddLazyLoadedTreeNode()
        {
            WasChanged = true;
            if (CollectionParentTreeNode != null)
            {
                CollectionParentTreeNode.HasChildren = true;
            }

            if (Owner != null)
            {
                Owner.HasChildren = true;
            }
        }

        /// <summary>
        /// Only the source list is reordered; the tree follows through the ItemMoved handling in
        /// ListChanged. For example, index 3 becomes Move(3, 2), while index 0 or an absent entity
        /// (-1) is ignored. A source list must be set.
        /// </summary>
        override public void MoveUpEntity(EntityType entityToMove)
        {
            if (entityToMove != null)
            {
                int index = sourceCollection.IndexOf(entityToMove);
                if (index >= 1)
                {
                    sourceCollection.Move(index, index - 1);
                }
            }
        }

        override public void MoveDownEntity(EntityType entityToMove)
        {
            if (entityToMove != null)
            {
                int index = sourceCollection.IndexOf(entityToMove);
                // The -1 of an absent entity fails the first test, and the last item cannot move
                // down. With Count 5, index 4 is ignored and index 2 becomes Move(2, 3).
                if (index >= 0 && index < sourceCollection.Count - 1)
                {
                    sourceCollection.Move(index, index + 1);
                }
            }
        }

        /// <summary>
        /// Does nothing once the list is detached. When neither the parent node nor the owner is in
        /// a tree list, this handler unsubscribes itself. All further work runs only when
        /// CollectionParentTreeNode is set.
        /// </summary>
        protected virtual void ListChanged(object sender, ListChangedEventArgs e)
        {
            if (sourceCollection == null)
            {
                return;
            }
            EntityTreeNodeBase myParent = CollectionParentTreeNode;
            if (myParent == null)
            {
                myParent = Owner;
            }
            if (myParent == null || myParent.TreeList == null)
            {
                sourceCollection.ListChanged -= ListChanged;
                return;
            }

            // The switch reads the entity lists and change type carried by
            // EntityListChangedEventArgs.
            EntityListChangedEventArgs entityListChangedEventArgs = e as EntityListChangedEventArgs;
            DevExpress.XtraTreeList.TreeList myTreeList = null;
            if (CollectionParentTreeNode != null)
            {
                myTreeList = CollectionParentTreeNode.TreeView;
                if (myTreeList != null)
                {
                    myTreeList.BeginUpdate();
                }
                try
                {
                    switch (entityListChangedEventArgs.EntityListChangedType)
                    {
                        // Deletions, clears and replacements are all handled the same way: nodes
                        // are removed for RemovedEntityList, and no node is added for a
                        // replacement's new entities here.
                        case EntityListChangedType.ItemDeleted:
                        case EntityListChangedType.ItemsDeleted:
                        case EntityListChangedType.Cleared:
                        case EntityListChangedType.ItemReplaced:
                        case EntityListChangedType.ItemsReplaced:
                            foreach (object removedItem in (entityListChangedEventArgs.RemovedEntityList))
                            {
                                EntityType entity = removedItem as EntityType;
                                if (entity != null && ContainedTreeNodes.ContainsKey(entity))
                                {
                                    TreeNodeType tn = ContainedTreeNodes[entity];
                                    // A null value is a placeholder for a deferred entity that has
                                    // no node yet, so only its key is dropped.
                                    if (tn == null)
                                    {
                                        ContainedTreeNodes.Remove(entity);
                                        continue;
                                    }
                                    RemoveTreeNode(tn);
                                }
                            }
                            break;
                        case EntityListChangedType.ItemAdded:
                        case EntityListChangedType.ItemsAdded:
                            {
                                IEnumerator enumer = entityListChangedEventArgs.NewEntityList.GetEnumerator();
                                EntityTreeNodeBase parentNode = CollectionParentTreeNode;
                                // Nodes are built now if the collection has no nodes yet or every
                                // ancestor is expanded. Otherwise, for example with three nodes
                                // shown under a collapsed ancestor, the entity is stored with a
                                // null node and built on the next sync.
                                bool doSynchInternal = (TreeNodeTypeList.Count == 0 || (parentNode != null && parentNode.AllParentEntityTreeNodesAreExpanded)); 
                                while (enumer.MoveNext())
                                {
                                    if (parentNode == null || doSynchInternal)
                                    {
                                        AddTreeNodeForEntity(enumer.Current as EntityType);
                                    }
                                    else
                                    {
                                        WasChanged = true;
                                        EntityType newEntity = enumer.Current as EntityType;
                                        // The ContainsKey guard stops Dictionary.Add from throwing
                                        // on a duplicate key.
                                        if (!ContainedTreeNodes.ContainsKey(newEntity))
                                        {
                                            ContainedTreeNodes.Add(newEntity, null);
                                        }
                                    }
                                }
                                break;
                            }
                        case EntityListChangedType.ItemInserted:
                            {
                                EntityTreeNodeBase parentNode = CollectionParentTreeNode;
                                if (parentNode == null)
                                {
                                    // A NewIndex of -1 means append; any other value inserts at
                                    // that position.
                                    if (e.NewIndex == -1)
                                    {
                                        AddTreeNodeForEntity(entityListChangedEventArgs.NewEntity as EntityType);
                                    }
                                    else
                                    {
                                        InsertTreeNodeForEntity(e.NewIndex, entityListChangedEventArgs.NewEntity as EntityType);
                                    }
                                }
                                else if (TreeNodeTypeList.Count == 0 || parentNode.AllParentEntityTreeNodesAreExpanded)
                                {
                                    if (e.NewIndex == -1)
                                    {
                                        AddTreeNodeForEntity(entityListChangedEventArgs.NewEntity as EntityType);
                                    }
                                    else
                                    {
                                        InsertTreeNodeForEntity(e.NewIndex, entityListChangedEventArgs.NewEntity as EntityType);
                                    }
                                }
                                else
                                {
                                    WasChanged = true;
                                    EntityType newEntity = entityListChangedEventArgs.NewEntity as EntityType;
                                    if (!ContainedTreeNodes.ContainsKey(newEntity))
                                    {
                                        ContainedTreeNodes.Add(newEntity, null);
                                    }
                                }
                                break;
                            }
                        case EntityListChangedType.ItemMoved:
                        case EntityListChangedType.ItemsMoved:
                            // A move to the same index changes nothing and is skipped.
                            if (e.NewIndex != e.OldIndex)
                            {

                                IEnumerator enumer = entityListChangedEventArgs.NewEntityList.GetEnumerator();
                                EntityTreeNodeBase myParentNode = CollectionParentTreeNode;
                                bool myDoSynchInternal = (TreeNodeTypeList.Count == 0 || (myParentNode != null && myParentNode.AllParentEntityTreeNodesAreExpanded)); 
                                // When deferred, only WasChanged is set, and the next
                                // SynchronizeInternal rebuilds the order from the source list.
                                if (myParentNode != null && !myDoSynchInternal)
                                {
                                    WasChanged = true;
                                }
                                else
                                {
                                    while (enumer.MoveNext())
                                    {
                                        EntityType entity = enumer.Current as EntityType;
                                        // Every entity in a multi-item move is passed the same
                                        // OldIndex and NewIndex from the event.
                                        MoveTreeNode(e.OldIndex, e.NewIndex, entity);
                                    }
                                }
                            }
                            break;
                        case EntityListChangedType.Reset:
                            EntityTreeNodeBase parentEntityTreeNode = CollectionParentTreeNode;
                            bool doSynchIntern = (TreeNodeTypeList.Count == 0 || (parentEntityTreeNode != null && parentEntityTreeNode.AllParentEntityTreeNodesAreExpanded));
                            // Both branches set WasChanged, because SynchronizeInternal returns
                            // early without it; only a visible branch is resynced at once.
                            if (doSynchIntern)
                            {
                                WasChanged = true;
                                SynchronizeInternal(default(EntityType), true);
                            }
                            else
                            {
                                WasChanged = true;
                            }
                            break;
                    }
                }
                finally
                {
                    if (myTreeList != null)
                    {
                        myTreeList.EndUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// The node at from must hold the given entity; on a mismatch the lists have drifted apart
        /// and a resync is started. An out-of-range index or a null entity is ignored.
        /// </summary>
        protected override void MoveTreeNode(int from, int to, EntityType entity)
        {
            if (from < TreeNodeTypeList.Count && from >= 0 &&
                from < sourceCollection.Count &&
                to >= 0 && to < sourceCollection.Count &&
                entity != null)
            {
                TreeNodeType moveNode = TreeNodeTypeList[from];
                if (moveNode.Entity == entity)
                {
                    int index = to;
                    // GetNodesIndex adjusts the index in place before it is passed to the tree
                    // list's SetNodeIndex.
                    GetNodesIndex(ref index);
                    CollectionParentTreeNode.TreeList.SetNodeIndex(moveNode, index);
                    // Keeps TreeNodeTypeList in source order; for example, moving from 1 to 3
                    // removes the node at 1 and inserts it at 3.
                    TreeNodeTypeList.Remove(moveNode);
                    TreeNodeTypeList.Insert(to, moveNode);
                }
                else
                {
                    StartSynchronizeBecauseOfAnError();
                }
            }
        }

        /// <summary>
        /// GUI commands are disconnected, the node is dropped from both lookups, and it is detached
        /// from the parent's Nodes only when it actually hangs under that parent. Cleanup runs
        /// last.
        /// </summary>
        protected override void RemoveTreeNode(TreeNodeType tn)
        {
            tn.DisconnectGuiCommands(tn.Tag);
            if (TreeNodeTypeList.Contains(tn))
            {
                TreeNodeTypeList.Remove(tn);
            }
            if (tn.Entity != null && ContainedTreeNodes.ContainsKey(tn.Entity))
            {
                ContainedTreeNodes.Remove(tn.Entity);
            }
 
            if(tn.HasAsParent(CollectionParentTreeNode))
            { 
                 CollectionParentTreeNode.Nodes.Remove(tn);
            }
            tn.CleanupForRemove();
        }

        protected override void SynchronizeInternal(EntityType addedEntity, bool expanding)
        {
            // using the update guid to mark the updated nodes enables us to remove nodes after the sync without deleting them
            if (!WasChanged || (!expanding && !CollectionParentTreeNode.IsExpanded ))
            {
                if (ChildListWasChanged)
                {
                    foreach (KeyValuePair<EntityType, TreeNodeType> pair in ContainedTreeNodes)
                    {
                        if (pair.Value != null)
                        {
                            TreeNodeType tn = pair.Value;
                            tn.UpdateAllChildNodes();
                        }
                    }
                }
                return;
            }
            // Cleared before the rebuild, so a later call returns early unless a new change sets
            // it again.
            WasChanged = false;

            DevExpress.XtraTreeList.TreeList myTreeList = null;
            if (CollectionParentTreeNode != null)
            {
                myTreeList = CollectionParentTreeNode.TreeView;
                if (myTreeList != null)
                {
                    myTreeList.BeginUpdate();
                }
            }
            bool wasAttached = false;
            try
            {
                // A fresh Guid stamps every node kept or created in this pass; after the loop,
                // nodes still carrying an older stamp are removed.
                Guid updateGuid = Guid.NewGuid();
                
                if (sourceCollection != null)
                {
                    // The handler is unsubscribed during the rebuild and resubscribed in finally
                    // only if it was attached before.
                    wasAttached = SourceCollection.IsIncludedInEventHandlerList(sourceCollectionChangedEventHandler);
                    sourceCollection.ListChanged -= sourceCollectionChangedEventHandler;
                    // Cleared and refilled in source order, so list positions match the source
                    // indices.
                    TreeNodeTypeList.Clear();
                    for (int i = 0; i < sourceCollection.Count; ++i)
                    {
                        EntityType entity = sourceCollection[i];
                        // addedEntity is skipped; callers in this file pass default(EntityType),
                        // that is null.
                        if (!entity.Equals(addedEntity))
                        {
                            TreeNodeType tn = null;
                            if (ContainedTreeNodes.ContainsKey(entity))
                            {
                                tn = ContainedTreeNodes[entity];
                            }
                            // A missing key or a null placeholder both lead to a new node, created
                            // without nested synchronization.
                            if (tn == null)
                            {
                                tn = AddTreeNodeForEntityWithoutSynchronize(entity);
                                tn.updateGuid = updateGuid;
                            }
                            else
                            {
                                TreeNodeTypeList.Add(tn);
                                tn.updateGuid = updateGuid;
                                // The reused node is placed at source position i under the parent.
                                AddToCollectionParentNodesCollection(tn, i);

                                if (ChildListWasChanged && tn.Expanded)
                                {
                                    tn.UpdateAllChildNodes();
                                }
                            }
                        }
                    }
                }
                // Stale nodes are swept only when the tree view holds nodes; otherwise the whole
                // map is cleared.
                if (CollectionParentTreeNode != null && CollectionParentTreeNode.TreeView != null && CollectionParentTreeNode.TreeView.Nodes.Count > 0)
                {
                    // The copy is needed because RemoveTreeNode and Remove change
                    // ContainedTreeNodes, and changing a Dictionary while enumerating it throws
                    // InvalidOperationException.
                    Dictionary<EntityType, TreeNodeType> localContainedTreeNodesCopy = new Dictionary<EntityType, TreeNodeType>(ContainedTreeNodes);
                    foreach (KeyValuePair<EntityType, TreeNodeType> pair in localContainedTreeNodesCopy)
                    {
                        if (pair.Value != null)
                        {
                            if (pair.Value.updateGuid != updateGuid)
                            {
                                RemoveTreeNode(pair.Value);
                            }
                        }
                        else
                        {
                            // Placeholders left after the rebuild have no node and are dropped.
                            ContainedTreeNodes.Remove(pair.Key);
                        }
                    }
                }
                else
                {
                    ContainedTreeNodes.Clear();
                }
            }
            finally
            {
                if (SourceCollection != null && wasAttached)
                {
                    SourceCollection.ListChanged += sourceCollectionChangedEventHandler;
                }
                if (myTreeList != null)
                {
                    myTreeList.EndUpdate();
                }
            }
        }

        #endregion

    }
}
