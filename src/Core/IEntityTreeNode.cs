/*
 * Declares what a tree node exposes to its tree view: handlers for clicks, label editing and
 * context menu events, flags that gate editing and clipboard actions, hooks that add context menu
 * items and default GUI commands for a context object, and moving the node up or down.
 */
using System;
using System.Windows.Forms;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Core
{
    /// <summary>
    /// Summary description for ITreeNodeInterface. The different appearances of  
    /// the tree nodes correspond to the variable tree node lifetime and visibility.
    /// </summary>
    public interface IEntityTreeNode
    {
        /// <summary>
        /// Only a getter is declared, so implementers decide when editing is blocked.
        /// </summary>
        bool BlockEditing { get; }

        void DoubleClick(object sender, EventArgs args);
        
        void ToggleClick(object sender, EventArgs args);

        void BeforeLabelEdit(object sender, EntityTreeNodeLabelEditEventArgs args);

        void AfterLabelEdit(object sender, EntityTreeNodeLabelEditEventArgs args);
        
        void ValidateEditedLabel(object sender, EntityTreeNodeLabelEditEventArgs args);

        void ContextMenuStripClosing(object sender, ToolStripDropDownClosingEventArgs e);

        /// <summary>
        /// The opening handler receives CancelEventArgs, so it can cancel showing the context menu
        /// strip.
        /// </summary>
        void ContextMenuStripOpening(object sender, System.ComponentModel.CancelEventArgs e);

        object ContextObject { get; }

        bool CanCopy { get; }

        bool CanCut { get; }

        bool CanPaste { get; }
        
        bool CanRename { get; }

        bool CanDelete { get; }

        void OnModifyContextMenu(object sender, torneTec.SystemDesk.Components.IContextMenuItems contextMenuItems, object contextObject);

        void OnGetDefaultGuiCommand(object sender, torneTec.SystemDesk.Components.IDefaultGuiCommands defaultGuiCommands, object contextObject);

        void ConnectGuiCommands(object contextObject);

        void DisconnectGuiCommands(object contextObject);

        void MoveUp();

        void MoveDown();
    }
}
