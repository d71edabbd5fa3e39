/*
 * Keeps a branch of entity tree nodes in step with a source entity list, and adds the user's add
 * and delete actions to the base class's synchronization. AddEventHandler asks a caller-supplied
 * factory for a new entity, checks it against the source list, appends it if it is absent and then
 * selects it for editing. DeleteEventHandler reads the node from the command's tag and removes
 * that node's entity from the source list; updating the tree is left to the base class's handling
 * of list changes. When the attach flag is on, which is the default, the delete handler is
 * attached to each node created by add or insert and detached from each removed node, so the
 * handler follows the node's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;
using DevExpress.XtraTreeList.Nodes;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Collections
{
    public class EntityTreeNodeCollection<TreeNodeType, EntityType> : TreeNodeCollectionBase<TreeNodeType, EntityType>
        where TreeNodeType : EntityTreeNode<EntityType>
        where EntityType : class, INamedEntity
    {
        /// <summary>
        /// Factory that AddEventHandler calls for each add; a null return makes the add do nothing.
        /// </summary>
        public delegate EntityType CreateEntityDelegate(); 

        #region Constructors

        /// <summary>
        /// Delete handling is attached to new nodes by default.
        /// </summary>
        public EntityTreeNodeCollection()
            : this(true)
        {
        }

        public EntityTreeNodeCollection(bool attachToDeleteEventHandler)
        {
            automaticallyAttachToDeleteEventHandler = attachToDeleteEventHandler;
        }

        public EntityTreeNodeCollection(String name, int imageIndex)
            : this(name, imageIndex, true)
        {
        }

        /// <summary>
        /// positionInParentNodes goes to the base class; the delete handler is attached by default
        /// here too.
        /// </summary>
        public EntityTreeNodeCollection(String name, int imageIndex, int positionInParentNodes)
            : this(name, imageIndex, positionInParentNodes, true)
        {
        }

        public EntityTreeNodeCollection(String name, int imageIndex, bool attachToDeleteEventHandler)
            : base(name, imageIndex)
        {
            automaticallyAttachToDeleteEventHandler = attachToDeleteEventHandler;
        }

        public EntityTreeNodeCollection(String name, int imageIndex, int positionInParentNodes, bool attachToDeleteEventHandler)
            : base(name, imageIndex, positionInParentNodes)
        {
            automaticallyAttachToDeleteEventHandler = attachToDeleteEventHandler;
        }

        #endregion

        #region Attributes

        CreateEntityDelegate createEntity;
        /// <summary>
        /// When true, DeleteEventHandler is attached to each node created by add or insert and
        /// detached in RemoveTreeNode.
        /// </summary>
        private bool automaticallyAttachToDeleteEventHandler;

        #endregion

        #region Properties

        public CreateEntityDelegate CreateEntity
        {
            get
            {
                return createEntity;
            }
            set
            {
                if (createEntity != value)
                {
                    createEntity = value;
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Throws NotImplementedException if no factory is set. ElementCheckResult is tested as a
        /// boolean, and a failed check stops the add only when the entity is not already in the
        /// list.
        /// </summary>
        public virtual void AddEventHandler(object sender, EventArgs e)
        {
            EntityType newEntity;
            if (createEntity != null)
            {
                newEntity = createEntity();
            }
            else
            {
                throw new NotImplementedException("CreateEntityDelegate is missing in TreeNode");
            }

            if (newEntity != null)
            {
                ElementCheckResult checkResult = SourceCollection.CheckAdd(newEntity);

                // A failure is reported only for an entity that is not yet in the list; an entity
                // already present skips the check and goes straight to selection.
                if (!SourceCollection.Contains(newEntity) && !checkResult)
                {
                    EntityTreeNodeBase.SubmitDisplayAddErrorMessage(checkResult.Message);
                    return;
                }
                if (!SourceCollection.Contains(newEntity))
                {
                    SourceCollection.Add(newEntity);
                }
                // Reached both for a newly added entity and for one that was already in the list.
                SelectAndEditChild(newEntity);
            }
        }

        /// <summary>
        /// The sender must be an IGuiCommand whose Tag is a node of TreeNodeType, and that node's
        /// Tag must hold the entity. If CheckRemove fails, its message is shown and nothing is
        /// removed.
        /// </summary>
        public virtual void DeleteEventHandler(object sender, EventArgs e)
        {
            TreeNodeType tn = (sender as IGuiCommand).Tag as TreeNodeType;
            EntityType deleteEntity = tn.Tag as EntityType;
            ElementCheckResult checkResult = SourceCollection.CheckRemove(deleteEntity);
            if (checkResult)
            {
                Cursor.Current = Cursors.WaitCursor;
                Cursor.Show();
                DevExpress.XtraTreeList.TreeList myTreeList = CollectionParentTreeNode.TreeView;
                // The finally block ends the tree update batch and restores the cursor even if
                // Remove throws, so the tree is never left frozen.
                try
                {
                    if(myTreeList != null)
                    {
                        myTreeList.BeginUpdate();
                    }
                    SourceCollection.Remove(deleteEntity);
                }
                finally
                {
                    if ( myTreeList != null )
                    {
                        myTreeList.EndUpdate();
                    }
                    Cursor.Current = Cursors.Default;
                }
            }
            else
            {
                EntityTreeNodeBase.SubmitDisplayDeleteErrorMessage(checkResult.Message);
            }
        }

        /// <summary>
        /// The base class creates and registers the node; this override only adds delete wiring,
        /// and skips it when the base returns null.
        /// </summary>
        override protected TreeNodeType AddTreeNodeForEntityWithoutSynchronize(EntityType entity)
        {
            TreeNodeType retVal = base.AddTreeNodeForEntityWithoutSynchronize(entity);
            if (automaticallyAttachToDeleteEventHandler && retVal != null)
            {
                retVal.AttachToDeleteEventHandler(DeleteEventHandler);
            }
            return retVal;
        }

        override protected TreeNodeType InsertTreeNodeForEntityWithoutSynchronize(int index, EntityType entity)
        {
            TreeNodeType retVal = base.InsertTreeNodeForEntityWithoutSynchronize(index, entity);
            if (automaticallyAttachToDeleteEventHandler && retVal != null)
            {
                retVal.AttachToDeleteEventHandler(DeleteEventHandler);
            }
            return retVal;
        }

        /// <summary>
        /// Base removal runs first, then the handler is detached, which mirrors the attach made at
        /// creation.
        /// </summary>
        override protected void RemoveTreeNode(TreeNodeType tn)
        {
            base.RemoveTreeNode(tn);
            if (automaticallyAttachToDeleteEventHandler)
            {
                tn.DetachFromDeleteEventHandler(DeleteEventHandler);
            }
        }

        #endregion
    }
}
