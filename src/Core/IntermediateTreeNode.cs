/*
 * A grouping node with no entity behaviour of its own, which hands most work to its parent. With
 * RedirectContextMenu on, the default, default-command, context-menu and GUI-command connect and
 * disconnect calls go to Parent when one exists. With it off, the base class handles them and
 * opening the context menu is cancelled. Drag events, moves, position queries and sorting queries
 * go to Parent whenever there is one, and fall back to no action, -1 or false when there is none.
 * Copy, cut, delete and rename are always off, and paste is allowed only when the optional
 * CanPasteEntity delegate returns true. Child synchronization runs the base class's sync first,
 * then an optional delegate for extra children.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Entities.EntityFoundation.Collections;
using DevExpress.XtraTreeList.Nodes;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Core
{
    public class IntermediateTreeNode : EntityTreeNodeBase
    {
        #region Delegates

        public delegate bool CanPasteEntityDelegate(); 

        public delegate void SynchronizeWithAdditionalChildrenDelegate(bool expanding);

        #endregion

        #region Attributes

        private CanPasteEntityDelegate canPasteEntity;
        /// <summary>
        /// Defaults to true, so the node uses its parent's commands and menu unless switched off.
        /// </summary>
        private bool redirectContextMenu = true;

        private SynchronizeWithAdditionalChildrenDelegate synchronizeWithAdditionalChildren;
        #endregion

        #region Constructor(s)

        public IntermediateTreeNode(int id, TreeListNodes owner)
            : base(id, owner)
        {
        }

        #endregion

        #region Properties


        public CanPasteEntityDelegate CanPasteEntity
        {
            get
            {
                return canPasteEntity;
            }
            set
            {
                if (canPasteEntity != value)
                {
                    canPasteEntity = value;
                }
            }
        }

        public bool RedirectContextMenu
        {
            get
            {
                return redirectContextMenu;
            }
            set
            {
                redirectContextMenu = value;
            }
        }

        /// <summary>
        /// When set, it runs after the base child sync and receives the same expanding flag.
        /// </summary>
        public SynchronizeWithAdditionalChildrenDelegate SynchronizeWithAdditionalChildren
        {
            get
            {
                return synchronizeWithAdditionalChildren;
            }
            set
            {
                synchronizeWithAdditionalChildren = value;
            }
        }

        #endregion

        #region GuiGuideline 

        public override void OnGetDefaultGuiCommand(Object sender, IDefaultGuiCommands defaultGuiCommands, Object contextObject)
        {
            if (redirectContextMenu && Parent != null)
            {
                Parent.OnGetDefaultGuiCommand(sender, defaultGuiCommands, contextObject);
            }
            else
            {
                base.OnGetDefaultGuiCommand(sender, defaultGuiCommands, contextObject);
            }
        }

        public override void OnModifyContextMenu(Object sender, IContextMenuItems contextMenuItems, Object contextObject)
        {
            if (redirectContextMenu && Parent != null)
            {
                Parent.OnModifyContextMenu(sender, contextMenuItems, contextObject);
            }
            else
            {
                base.OnModifyContextMenu(sender, contextMenuItems, contextObject);
            }
        }

        public override void ConnectGuiCommands(object contextObject)
        {
            if (redirectContextMenu && Parent != null)
            {
                Parent.ConnectGuiCommands(contextObject);
            }
            else
            {
                base.ConnectGuiCommands(contextObject);
            }
        }

        public override void DisconnectGuiCommands(object contextObject)
        {
            if (redirectContextMenu && Parent != null)
            {
                Parent.DisconnectGuiCommands(contextObject);
            }
            else
            {
                base.DisconnectGuiCommands(contextObject);
            }
        }


        /// <summary>
        /// Opening a context menu is cancelled only when redirection is off; with redirection on,
        /// it proceeds.
        /// </summary>
        protected override void ContextMenuOpening(Object sender, CancelEventArgs e)
        {
            if (!redirectContextMenu)
            {
                e.Cancel = true;
            }
        }

        protected override bool CanCopyInternal
        {
            get { return false; }
        }

        protected override bool CanCutInternal
        {
            get { return false; }
        }

        protected override bool CanDeleteInternal
        {
            get { return false; }
        }

        /// <summary>
        /// Without a delegate, paste is refused.
        /// </summary>
        protected override bool CanPasteInternal
        {
            get 
            {
                return canPasteEntity != null && canPasteEntity(); 
            }
        }

        protected override bool CanRenameInternal
        {
            get { return false; }
        }

        #endregion

        #region drag and drop handling

        /// <summary>
        /// Forwards with this node as the sender, so the parent sees the intermediate node as the
        /// drag target; without a parent the event is ignored.
        /// </summary>
        public override void DragEnter(Object sender, DragEventArgs e)
        {
            if (Parent != null)
            {
                Parent.DragEnter(this, e);
            }
        }

        public override void DragOver(Object sender, DragEventArgs e)
        {
            if (Parent != null)
            {
                Parent.DragOver(this, e);
            }
        }

        public override void DragLeave(Object sender, EventArgs e)
        {
            if (Parent != null)
            {
                Parent.DragLeave(this, e);
            }
        }

        public override void DragDrop(Object sender, DragEventArgs e)
        {
            if (Parent != null)
            {
                Parent.DragDrop(this, e);
            }
        }

        #endregion

        #region positions in treenode tree
    
        /// <summary>
        /// Returns -1 when there is no parent to ask.
        /// </summary>
        public override int FirstPositionOfTreeNodeType(Type treeNodeType)
        {
            if (Parent != null)
            {
                return Parent.FirstPositionOfTreeNodeType(treeNodeType);
            }
            return -1;
        }

        public override void MoveUp(EntityTreeNodeBase treeNodeToMove)
        {
            if (Parent != null)
            {
                Parent.MoveUp(treeNodeToMove);
            }
        }

        public override void MoveDown(EntityTreeNodeBase treeNodeToMove)
        {
            if (Parent != null)
            {
                Parent.MoveDown(treeNodeToMove);
            }
        }

        #endregion

        #region sorting

        /// <summary>
        /// False when there is no parent; the sorting setter below reports false in that case too.
        /// </summary>
        public override bool AreChildTreeNodesSortable(Type childEntityType)
        {
            return Parent != null && Parent.AreChildTreeNodesSortable(childEntityType);
        }

        public override bool AreChildTreeNodesSorted(Type childEntityType)
        {
            return Parent != null && Parent.AreChildTreeNodesSorted(childEntityType);
        }

        public override bool SetChildTreeNodesSorted(Type childEntityType, bool value)
        {
            return Parent != null && Parent.SetChildTreeNodesSorted(childEntityType, value);
        }

        #endregion
 
        #region Synchronize children
        
        /// <summary>
        /// The base sync runs before the extra-children delegate, so the delegate sees the regular
        /// children already in place.
        /// </summary>
        protected override void SynchronizeChildren(bool expanding)
        {
            base.SynchronizeChildren(expanding);

            if (synchronizeWithAdditionalChildren != null)
            {
                synchronizeWithAdditionalChildren.Invoke(expanding);
            }
        }

        #endregion


    }
}
