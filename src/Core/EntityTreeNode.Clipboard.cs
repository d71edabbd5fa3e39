using System;
using System.Collections.Generic;
using System.Windows.Forms;
using torneTec.SystemDesk.Components;
using torneTec.SystemDesk.Entities.Projects.Clipboard;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Core
{
    /// <summary>
    /// The commands 'Cut' and 'Copy' of an entity tree node.
    /// </summary>
    public partial class EntityTreeNode<EntityType>
    {
        /// <summary>
        /// Puts the entity into the project clipboard under its id, and the id into the Windows
        /// clipboard under CreateClipboardId, with one-item lists under "CF_EntityIdList" and
        /// "CF_EntityTypeList", where the look-ups of EntityTreeNodeBase find it.
        /// </summary>
        protected virtual void CopyEntityEventHandler(object sender, EventArgs e)
        {
            if (this.Entity != null)
            {
                ProjectClipboard.ClipboardData.Clear();
                ProjectClipboard.ClipboardData[this.Entity.Id] = this.Entity;

                DataObject dataObject = new DataObject();
                dataObject.SetData(this.CreateClipboardIdentifier(), this.Entity.Id);
                dataObject.SetData("CF_EntityIdList", new List<Guid> { this.Entity.Id });
                dataObject.SetData("CF_EntityTypeList", new List<Type> { this.Entity.GetType() });
                Clipboard.SetDataObject(dataObject);
            }
        }

        /// <summary>
        /// Copies the entity, then removes it from its place as the delete command does: the
        /// delete handler finds this node in the Tag of the command.
        /// </summary>
        protected virtual void CutEntityEventHandler(object sender, EventArgs e)
        {
            IGuiCommand command = sender as IGuiCommand;
            if (this.Entity != null && command != null)
            {
                this.CopyEntityEventHandler(sender, e);
                command.Tag = this;
                this.InvokeDeleteEventHandler(command, e);
            }
        }
    }
}
