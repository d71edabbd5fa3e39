/*
 * Declares the drag-and-drop contract of a tree node: the data and effect it offers, and handlers
 * for the Windows Forms drag events.
 */
using System.Windows.Forms;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Core
{
    /// <summary> 
	/// Description of interface IDragableTreeNode. 
    /// </summary> 
    public interface IDragableTreeNode
    {
        DataObject GetDataObject();

        DragDropEffects GetDragAction();

        void DragEnter(object sender, DragEventArgs e);

        /// <summary>
        /// Takes plain EventArgs, as the Windows Forms DragLeave event does.
        /// </summary>
        void DragLeave(object sender, System.EventArgs e);
        
        void DragOver(object sender, DragEventArgs e);

        void DragDrop(object sender, DragEventArgs e);
    }
}
