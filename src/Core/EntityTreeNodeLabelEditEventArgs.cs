/*
 * Event data for renaming a tree node: the node, its original label, a CancelEdit flag and a
 * NewEntityName that starts equal to the label and can be changed by handlers.
 */
using System;

namespace torneTec.SystemDesk.Entities.EntityFoundation.Core
{
    public class EntityTreeNodeLabelEditEventArgs : EventArgs
    {
        public bool CancelEdit { get; set; }

        public string Label { get; private set; }

        public EntityTreeNodeBase Node { get; private set; }

        private string newEntityName;

        public EntityTreeNodeLabelEditEventArgs(EntityTreeNodeBase node)
        {
            Node = node;
            // Without an explicit label, the node's display text for column 0 is used.
            Label = newEntityName = node.GetDisplayText(0);
        }

        public EntityTreeNodeLabelEditEventArgs(EntityTreeNodeBase node, string label)
        {
            Node = node;
            Label = newEntityName = label;
        }

        public string NewEntityName
        {
            get
            {
                return newEntityName;
            }
            set
            {
                if (newEntityName != value)
                {
                    newEntityName = value;
                }
            }
        }
    }
}
