using System;
using System.Windows.Forms;
using System.Collections.Generic;

using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.TreeNodes.Messages;

using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using DevExpress.XtraTreeList.Nodes;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Collections
{

    /// <summary>
    /// Keeps a list of child tree nodes in step with an entity collection, with entity-to-node
    /// lookup. Subclasses implement the actual add, insert, remove, move and synchronize steps.
    /// </summary>
    public abstract class LazyLoadableTreeNodeCollection<TreeNodeType, EntityType>
        : IDragableTreeNode, ITreeNodeCollection
        where TreeNodeType : EntityTreeNode<EntityType> where EntityType : class, IBaseElement
    {
        private List<TreeNodeType> treeNodeTypeList = new List<TreeNodeType>();
        /// <summary>
        /// Maps each entity to its node; SelectAndEditChild depends on this lookup. Entities act as
        /// keys, so an entity can have at most one node here.
        /// </summary>
        private Dictionary<EntityType, TreeNodeType> containedTreeNodes =
            new Dictionary<EntityType, TreeNodeType>();

        private EntityTreeNodeBase owner;
        private EntityTreeNodeBase lazyLoadedTreeNode = null;
        private EntityTreeNodeBase collectionParentTreeNode = null;

        /// <summary>
        /// A value of -1 means no fixed position, and the Owner setter then leaves the node order
        /// alone.
        /// </summary>
        private int positionInParentNodes = -1;
        private bool lazyLoading = false;

        private bool wasChanged = false;
        private bool childListWasChanged = false;

#region Abstract-Methods

        /// <summary>
        /// Move the selected entity up the collection list up.
        /// </summary>
        public abstract void MoveUpEntity(EntityType entityToMove);
        /// <summary>
        /// Move the selected entity up the collection list down.
        /// </summary>
        public abstract void MoveDownEntity(EntityType entityToMove);

        /// <summary>
        /// Adds the specified entity to the TreeNodeCollection and creates the corresponding
        /// SD entities like links and calibrations. No synchronize is done!
        /// </summary>
        protected virtual TreeNodeType AddTreeNodeForEntityWithoutSynchronize(EntityType entity)
        {
            return CreateTreeNodeForEntity(treeNodeTypeList.Count, entity);
        }

        protected virtual TreeNodeType InsertTreeNodeForEntityWithoutSynchronize(int index, EntityType entity)
        {
            return CreateTreeNodeForEntity(index, entity);
        }

        /// <summary>
        /// Removes the specified tn from the TreeNodeCollection and deletes the corresponding
        /// SD entities.
        /// </summary>
        protected abstract void RemoveTreeNode(TreeNodeType tn);

        protected abstract void MoveTreeNode(int from, int to, EntityType entity);

        /// <summary>
        /// Does the Synchronization
        /// </summary>
        protected abstract void SynchronizeInternal(
            EntityType addedEntity,
            bool expanding);
#endregion

        protected LazyLoadableTreeNodeCollection()
        {
        }

        protected LazyLoadableTreeNodeCollection(int positionInParentNodes)
        {
            this.positionInParentNodes = positionInParentNodes;
        }
        /// <summary>
        /// True if the child items of the node are fetched at the latest time the node expands.
        /// </summary>
        public bool LazyLoading
        {
            get { return this.lazyLoading; }
            set { this.lazyLoading = value; }
        }

        /// <summary>
        /// Setting this also sets the parent node's ChildWasChanged to the same value, so the
        /// parent's state is kept in step.
        /// </summary>
        protected bool WasChanged
        {
            get {
                return this.wasChanged;
            }
            set {
                this.wasChanged = value;
                EntityTreeNodeBase treeNodeParent = this.CollectionParentTreeNode;
                if (treeNodeParent != null)
                {
                    treeNodeParent.ChildWasChanged = value;
                }
            }
        }

        /// <summary>
        /// True if child changed list.
        /// </summary>
        public bool ChildListWasChanged
        {
            get
            {
                return this.childListWasChanged;
            }
            set
            {
                // The value is stored only when a parent node exists. The flag reaches the parent
                // only while it is expanded, since collapsed nodes load their children later.
                if (value != this.childListWasChanged)
                {
                    EntityTreeNodeBase treeNodeParent = this.CollectionParentTreeNode;
                    if (treeNodeParent != null)
                    {
                        this.childListWasChanged = value;
                        if (treeNodeParent.IsExpanded)
                        {
                            treeNodeParent.ChildWasChanged = value;
                        }
                    }
                }
            }
        }

        protected List<TreeNodeType> TreeNodeTypeList
        {
            get { return treeNodeTypeList; }
            set { treeNodeTypeList = value; }
        }

        protected Dictionary<EntityType, TreeNodeType> ContainedTreeNodes
        {
            get { return containedTreeNodes; }
            set { containedTreeNodes = value; }
        }

        /// <summary>
        /// The node containing the collection.
        /// </summary>
        protected EntityTreeNodeBase LazyLoadedTreeNode
        {
            get { return this.lazyLoadedTreeNode; }
            set { this.lazyLoadedTreeNode = value; }
        }

        /// <summary>
        /// Returns the <c>DevExpress.XtraTreeList.Nodes.TreeListNodes</c> of the owner.
        /// </summary>
        public EntityTreeNodeBase Owner
        {
            get { return owner; }
            set
            {
                owner = value;
                // The owner must not be null, because it is dereferenced right away. The first
                // owner to be assigned also becomes the collection parent node.
                owner.HasChildren = true;
                if (this.collectionParentTreeNode == null)
                {
                    this.CollectionParentTreeNode = owner;
                }
                else
                {
                    if (positionInParentNodes >= 0
                        && owner.Nodes.Count > 0
                        && positionInParentNodes < owner.Nodes.Count)
                    {
                    	// On later assignments the collection parent node is moved to its fixed
                    	// position. This happens only when that index lies inside the owner's
                    	// current child count; for example, position 2 with 3 children is applied.
                    	owner.TreeList.SetNodeIndex(this.collectionParentTreeNode, positionInParentNodes);
                    }
                }
            }
        }

        /// <summary>
        /// The node that holds the child tree nodes of the collection.
        /// </summary>
        public EntityTreeNodeBase CollectionParentTreeNode
        {
            get { return this.collectionParentTreeNode; }
            set
            {
                this.collectionParentTreeNode = value;
                // The value must not be null. HasChildren makes the tree show an expand button
                // before any children are loaded.
                this.collectionParentTreeNode.HasChildren = true;
            }
        }

        /// <summary>
        /// Returns the count of the items contained in the treenodecollection.
        /// </summary>
        public int Count
        {
            get
            {
                return treeNodeTypeList.Count;
            }
        }

        /// <summary>
        /// Shows an error message, then fully resynchronizes with no added entity, expanding
        /// included, to rebuild a consistent state.
        /// </summary>
        protected void StartSynchronizeBecauseOfAnError()
        {
            MessageForwarder.SubmitDisplay(new SynchronizeErrorMessage());
            SynchronizeInternal(default(EntityType), true);
        }

        protected virtual TreeNodeType AddTreeNodeForEntity(EntityType entity)
        {
            return AddTreeNodeForEntityWithoutSynchronize(entity);
        }

        protected virtual TreeNodeType InsertTreeNodeForEntity(int index, EntityType entity)
        {
            return InsertTreeNodeForEntityWithoutSynchronize(index, entity);
        }

        /// <summary>
        /// Creates the node of the entity under the collection parent node, at the given index of
        /// this collection's nodes. An entry already in ContainedTreeNodes, e.g. a null
        /// placeholder, gets the node.
        /// </summary>
        private TreeNodeType CreateTreeNodeForEntity(int index, EntityType entity)
        {
            TreeListNodes parentNodes = this.collectionParentTreeNode.Nodes;
            TreeNodeType tn = (TreeNodeType)Activator.CreateInstance(typeof(TreeNodeType), parentNodes.Count, parentNodes);
            tn.TreeNodeCollection = this;
            tn.Entity = entity;
            treeNodeTypeList.Insert(index, tn);
            containedTreeNodes[entity] = tn;
            AddToCollectionParentNodesCollection(tn, index);
            return tn;
        }

        protected void GetNodesIndex(ref int index)
        {
            EntityTreeNodeBase treeNodeParent = this.CollectionParentTreeNode;
            if (treeNodeParent != null)
            {
                // Turns an index within this collection into an index among all the parent's
                // nodes. For example, index 1 with the first node of this type at 3 gives 4.
                index = index + treeNodeParent.FirstPositionOfTreeNodeType(typeof(TreeNodeType));
            }
        }

        protected void AddToCollectionParentNodesCollection(TreeNodeType tn, int indexInNodesCollection)
        {
            GetNodesIndex(ref indexInNodesCollection);
            // An index equal to Count is allowed and places the node at the end.
            if (this.CollectionParentTreeNode.Nodes.Count >= indexInNodesCollection)
            {
                this.CollectionParentTreeNode.TreeList.SetNodeIndex(tn, indexInNodesCollection);
            }
        }

        /// <summary>
        /// Removes the collection node from TreeListNodes of the Owner node
        /// and also all the belonging child nodes. 
        /// </summary>
        public void RemoveTreeNode(EntityTreeNodeBase tn)
        {
            TreeNodeType treeNodeType = tn as TreeNodeType;
            if (treeNodeType != null)
            {
                RemoveTreeNode(treeNodeType);
            }
        }
        
        public void SelectAndEditChild(TreeNodeType treeNode)
        {
            if (treeNode != null)
            {
                treeNode.SelectAndEdit();
            }
        }

        /// <summary>
        /// Selects the node with the given entity and starts rename.
        /// </summary>
        public void SelectAndEditChild(EntityType entity)
        {
            if (entity != null)
            {
                if (containedTreeNodes.ContainsKey(entity))
                {
                    if (this.collectionParentTreeNode != null &&
                        !this.collectionParentTreeNode.IsExpanded)
                    {
                        this.collectionParentTreeNode.Expand();
                    }

                    TreeNodeType tn = this.ContainedTreeNodes[entity];
                    SelectAndEditChild(tn);
                }
            }
        }

        /// <summary>
        /// Synchronizes the treenodes of the underlying collection with the belonging entities.
        /// </summary>
        /// <param name="expanding">If true then all child items are also synchronized.</param>
        public void Synchronize(bool expanding)
        {
            SynchronizeInternal(default(EntityType), expanding);
        }

        /// <summary>
        /// Returns all data objects.
        /// </summary>
        public virtual DataObject GetDataObject()
        {
            DataObject dataObject = new DataObject();
            List<DataObject> dataObjects = new List<DataObject>();

            foreach (TreeNodeType tn in treeNodeTypeList)
            {
                dataObjects.Add(tn.GetDataObject());
            }
            // "CF_Multiple" holds the data objects of all the nodes, in their order.
            dataObject.SetData("CF_Multiple", dataObjects.ToArray());
            return dataObject;
        }
        /// <summary>
        /// Returns the allowed drag actions.
        /// </summary>
        public virtual DragDropEffects GetDragAction()
        {
            return DragDropEffects.All;
        }
        /// <summary>
        /// The collection itself never accepts drops. Drag handling is done by the tree node that
        /// holds the collection.
        /// </summary>
        public void DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
        }

        public void DragLeave(object sender, EventArgs e)
        {
        }

        public void DragDrop(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
        }

        public void DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
        }
    }
}
