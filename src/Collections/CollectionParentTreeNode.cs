/*
 * A tree node that stands for a collection of entities and handles drag-and-drop of those entities
 * onto it. Copying and moving are done by delegates the owner supplies, and the node reports a
 * drop effect only when the matching delegate returns true. DragOver picks the effect from the
 * Ctrl key and the allowed effects, and DragDrop then acts on that effect. Context-menu,
 * GUI-command and sorting requests are passed to the parent node with this node's Tag as their
 * context. Reordering and child synchronization are handed to the LazyLoadableTreeNodeCollection
 * given to the constructor.
 */
using System;
using System.Windows.Forms;
using torneTec.SystemDesk.Core;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using torneTec.SystemDesk.Components;
using DevExpress.XtraTreeList.Nodes;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Collections
{
    public class CollectionParentTreeNode<TreeNodeType, EntityType>
        : EntityTreeNodeBase
        where TreeNodeType : EntityTreeNode<EntityType>
            where EntityType : class, IBaseElement
    {
        /// <summary>
        /// Both DragOver and DragDrop only accept dragged data stored under this format name.
        /// </summary>
        private string entityTypeClipboardFormat;

        /// <summary>
        /// The owner sets these callbacks, and a true return means the entity was accepted;
        /// DragDrop sets e.Effect to the requested effect only in that case.
        /// </summary>
        public delegate bool AddDraggedEntityDelegate(EntityType entity);
        public delegate bool CanPasteEntityDelegate();
        public delegate bool MoveDraggedEntityDelegate(EntityType entity);

        /// <summary>
        /// DragOver refreshes this from Tag each time, and uses it to refuse moving an entity that
        /// is already in the list.
        /// </summary>
        private IEntityList<EntityType> entityCollection;
        private LazyLoadableTreeNodeCollection<TreeNodeType, EntityType> treeNodeCollection;

        private AddDraggedEntityDelegate addDraggedEntity;
        private MoveDraggedEntityDelegate moveDraggedEntity;
        private CanPasteEntityDelegate canPasteEntity;
        private bool showPasteMenuItem = true;

        public CollectionParentTreeNode(
            int id,
            DevExpress.XtraTreeList.Nodes.TreeListNodes owner,
            LazyLoadableTreeNodeCollection<TreeNodeType, EntityType> treeNodeCollection)
            : base(id, owner)
        {
            // For example, an EntityType whose full name is A.B gives the format "CF_A.B".
            this.entityTypeClipboardFormat = "CF_" + typeof(EntityType).ToString();
            this.treeNodeCollection = treeNodeCollection;
        }

        public AddDraggedEntityDelegate AddDraggedEntity
        {
            get { return this.addDraggedEntity; }
            set
            {
                if (this.addDraggedEntity != value)
                {
                    this.addDraggedEntity = value;
                }
            }
        }

        public MoveDraggedEntityDelegate MoveDraggedEntity
        {
            get { return this.moveDraggedEntity; }
            set
            {
                if (this.moveDraggedEntity != value)
                {
                    this.moveDraggedEntity = value;
                }
            }
        }

        public CanPasteEntityDelegate CanPasteEntity
        {
            get { return this.canPasteEntity; }
            set
            {
                if (this.canPasteEntity != value)
                {
                    this.canPasteEntity = value;
                }
            }
        }

        protected override bool CanPasteInternal
        {
            // When no delegate is set, pasting is refused and nothing is called.
            get { return (this.canPasteEntity != null) && (this.canPasteEntity()); }
        }

        protected override bool ShowPasteContextMenuItem
        {
            get { return this.ShowPasteMenuItem; }
        }

        public bool ShowPasteMenuItem
        {
            get
            {
                return this.showPasteMenuItem;
            }
            set
            {
                this.showPasteMenuItem = value;
            }
        }

        public override void DragDrop(object sender, DragEventArgs e)
        {
            // With neither delegate set, the parent handles the drop. With no delegates and no
            // parent, the else branch runs, both helpers return false, and the effect ends as
            // None.
            if ((this.addDraggedEntity == null) && (this.moveDraggedEntity == null) && (this.Parent != null))
            {
                this.Parent.DragDrop(sender, e);
            }
            else
            {
                // The effect stays None unless the delegate for the requested effect accepts the
                // entity, so the drag source is told that nothing happened.
                DragDropEffects result = DragDropEffects.None;

                if (e.Data.GetDataPresent(this.entityTypeClipboardFormat))
                {
                    EntityType activeDraggedEntity = e.Data.GetData(this.entityTypeClipboardFormat) as EntityType;
                    if (activeDraggedEntity != null)
                    {
                        // Copy entity
                        if (e.Effect == DragDropEffects.Copy)
                        {
                            // DragOver sets Copy only when Ctrl is held, and every other effect is
                            // handled as a move here.
                            if (this.AddDraggedEntityToCollection(activeDraggedEntity))
                            {
                                result = e.Effect;
                            }
                        }
                        else
                        {
                            // Move entity
                            if (this.MoveDraggedEntityIntoCollection(activeDraggedEntity))
                            {
                                result = e.Effect;
                            }
                        }
                    }
                }
                e.Effect = result;
            }
        }

        /// <summary>
        /// Returns false when no move delegate is set, so the drop reports None.
        /// </summary>
        private bool MoveDraggedEntityIntoCollection(EntityType draggedData)
        {
            bool result = false;
            if (this.moveDraggedEntity != null)
            {
                result = this.moveDraggedEntity(draggedData);
            }
            return result;
        }

        /// <summary>
        /// Returns false when no add delegate is set, so a copy drop reports None.
        /// </summary>
        private bool AddDraggedEntityToCollection(EntityType draggedData)
        {
            bool result = false;
            if (this.addDraggedEntity != null)
            {
                result = this.addDraggedEntity(draggedData);
            }
            return result;
        }

        public override void BeforeLabelEdit(object sender,
            EntityTreeNodeLabelEditEventArgs args)
        {
            // The label of a collection node can never be renamed.
            args.CancelEdit = true;
        }

        public override void DragOver(object sender, DragEventArgs e)
        {
            // With no delegates, the parent only gets drags carrying this entity format. Any other
            // data leaves e.Effect as the caller set it.
            if (this.addDraggedEntity == null && this.moveDraggedEntity == null && Parent != null)
            {
                if (e.Data.GetDataPresent(this.entityTypeClipboardFormat)) 
                {
                    this.Parent.DragOver(sender, e);
                }
            }
            else if (this.Tag != null)
            {
                // If Tag is not an IEntityList of EntityType, e.Effect is left untouched.
                IEntityList<EntityType> EntityCollection =
                    this.Tag as IEntityList<EntityType>;

                if (EntityCollection != null)
                {
                    this.entityCollection = EntityCollection;
                    if (e.Data.GetDataPresent(this.entityTypeClipboardFormat))
                    {
                        EntityType DraggedObject = e.Data.GetData(entityTypeClipboardFormat) as EntityType;
                        if (DraggedObject != null)
                        {
                            // Copy entity
                            if (((e.KeyState & 8) == 8) && ((e.AllowedEffect & DragDropEffects.Copy) == DragDropEffects.Copy))
                            {
                                // Bit 8 of KeyState is the Ctrl key. If Ctrl is held but Copy is
                                // not allowed, the move branch is tried instead. With no add
                                // delegate, the effect is not changed.
                                if (this.addDraggedEntity != null)
                                {
                                    e.Effect = DragDropEffects.Copy;
                                }
                            } // Move entity
                            else if (((e.AllowedEffect & DragDropEffects.Move) == DragDropEffects.Move)
                                && !this.entityCollection.Contains(DraggedObject))
                            {
                                // A move is offered only for an entity not yet in the list, so
                                // dropping an entity back onto its own collection falls through to
                                // None.
                                if (this.moveDraggedEntity != null)
                                {
                                    e.Effect = DragDropEffects.Move;
                                }
                            } // Drag forbidden
                            else
                            {
                                // This is reached when neither branch applies, for example on a
                                // Move-only drag of an entity already in this collection.
                                e.Effect = DragDropEffects.None;
                            }
                        }
                    }
                    else
                    {
                        // Data without this entity format can't be dropped here. Data in this
                        // format that is not an EntityType leaves the effect unchanged.
                        e.Effect = DragDropEffects.None;
                    }
                }
            }
        }

        public override void OnModifyContextMenu(object sender,
            IContextMenuItems contextMenuItems,
            object contextObject)
        {
            base.OnModifyContextMenu(sender, contextMenuItems, contextObject);

            if (this.Parent != null)
            {
                // The parent gets Tag instead of the contextObject passed in, so its menu items
                // act on the collection this node shows.
                this.Parent.OnModifyContextMenu(sender, contextMenuItems, this.Tag);
            }
        }

        public override void OnGetDefaultGuiCommand(object sender,
            IDefaultGuiCommands defaultGuiCommands,
            object contextObject)
        {
            base.OnGetDefaultGuiCommand(sender, defaultGuiCommands, contextObject);

            if (this.Parent != null)
            {
                // Same pattern as the context menu: the base runs first, then the parent runs with
                // Tag as its context.
                this.Parent.OnGetDefaultGuiCommand(sender, defaultGuiCommands, this.Tag);
            }
        }

        public override void ConnectGuiCommands(object contextObject)
        {
            base.ConnectGuiCommands(contextObject);

            if (this.Parent != null)
            {
                // Connecting and disconnecting both pass Tag to the parent, so the two calls match
                // for the same context object.
                this.Parent.ConnectGuiCommands(this.Tag);
            }
        }

        public override void DisconnectGuiCommands(object contextObject)
        {
            base.DisconnectGuiCommands(contextObject);

            if (this.Parent != null)
            {
                this.Parent.DisconnectGuiCommands(this.Tag);
            }
        }

        public override void MoveUp(EntityTreeNodeBase treeNodeToMove)
        {
            if (treeNodeToMove != null)
            {
                // The index only guards the call. The reorder itself is done by the collection's
                // MoveUpEntity, and Nodes is not changed here.
                int CurrentIndex = this.Nodes.IndexOf(treeNodeToMove);

                // An index of 0 (the first node) or -1 (not a child) does nothing, so the first
                // entry is never moved up.
                if (0 < CurrentIndex)
                {
                    EntityType entity = treeNodeToMove.Tag as EntityType;
                    if (entity != null && this.treeNodeCollection != null)
                    {
                        this.treeNodeCollection.MoveUpEntity(entity);
                    }
                }
            }
        }

        public override void MoveDown(EntityTreeNodeBase treeNodeToMove)
        {
            if (treeNodeToMove != null)
            {
                int CurrentIndex = this.Nodes.IndexOf(treeNodeToMove);

                // Any child node passes this check, including the last one, so MoveDownEntity has
                // to handle an entity that is already at the end.
                if (-1 < CurrentIndex)
                {
                    EntityType entity = treeNodeToMove.Tag as EntityType;
                    if (entity != null && this.treeNodeCollection != null)
                    {
                        this.treeNodeCollection.MoveDownEntity(entity);
                    }
                }
            }
        }

        public override bool AreChildTreeNodesSortable(Type childEntityType)
        {
            // The parent is asked about EntityType, not the childEntityType argument. The result
            // is false when there is no parent.
            return (this.Parent != null) && this.Parent.AreChildTreeNodesSortable(typeof(EntityType));
        }

        public override bool SetChildTreeNodesSorted(Type childEntityType, bool value)
        {
            // As with the query above, the setting goes to the parent under EntityType, and the
            // result is false when there is no parent.
            return (this.Parent != null) && this.Parent.SetChildTreeNodesSorted(typeof(EntityType), value);
        }

        /// <summary>
        /// Synchronizes the node of this collection and the entities in the project.
        /// </summary>
        /// <param name="expanding">if true then all child nodes (including subnodes) of the type <c>EntityType</c> will be synchronized.</param>
        protected override void SynchronizeChildren(bool expanding)
        {
            // Without a collection, expanding or refreshing this node synchronizes nothing.
            if (this.treeNodeCollection != null)
            {
                this.treeNodeCollection.Synchronize(expanding);
            }
        }

        /// <summary>
        /// Returns itself.
        /// </summary>
        public override object ContextObject
        {
            get { return this; }
        }
    }
}
