/*
 * Keeps a DevExpress tree branch in step with an entity list, showing only the entities that pass
 * a predicate. Setting SourceCollection derives a filtered list (a new List of passing entities,
 * or the source list itself when no filter is set), subscribes to the source's ListChanged event
 * and either builds nodes at once or, when lazy loading, only marks the parent as having children.
 * Each source change first updates the filtered list and then adds, inserts or removes nodes; when
 * the branch is collapsed it only sets WasChanged and records null placeholders, and
 * SynchronizeInternal later rebuilds the nodes from the filtered list. The nodes always follow the
 * order of the filtered list, never the positions in the source list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using System.Collections.Generic;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Collections
{
    /// <summary>
    /// Collections that is created to manage filtered TreeNodeCollections
    /// </summary>
    /// <typeparam name="TreeNodeType"></typeparam>
    /// <typeparam name="EntityType"></typeparam>
    public class FilteredEntityTreeNodeCollection<TreeNodeType, EntityType> : LazyLoadableTreeNodeCollection<TreeNodeType, EntityType>
        where TreeNodeType : EntityTreeNode<EntityType>

        where EntityType : class, INamedEntity
    {
        /// <summary>
        /// Predicate that decides which entities get nodes; the constructors without an explicit
        /// filter set one that accepts everything, so by default it is not null.
        /// </summary>
        private TreeNodeCollectionFilterDelegate entityFilter;

        /// <summary>
        /// Either a new List holding the passing entities in source order, or the very same
        /// reference as sourceCollection when no filter is set; null while no source is attached.
        /// UpdateFilteredSourceCollection uses that reference equality to tell the two cases apart.
        /// </summary>
        private IList<EntityType> filteredSourceCollection;
        /// <summary>
        /// The unfiltered list whose ListChanged event this collection subscribes to while it is
        /// set.
        /// </summary>
        IEntityList<EntityType> sourceCollection;

        /// <summary>
        /// Returns the used filter
        /// </summary>
        public TreeNodeCollectionFilterDelegate EntityFilter
        {
            get
            {
                return entityFilter;
            }
            set
            {
                if (entityFilter != value)
                {
                    entityFilter = value;
                }
                // Clearing the filter makes the filtered list the source list again, and a rebuild
                // under the parent node brings back the entities the old filter hid; setting a
                // filter recomputes the list and, through SynchronizeFilterSourceCollection,
                // forces a rebuild.
                if (value == null)
                {
                    filteredSourceCollection = sourceCollection;
                    if (sourceCollection != null && CollectionParentTreeNode != null)
                    {
                        SynchronizeFilterSourceCollection();
                    }
                }
                else
                {
                    // Without a source list the new filter is only stored; it is applied when
                    // SourceCollection is set.
                    if (sourceCollection != null)
                    {
                        SynchronizeFilterSourceCollection();
                    }
                }
            }
        }
        /// <summary>
        /// Returns true for an entity that should get a node under the parent node.
        /// </summary>
        public delegate bool TreeNodeCollectionFilterDelegate(EntityType entity);

        /// <summary>
        /// Returns a list of all filtered entities
        /// </summary>
        public IList<EntityType> FilteredSourceCollection
        {
            get { return filteredSourceCollection; }
        }

        /// <summary>
        /// Returns the sourceCollection, the filter should be applied to
        /// </summary>
        public IEntityList<EntityType> SourceCollection
        {
            get
            {
                return sourceCollection;
            }
            set
            {
                if (sourceCollection != null)
                {
                    // The parent is collapsed only when it belongs to a tree view, before the old
                    // nodes are torn down.
                    if (CollectionParentTreeNode != null && CollectionParentTreeNode.TreeView != null)
                    {
                        this.CollectionParentTreeNode.Collapse();
                    }
                    sourceCollection.ListChanged -= SourceCollectionListChanged;
                    sourceCollection = null;
                    filteredSourceCollection = null;
                    WasChanged = true;
                    // With both lists now null, the rebuild skips its entity loop, so no node
                    // receives the new update Guid and the stale pass removes every old node (when
                    // the tree view has nodes).
                    this.SynchronizeInternal(default(EntityType), true);
                }
                sourceCollection = value;
                // A filter is applied when the source is set, so a filter given to a constructor
                // takes effect here; with no filter the filtered list is the source reference
                // itself.
                if (value != null && EntityFilter != null)
                {
                    filteredSourceCollection = new List<EntityType>( value.Where( (entity) => EntityFilter(entity) ) );
                }
                else
                {
                    filteredSourceCollection = value;
                }
                if (value != null)
                {
                    WasChanged = true;
                    // The parent node's Tag is pointed at the new source list only when an Owner
                    // exists and its text differs from the parent node's text.
                    if ((CollectionParentTreeNode != null) && (Owner != null) && Owner.Text != CollectionParentTreeNode.Text)
                    {
                        this.CollectionParentTreeNode.Tag = SourceCollection;
                    }

                    // Without lazy loading the nodes are built at once; with it, only HasChildren
                    // is set so the expander shows, and WasChanged makes the first expanding
                    // synchronize build the nodes.
                    if (!LazyLoading)
                    {
                        this.SynchronizeInternal(default(EntityType), true);
                    }
                    else
                    {
                        if (LazyLoadedTreeNode == null)
                        {
                            this.AddLazyLoadedTreeNode();
                        }
                    }

                    // The subscription happens after the build, so the rebuild finds no handler
                    // attached and leaves subscribing to this line; the handler is detached again
                    // when the source is replaced.
                    sourceCollection.ListChanged += SourceCollectionListChanged;
                }
            }
        }

        /// <summary>
        /// Marks both the parent node and the Owner as having children and sets WasChanged, so the
        /// branch can be expanded although no nodes exist yet.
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
        /// Rebuilds the node list from the filtered list when WasChanged is set and the branch is
        /// being expanded or is already expanded; otherwise it only refreshes child nodes when
        /// ChildListWasChanged is set. Nodes are reused from ContainedTreeNodes where possible and
        /// any node not seen in this pass is removed afterwards.
        /// </summary>
        protected override void SynchronizeInternal(EntityType addedEntity, bool expanding)
        {
            if (WasChanged)
            {
                // When neither holds, WasChanged stays set and control falls through to the child
                // refresh below, so the rebuild waits for a later expansion.
                if (expanding || CollectionParentTreeNode.IsExpanded)
                {
                    WasChanged = false;
                    bool wasAttached = false;
                    // BeginUpdate here is paired with EndUpdate in the finally block, so the tree
                    // redraws once even if the rebuild throws.
                    DevExpress.XtraTreeList.TreeList treelist = null;
                    if (CollectionParentTreeNode != null)
                    {
                        treelist = this.CollectionParentTreeNode.TreeView;
                        if (treelist != null)
                        {
                            treelist.BeginUpdate();
                        }
                    }
                    try
                    {
                        Guid newGuid = Guid.NewGuid();          // Used to identify if Nodes should be deleted later
                        if (filteredSourceCollection != null)
                        {
                            // The handler is detached during the rebuild; wasAttached records
                            // whether to attach it again in the finally block, so a collection
                            // that was not subscribed stays unsubscribed.
                            wasAttached = SourceCollection.IsIncludedInEventHandlerList(SourceCollectionListChanged);
                            SourceCollection.ListChanged -= SourceCollectionListChanged;
                            // The list is refilled below in filtered order, so after the loop it
                            // holds exactly the nodes for the filtered entities, in that order.
                            TreeNodeTypeList.Clear();
                            for (int i = 0; i < filteredSourceCollection.Count; i++)
                            {
                                EntityType entity = filteredSourceCollection[i];
                                // The entity passed in as addedEntity gets no node in this pass;
                                // every call shown passes default(EntityType), that is null.
                                if (!entity.Equals(addedEntity))
                                {
                                    TreeNodeType tn = null;

                                    // An entry may hold a null placeholder recorded while the
                                    // branch was collapsed; such an entity counts as having no
                                    // node and gets a new one.
                                    if (ContainedTreeNodes.ContainsKey(entity))
                                    {
                                        tn = ContainedTreeNodes[entity];
                                    }

                                    if (tn == null)
                                    {
                                        tn = this.AddTreeNodeForEntityWithoutSynchronize(entity);
                                        tn.updateGuid = newGuid;
                                    }
                                    else
                                    {
                                        TreeNodeTypeList.Add(tn);
                                        tn.updateGuid = newGuid;
                                        // The loop index i is the entity's position in the
                                        // filtered list, so a reused node is placed at that
                                        // position under the parent.
                                        AddToCollectionParentNodesCollection(tn, i);

                                        // Reused nodes that are expanded also rebuild their own
                                        // children when the child lists changed.
                                        if (ChildListWasChanged)
                                        {
                                            if (tn.IsExpanded)
                                            {
                                                tn.UpdateAllChildNodes();
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Stale removal runs only when the tree view already has nodes; any node
                        // that did not receive newGuid above belongs to an entity no longer in the
                        // filtered list.
                        if ((CollectionParentTreeNode != null) && (CollectionParentTreeNode.TreeView != null)
                            && CollectionParentTreeNode.TreeView.Nodes.Count > 0)
                        {
                            // The dictionary is copied because RemoveTreeNode and Remove change
                            // ContainedTreeNodes while it is being walked.
                            Dictionary<EntityType, TreeNodeType> oldContainedTreeNodes = new Dictionary<EntityType, TreeNodeType>(ContainedTreeNodes);
                            foreach (KeyValuePair<EntityType, TreeNodeType> treeNode in oldContainedTreeNodes)
                            {
                                if (treeNode.Value != null)
                                {
                                    if (treeNode.Value.updateGuid != newGuid)
                                    {
                                        RemoveTreeNode(treeNode.Value);
                                    }
                                }
                                else
                                {
                                    // A placeholder that did not become a node in this pass is
                                    // dropped from the dictionary.
                                    ContainedTreeNodes.Remove(treeNode.Key);
                                }
                            }
                        }
                    }
                    finally
                    {
                        if ((SourceCollection != null) && (wasAttached))
                        {
                            SourceCollection.ListChanged += SourceCollectionListChanged;
                        }

                        if (treelist != null)
                        {
                            treelist.EndUpdate();
                        }
                    }
                    // After a rebuild the child refresh below is skipped, as reused expanded nodes
                    // were already updated in the loop.
                    return;
                }
            }
            // Reached when nothing changed or the branch is collapsed: every existing node
            // refreshes its children when the child lists changed.
            if (ChildListWasChanged)
            {
                foreach (KeyValuePair<EntityType, TreeNodeType> tnEntry in ContainedTreeNodes)
                {
                    if (tnEntry.Value != null)
                    {
                        TreeNodeType tn = tnEntry.Value;
                        tn.UpdateAllChildNodes();
                    }
                }
            }
        }

        /// <summary>
        /// Will be called after something changed on the sourceCollection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void SourceCollectionListChanged(object sender, ListChangedEventArgs e)
        {
            // All fields read below (change type, entity lists, indices) come from this cast of
            // the event arguments.
            EntityListChangedEventArgs entityListChangedEventArgs = e as EntityListChangedEventArgs;

            DevExpress.XtraTreeList.TreeList treelist = null;
            // Nodes are only touched when a parent node exists; otherwise the else branch at the
            // end only recomputes the filtered list.
            if (CollectionParentTreeNode != null)
            {
                treelist = this.CollectionParentTreeNode.TreeView;
                if (treelist != null)
                {
                    treelist.BeginUpdate();
                }

                try
                {
                    switch (entityListChangedEventArgs.EntityListChangedType)
                    {
                        case (EntityListChangedType.ItemDeleted):
                        case (EntityListChangedType.ItemsDeleted):
                        case (EntityListChangedType.Cleared):
                        case (EntityListChangedType.ItemReplaced):
                        case (EntityListChangedType.ItemsReplaced):
                            IEnumerator entityList = entityListChangedEventArgs.RemovedEntityList.GetEnumerator();
                            // The removed entities leave the filtered list first, so later index
                            // lookups in it match the nodes that remain.
                            UpdateFilteredSourceCollection(null, entityListChangedEventArgs.RemovedEntityList);
                            while (entityList.MoveNext())
                            {
                                EntityType entityToDelete = entityList.Current as EntityType;
                                if (entityToDelete != null)
                                {
                                    // A removed entity may be tracked by a real node or by a null
                                    // placeholder; the node is removed through RemoveTreeNode, the
                                    // placeholder just dropped.
                                    if (ContainedTreeNodes.ContainsKey(entityToDelete))
                                    {
                                        TreeNodeType tn = ContainedTreeNodes[entityToDelete];
                                        if (tn == null)
                                        {
                                            ContainedTreeNodes.Remove(entityToDelete);
                                        }
                                        else
                                        {
                                            RemoveTreeNode(tn);
                                        }
                                    }
                                }
                            }
                            break;
                        case (EntityListChangedType.ItemAdded):
                        case (EntityListChangedType.ItemsAdded):
                            UpdateFilteredSourceCollection(entityListChangedEventArgs.NewEntityList, null);
                            IEnumerator addedEntityList = entityListChangedEventArgs.NewEntityList.GetEnumerator();

                            // Nodes are created at once when the branch has no nodes yet, has no
                            // parent node, or all ancestor nodes are expanded; otherwise the
                            // addition is deferred.
                            bool expandAddition = TreeNodeTypeList.Count == 0 || CollectionParentTreeNode == null || CollectionParentTreeNode.AllParentEntityTreeNodesAreExpanded;
                            // set WasChanged-Property if the EntityTreeNodeCollection is not expanded
                            EntityTreeNodeBase currentParent = CollectionParentTreeNode;
                            while (addedEntityList.MoveNext())
                            {
                                // Entities rejected by the filter get neither a node nor a
                                // placeholder.
                                if ((null == entityFilter) || entityFilter(addedEntityList.Current as EntityType))
                                {
                                    // A deferred addition stores a null placeholder and sets
                                    // WasChanged, so the next expanding SynchronizeInternal
                                    // creates the node.
                                    if ((null != currentParent) && (!expandAddition))
                                    {
                                        WasChanged = true;
                                        EntityType entity = addedEntityList.Current as EntityType;
                                        if (!ContainedTreeNodes.ContainsKey(entity))
                                        {
                                            ContainedTreeNodes.Add(entity, null);
                                        }
                                    }
                                    else
                                    {
                                        AddTreeNodeForEntity(addedEntityList.Current as EntityType);
                                    }
                                }
                            }
                            break;
                        case (EntityListChangedType.ItemInserted):
                            // UpdateFilteredSourceCollection inserts the entity into the filtered
                            // list when it passes the filter; its node goes to the same place among
                            // the filtered nodes.
                            UpdateFilteredSourceCollection(new ArrayList() { entityListChangedEventArgs.NewEntity as EntityType }, null);
                            EntityTreeNodeBase insertParent = CollectionParentTreeNode;
                            if ((null == entityFilter) || entityFilter(entityListChangedEventArgs.NewEntity as EntityType))
                            {
                                if (null == insertParent)
                                {
                                    // A NewIndex of -1 means no position was given, so the node
                                    // is appended at the end.
                                    if (entityListChangedEventArgs.NewIndex == -1)
                                    {
                                        AddTreeNodeForEntity(entityListChangedEventArgs.NewEntity as EntityType);
                                    } else
                                    {
                                        // The node index is the entity's position in the filtered
                                        // list, not NewIndex: with source [A,B,C,E,D] and only A,
                                        // E and D passing, E sits at source index 3 but gets node
                                        // index 1.
                                        InsertTreeNodeForEntity(filteredSourceCollection.IndexOf(entityListChangedEventArgs.NewEntity as EntityType), entityListChangedEventArgs.NewEntity as EntityType);
                                    }
                                }
                                else
                                {
                                    // As with additions, the node is inserted only when the branch
                                    // has no nodes or all ancestors are expanded; otherwise a
                                    // placeholder is recorded.
                                    if (TreeNodeTypeList.Count == 0 || insertParent.AllParentEntityTreeNodesAreExpanded)
                                    {
                                        if (entityListChangedEventArgs.NewIndex == -1)
                                        {
                                            AddTreeNodeForEntity(entityListChangedEventArgs.NewEntity as EntityType);
                                        }
                                        else
                                        {
                                            InsertTreeNodeForEntity(filteredSourceCollection.IndexOf(entityListChangedEventArgs.NewEntity as EntityType), entityListChangedEventArgs.NewEntity as EntityType);
                                        }
                                    }
                                    else
                                    {
                                        // set WasChanged-Property if the EntityTreeNodeCollection is not expanded
                                        WasChanged = true;
                                        EntityType entity = entityListChangedEventArgs.NewEntity as EntityType;
                                        if (!ContainedTreeNodes.ContainsKey(entity))
                                        {
                                            ContainedTreeNodes.Add(entity, null);
                                        }
                                    }
                                }
                            }
                            break;
                        case (EntityListChangedType.ItemMoved):
                        case (EntityListChangedType.ItemsMoved):
                            // A move to the same index changes nothing and is ignored.
                            if (entityListChangedEventArgs.NewIndex != entityListChangedEventArgs.OldIndex)
                            {
                                // The moved entities leave the filtered list and come back at
                                // their new places.
                                UpdateFilteredSourceCollection(null, entityListChangedEventArgs.NewEntityList);
                                // Removing and then re-adding puts each moved entity at the
                                // filtered position that matches its new source position.
                                UpdateFilteredSourceCollection(entityListChangedEventArgs.NewEntityList, null);
                                entityList = entityListChangedEventArgs.NewEntityList.GetEnumerator();

                                EntityTreeNodeBase moveParent = CollectionParentTreeNode;
                                // When the branch is collapsed only WasChanged is set, and the
                                // next rebuild orders the nodes by the filtered list.
                                bool changeOrder = TreeNodeTypeList.Count == 0 || (moveParent != null && moveParent.AllParentEntityTreeNodesAreExpanded);
                                // set WasChanged-Property if the EntityTreeNodeCollection is not expanded
                                if (moveParent != null && !changeOrder)
                                {
                                    WasChanged = true;
                                }
                                else
                                {
                                    while (entityList.MoveNext())
                                    {
                                        EntityType entityToMove = entityList.Current as EntityType;
                                        // MoveTreeNode is overridden with an empty body in this
                                        // class, so this loop leaves the nodes where they are.
                                        MoveTreeNode(entityListChangedEventArgs.OldIndex, entityListChangedEventArgs.NewIndex, entityToMove);
                                    }
                                }
                            }
                            break;
                        case (EntityListChangedType.Reset):
                            if (sourceCollection != null && EntityFilter != null)
                            {
                                // A reset recomputes the whole filtered list from the source, as
                                // no per-entity change is given.
                                filteredSourceCollection = new List<EntityType>(sourceCollection.Where((entity) => EntityFilter(entity)));
                            }
                            else
                            {
                                filteredSourceCollection = sourceCollection;
                            }
                            EntityTreeNodeBase resetParent = CollectionParentTreeNode;
                            // When the branch is visible, its nodes are removed and
                            // ContainedTreeNodes is cleared so every node is recreated in the
                            // forced rebuild; when it is collapsed, only WasChanged is set and the
                            // rebuild waits for expansion.
                            bool rebuild = TreeNodeTypeList.Count == 0 || (resetParent != null && resetParent.AllParentEntityTreeNodesAreExpanded);
                            if (rebuild)
                            {
                                WasChanged = true;
                                // The list is copied with ToArray because RemoveTreeNode removes
                                // entries from TreeNodeTypeList.
                                foreach (TreeNodeType tn in TreeNodeTypeList.ToArray())
                                {
                                    RemoveTreeNode(tn);
                                }
                                ContainedTreeNodes.Clear();
                                // Called with expanding set to true, so the rebuild runs even if
                                // the parent is not expanded yet.
                                this.SynchronizeInternal(default(EntityType), true);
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
                    // Ends the batch begun at the top of the handler, also when the switch throws.
                    if (treelist != null)
                    {
                        treelist.EndUpdate();
                    }
                }
            }
            else
            {
                // With no parent node there are no nodes to update; the filtered list is computed
                // anew, and the first synchronize under a parent node builds the nodes from it.
                if (entityFilter != null)
                {
                    // When the filter is null the filtered list already is the source reference,
                    // so only WasChanged needs setting.
                    filteredSourceCollection = new List<EntityType>(sourceCollection.Where((entity) => entityFilter(entity)));
                }
                WasChanged = true;
            }
        }


        /// <summary>
        /// Recomputes the filtered list from the current source and filter, then forces a
        /// synchronize with WasChanged set; the EntityFilter setter calls it when the filter
        /// changes.
        /// </summary>
        public void SynchronizeFilterSourceCollection()
        {
            if (null == entityFilter || null == sourceCollection)
            {
                filteredSourceCollection = sourceCollection;
            }
            else
            {
                filteredSourceCollection = new List<EntityType>(sourceCollection.Where((entity) => entityFilter(entity)));
            }

            WasChanged = true;
            // Passing true hands the expanding flag to the base synchronize, so the nodes are
            // rebuilt even if the branch is collapsed.
            Synchronize(true);
        }

        /// <summary>
        /// Applies single changes to the filtered list in place instead of recomputing it, keeping
        /// it in source order. Added entities must already be in the source list, since their
        /// position there decides where they go.
        /// </summary>
        private void UpdateFilteredSourceCollection(IEnumerable addedEntities, IEnumerable removedEntities)
        {
            // A null filtered list means no source is attached, and without a filter the
            // filtered list is the source list itself, so there is nothing to keep in step.
            if (filteredSourceCollection == null || filteredSourceCollection == sourceCollection)
            {
                return;
            }

            if (addedEntities != null)
            {
                foreach (EntityType entity in addedEntities)
                {
                    if (null == entityFilter || entityFilter(entity))
                    {
                        // When the new entity gets added at some position in the unfiltered list, there may be
                        // objects that are not included in the filtered list before that.
                        int posInSource = sourceCollection.IndexOf(entity);
                        int posInFiltered = 0;
                        for (int i = 0; i < posInSource; i++)
                        {
                            if (filteredSourceCollection.Contains(sourceCollection[i]))
                            {
                                posInFiltered++;
                            }
                        }
                        filteredSourceCollection.Insert(posInFiltered, entity);
                    }
                }
            }
            if (removedEntities != null)
            {
                foreach (EntityType entity in removedEntities)
                {
                    // Entities that never passed the filter are not in the list and are skipped.
                    if (filteredSourceCollection.Contains(entity))
                    {
                        filteredSourceCollection.Remove(entity);
                    }
                }
            }
        }

        #region Constructors

            /// <summary>
            /// Constructor
            /// Sets the initial filter to default, and all entities in the source collection are considered
            /// </summary>
            /// <param name="name"></param>
            /// <param name="imageIndex"></param>
        public FilteredEntityTreeNodeCollection(string name, int imageIndex) : this(name, imageIndex, (entity) => true) { }

        /// <summary>
        /// Same as the constructor above but passes the node position to the base class; the filter
        /// accepts every entity.
        /// </summary>
        public FilteredEntityTreeNodeCollection(string name, int imageIndex, int positionInParentNodes) : this(name, imageIndex, positionInParentNodes, (entity) => true) { }

        /// <summary>
        /// Stores the filter only; it is applied once SourceCollection is set.
        /// </summary>
        public FilteredEntityTreeNodeCollection(string name, int imageIndex, TreeNodeCollectionFilterDelegate filter)
        {
            this.entityFilter = filter;
        }

        /// <summary>
        /// Stores the filter only; no source list exists yet.
        /// </summary>
        public FilteredEntityTreeNodeCollection(TreeNodeCollectionFilterDelegate filter)
        {
            this.entityFilter = filter;
        }
        /// <summary>
        /// The filter accepts every entity, so the filtered list is a separate List holding all
        /// source entities.
        /// </summary>
        public FilteredEntityTreeNodeCollection() : this((entity) => true) { }

        /// <summary>
        /// Passes the node position in the parent's nodes to the base class and stores the filter.
        /// </summary>
        public FilteredEntityTreeNodeCollection(string name, int imageIndex, int positionInParentNodes, TreeNodeCollectionFilterDelegate filter) : base(positionInParentNodes)
        {
            this.entityFilter = filter;
        }
        #endregion

        #region Methods changed for a filtered treenode collection depending on wether they are sorted according to 
        // an existing property or not by a method

        public override void MoveUpEntity(EntityType entityToMove)
        {}


        /// <summary>
        /// Empty override: node moves reported by source change events do not reorder the nodes
        /// here.
        /// </summary>
        protected override void MoveTreeNode(int from, int to, EntityType entity)
        {}

        /// <summary>
        /// Empty override: moving an entity down has no effect in this collection.
        /// </summary>
        public override void MoveDownEntity(EntityType entityToMove)
        {}

        /// <summary>
        /// The Drag and Drop action when a node of this node collection is dragged on another node.
        /// </summary>
        /// <returns></returns>
        public override DragDropEffects GetDragAction()
        {
            // Nodes of this collection offer no drag and drop action.
            return DragDropEffects.None;
        }

        /// <summary>
        /// Removes a node completely: its GUI commands are disconnected, it leaves TreeNodeTypeList
        /// and ContainedTreeNodes, is detached from the parent node if it is a child of it, and is
        /// then cleaned up. Every step checks membership first, so a node that is only partly
        /// registered can still be removed.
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
            // The node is taken out of the parent's Nodes only when it is a child of the
            // collection's parent node.
            if (tn.HasAsParent(CollectionParentTreeNode))
            {
                CollectionParentTreeNode.Nodes.Remove(tn);
            }

            tn.CleanupForRemove();
        }
        #endregion
    }
}
