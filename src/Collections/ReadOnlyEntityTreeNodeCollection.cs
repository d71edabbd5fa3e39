/*
 * Entity node collection whose only change is the drag action it reports: copy or link, never
 * move. Its constructors ignore the name and image index and call the base class's default
 * constructor.
 */
using System;
using System.Windows.Forms;
using torneTec.SystemDesk.Entities.EntityFoundation.Core;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Collections
{
    public class ReadOnlyEntityTreeNodeCollection<TreeNodeType, EntityType> : TreeNodeCollectionBase<TreeNodeType, EntityType>
        where TreeNodeType : EntityTreeNode<EntityType>
        where EntityType : class, INamedEntity
    {

        #region Constructors

        public ReadOnlyEntityTreeNodeCollection()
        {
        }

        /// <summary>
        /// name and imageIndex are dropped; the base class gets neither.
        /// </summary>
        public ReadOnlyEntityTreeNodeCollection(String name, int imageIndex)
        {
        }

        #endregion

        #region Methods

        override public DragDropEffects GetDragAction()
        {
            return DragDropEffects.Copy | DragDropEffects.Link;
        }

        #endregion

    }
}
