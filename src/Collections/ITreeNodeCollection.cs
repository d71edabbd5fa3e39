using System.Windows.Forms;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Collections
{
    /// <summary>
    /// Interface provides the functionality needed to connect and synchronize the underlying collection and the
    /// tree view.
    /// </summary>
    public partial interface ITreeNodeCollection : IDragableTreeNode
    {
        /// <summary>
        /// Returns the <c>DevExpress.XtraTreeList.Nodes.TreeListNodes</c> of the owner.
        /// </summary>
        EntityTreeNodeBase Owner
        {
            // The implementation below also marks the owner as having children when set.
            get;
            set;
        }

        /// <summary>
        /// Synchronization of the collection and the treeview node.
        /// </summary>
        /// <param name="synchronizeExpanding">if true then all child nodes of the collection are synchronize, too.</param>
        void Synchronize(bool synchronizeExpanding);

        /// <summary>
        /// Removes the collection node from the <c>DevExpress.XtraTreeList.Nodes.TreeListNodes</c> of the owner and also all the belonging child nodes.
        /// </summary>
        void RemoveTreeNode(EntityTreeNodeBase tn);
    }
}
